/*
 * Plain data holder for IChapter: settable auto-properties for a chapter's title, order, words,
 * load flag, name, id and paragraph index.
 */
using System.Collections.Generic;
using Fb2Library;

namespace RaccoonEpubLibrary
{
    public class Chapter : IChapter
    {
        public string Title { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// Null until assigned, since the class never creates the list itself.
        /// </summary>
        public List<IWord> Words { get; set; }

        public bool Loaded { get; set; }

        public string ChapterName { get; set; }

        public string Id { get; set; }

        public int ParagraphIndex { get; set; }
    }
}
