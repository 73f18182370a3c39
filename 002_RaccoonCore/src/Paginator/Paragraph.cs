/*
 * Holds one paragraph's text, font style and weight, a Type tag, and a centering flag.
 */
using System;
using System.Windows;

namespace RaccoonCore.Paginator;

public class Paragraph
{
	public string Text { get; set; }

	public System.Windows.FontStyle FontStyle { get; set; }

	public System.Windows.FontWeight FontWeight { get; set; }

	public Type ParagraphType { get; set; }

	public bool Center { get; set; }
}
