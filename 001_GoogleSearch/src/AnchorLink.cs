/*
 * Abstract base holding a link address and its title for the link types; ToString renders them as
 * "link | title".
 */
using System.Linq;
using System.Text;

namespace GoogleSearch
{
    public abstract class AnchorLink : IAnchorLink
    {

        public string Link { get; set; }
        public string Title { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Link);
            sb.Append(" | ");
            sb.Append(Title);
            return sb.ToString();
        }
    }
}
