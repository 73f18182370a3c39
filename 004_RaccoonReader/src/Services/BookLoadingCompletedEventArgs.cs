/*
 * Event data carrying the book file that a finished load produced.
 */
using System;

namespace RaccoonReader.Services
{
    public class BookLoadingCompletedEventArgs : EventArgs
    {
        public Fb2Library.IFile FileSource { get; set; }
    }
}
