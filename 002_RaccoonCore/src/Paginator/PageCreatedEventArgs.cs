/*
 * Defines EventArgs carrying a single settable page number.
 */
using System;

namespace RaccoonCore.Paginator
{
	public class PageCreatedEventArgs : EventArgs
	{
		public int PageNumber { get; set; }
		public PageCreatedEventArgs() { }
	}
}
