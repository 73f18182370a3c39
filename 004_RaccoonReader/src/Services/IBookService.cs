/*
 * Declares the book service: lists of books and files, recent books, settable text properties, a
 * file source and a selected chapter, plus members that load, save, check for and delete books by
 * file name and an event carrying BookLoadingCompletedEventArgs.
 */
using System;
using System.Collections.Generic;
using FB2Library;
using Fb2Library;
using RaccoonCore.ViewModels;
using RaccoonReader.Screens;

namespace RaccoonReader.Services
{
    public interface IBookService
    {
        List<BookViewModel> Books { get; }

        List<BookViewModel> GetRecentBooks();

        List<IFile> Files { get; }

        string AllBooks { get; set; }

        string Authors { get; set; }

        bool LimitExceeds { get; }

        IFile FileSource { get; set; }

        BookContentItemViewModel SelectedChapter { get; set; }

        /// <summary>
        /// Unlike LoadBook, this returns the loaded IFile, and the flag lets a caller ask for
        /// headers only.
        /// </summary>
        IFile LoadBookFile(string fileName, bool loadHeadersOnly);

        void LoadBook(string fileName);

        bool BookExists(string fileName);

        void LoadAll();

        void OnFillCompleted();

        void SaveBook(byte[] file, string fileName);

        void FillProperties();

        /// <summary>
        /// Deletion takes both a file name and an id for the same book.
        /// </summary>
        void DeleteBook(string fileName, string id);

        void StopLoadingBook();

        /// <summary>
        /// LoadBook returns nothing, so subscribers receive its outcome through these event
        /// arguments.
        /// </summary>
        event EventHandler<BookLoadingCompletedEventArgs> BookLoadingCompleted;
    }
}
