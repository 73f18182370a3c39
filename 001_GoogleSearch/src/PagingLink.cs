/*
 * Anchor link for a results-page navigation entry, which adds a page number and next or previous
 * flags.
 */
using System.Linq;
using System.Text;

namespace GoogleSearch
{
    public class PagingLink : AnchorLink, IPagingLink
    {
        public int PageNumber { get; set; }
        public bool Previous { get; set; }
        public bool Next { get; set; }


        /// <summary>
        /// Extends the base format, e.g. Link "u", Title "2" and PageNumber 2 give "u | 2 | 2 |
        /// False | False".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Link);
            sb.Append(" | ");
            sb.Append(Title);
            sb.Append(" | ");
            sb.Append(PageNumber);
            sb.Append(" | ");
            sb.Append(Next);
            sb.Append(" | ");
            sb.Append(Previous);
            return sb.ToString();
        }

    }
}
