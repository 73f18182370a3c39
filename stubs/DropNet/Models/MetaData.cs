// Stand-in for DropNet's MetaData: a Dropbox file or folder entry.
using System.Collections.Generic;

namespace DropNet.Models
{
    /// <summary>
    /// A file or folder; Path runs from the root "/" with '/' (such as "/Books/book.fb2"), and
    /// Contents lists a requested folder's entries.
    /// </summary>
    public class MetaData
    {
        public bool Is_Dir { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public List<MetaData> Contents { get; set; }
    }
}
