/*
 * Pins and unpins Start-screen tiles that reopen a book page, using a navigation URI that carries
 * the file name as a query value. CreateLiveTile first asks the user through a one-step Caliburn
 * coroutine that shows a choice dialog. It stores the book details in fields, and ChoiceCompleted
 * reads them together with the dialog's result to create the tile. Lookups and removal compare
 * whole navigation URI strings built by the same formatter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Microsoft.Phone.Shell;
using RaccoonReader.Properties;
using RaccoonReader.Screens;

namespace RaccoonReader.Services
{
    public class TileManager
    {
        /// <summary>
        /// The file name is inserted into the query as given, without escaping.
        /// </summary>
        private const string PageUriFormat = "/Screens/PageBookView.xaml?FileName={0}";

        /// <summary>
        /// The dialog is kept so that ChoiceCompleted can read the user's answer after the
        /// coroutine ends.
        /// </summary>
        private ShowDialog<ChoiceDialogViewModel> _showDialog;
        public bool IsTileCreated(string fileName)
        {
            string pageUriToFind = GetTileUriString(fileName);
            // The whole navigation URI must match, so a file name that is a prefix of another, like
            // "a.fb2" inside "a.fb2.zip", does not count as already pinned.
            var tileKnown = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString() == pageUriToFind);
            return tileKnown != null;
        }

        /// <summary>
        /// These fields carry the arguments across the asynchronous dialog. A second CreateLiveTile
        /// call before the first completes overwrites them.
        /// </summary>
        private string _fileName;
        private string _author;
        private string _bookName;
        public void CreateLiveTile(string author, string bookName, string fileName)
        {
            // The author may be empty, but the book name and file name are required; otherwise the
            // call silently does nothing.
            if (!string.IsNullOrEmpty(bookName)
                && !string.IsNullOrEmpty(fileName))
            {
                if (IsTileCreated(fileName))
                {
                    MessageBox.Show(AppResources.TileManager_BookmarkHasBeenAlreadyCreated);
                    return;
                }

                _author = author;
                _bookName = bookName;
                _fileName = fileName;

                // Coroutine.Completed is a static event; ChoiceCompleted removes the handler again,
                // so coroutines completing afterwards do not run it.
                Coroutine.Completed += ChoiceCompleted;

                // BeginExecute runs the enumerator and shows the dialog. Its completion raises
                // Coroutine.Completed, which reaches ChoiceCompleted.
                Coroutine.BeginExecute(ShowTileChoiceDialog());
            }
        }

        private IEnumerator<IResult> ShowTileChoiceDialog()
        {
            _showDialog = new ShowDialog<ChoiceDialogViewModel>().Init(dialog =>
                                                                 {
                                                                     dialog.MainText = AppResources.TileManager_AskAboutPin;
                                                                     dialog.Choice1Text = AppResources.TileManager_Pin;
                                                                     dialog.Choice2Text = AppResources.TileManager_NoThanks;
                                                                 });
            yield return _showDialog;
        }

        public void ChoiceCompleted(object sender, ResultCompletionEventArgs args)
        {
            // Once the choice is made, later coroutines must not pin the book again.
            Coroutine.Completed -= ChoiceCompleted;
            // Only Choice1, the pin option, creates a tile, and any other result leaves things as
            // they are.
            if (_showDialog.Dialog.Result == Choice.Choice1)
            {
                
                var tileUri = GetTileUri(_fileName);
                var tileData = GetTileData(_author, _bookName);

                // Any exception from ShellTile.Create is discarded, and the user sees no message.
                try
                {
                    ShellTile.Create(tileUri, tileData);
                }
                catch { }
            }
        }

        /// <summary>
        /// Nothing happens when no tile matches. An empty file name yields a null search string,
        /// which matches no tile.
        /// </summary>
        public void RemoveLiveTile(string fileName)
        {
            string pageUriToFind = GetTileUriString(fileName);

            var tileToRemove = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString() == pageUriToFind);

            if (tileToRemove != null)
            {
                tileToRemove.Delete();
            }
        }

        private Uri GetTileUri(string fileName)
        {
            return new Uri(GetTileUriString(fileName), UriKind.Relative);
        }
        /// <summary>
        /// Null or empty names give null. "book.fb2" gives
        /// "/Screens/PageBookView.xaml?FileName=book.fb2".
        /// </summary>
        private string GetTileUriString(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            return string.Format(PageUriFormat, fileName);
        }
        /// <summary>
        /// The front of the tile shows the app title over the bookmark icon, and the back shows the
        /// book name and author.
        /// </summary>
        private StandardTileData GetTileData(string author, string bookName)
        {
            var standardTileData = new StandardTileData
            {
                BackgroundImage = new Uri(BookmarkIconPath, UriKind.Relative),
                Title = AppTitle,
                BackTitle = bookName,
                BackBackgroundImage = new Uri(@"/Icons/ApplicationIconBookmarkBack.png", UriKind.Relative),
                BackContent = author,
            };
            return standardTileData;
        }

        private string AppTitle
        {
            get { return AppResources.Application_Title; }
        }

        private string BookmarkIconPath
        {
            get { return "/Icons/ApplicationIconBookmark.png"; }
        }
    }
}
