/*
 * Mutable holder implementing IWord: one string plus four independently settable boolean flags.
 */
using Fb2Library;

namespace RaccoonEpubLibrary
{
  public class Word : IWord
  {
    public string S { get; set; }
    public bool LineBreakAfter { get; set; }
    public bool Italic { get; set; }
    public bool IsImage { get; set; }
    public bool Center { get; set; }
  }
}
