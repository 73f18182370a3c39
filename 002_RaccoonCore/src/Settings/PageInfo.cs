/*
 * A reading position in a book, compared by value on its chapter, paragraph, word and page-offset
 * indexes.
 */
using System;

namespace RaccoonCore.Settings
{
  public class PageInfo : IEquatable<PageInfo>
  {
    public PageInfo()
    {
    }

    public int PageOffsetIndex { get; set; }

    public int ChapterIndex { get; set; }

    public int ParagraphIndex { get; set; }

    public int WordIndex { get; set; }

    public bool IsLastPageInChapter { get; set; }

    public bool IsPaginated { get; set; }

    /// <summary>
    /// IsLastPageInChapter and IsPaginated are left out, so positions that differ only in those
    /// flags are equal.
    /// </summary>
    public bool Equals(PageInfo other)
    {
      if (other == null)
        return false;
      return other.ChapterIndex == ChapterIndex && other.ParagraphIndex == ParagraphIndex &&
             other.WordIndex == WordIndex && other.PageOffsetIndex == PageOffsetIndex;
    }

    /// <summary>
    /// XOR of the four fields Equals compares, so equal objects hash alike; distinct ones can
    /// collide, e.g. chapter 1 and paragraph 1 hash like all zeros.
    /// </summary>
    public override int GetHashCode()
    {
      return ChapterIndex ^ ParagraphIndex ^ WordIndex ^ PageOffsetIndex;
    }

    /// <summary>
    /// Two nulls are equal and null never equals an instance, so Equals is never called on null.
    /// </summary>
    public static bool operator ==(PageInfo left, PageInfo right)
    {
      if (ReferenceEquals(left, right))
        return true;
      if (ReferenceEquals(left, null))
        return false;
      if (ReferenceEquals(right, null))
        return false;
      return left.Equals(right);
    }

    public static bool operator !=(PageInfo left, PageInfo right)
    {
      if (ReferenceEquals(left, right))
        return false;
      if (ReferenceEquals(left, null))
        return true;
      if (ReferenceEquals(right, null))
        return true;
      return !left.Equals(right);
    }
  }
}
