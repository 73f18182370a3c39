/*
 * Presents one parsed book (an IFile) for display, reading its title, authors, annotation, cover
 * and document ID straight from the file's title and document info on each property get. The cover
 * is rebuilt as a new bitmap on every read of ImageSource: it comes from the first cover-page
 * image, or from a bundled placeholder icon when the book has none. LoadBook moves to the book's
 * title screen and passes only the file name, so that screen must look the book up again by that
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using FB2Library;
using Fb2Library;
using FB2Library.Elements;
using RaccoonReader.Localization;

namespace RaccoonReader.Screens
{
	public class BookViewModel : LocalizableScreen
	{
		protected readonly INavigationService NavigationService;
		protected readonly IFile File;

		public BookViewModel(IFile file, INavigationService navigationService)
		{
			NavigationService = navigationService;
			File = file;
		}

		public string FileName
		{
			get { return File.FileName; }
		}

		public string Title
		{
			get { return File.TitleInfo.BookTitle.Text; }
		}

		public string Authors
		{
			get { return GetAuthors(File.TitleInfo.BookAuthors); }
		}

		public string Annotation
		{
            get {
                // A book without an annotation shows an empty string rather than null.
                if (File.TitleInfo.Annotation == null)
                {
                    return string.Empty;
                }
                return File.TitleInfo.Annotation.ToString();
            }
		}

		public IEnumerable<AuthorType> AllAuthors
		{
			get { return File.TitleInfo.BookAuthors; }
		}

		public ImageSource ImageSource
		{
			get { return GetImage(); }
		}

		public string DocID
		{
			get { return File.DocumentInfo.ID; }
		}

		public DateTime DateTime { get; set; }

		private ImageSource GetImage()
		{
			// With no cover block, or an empty cover image list, the bundled placeholder icon is
			// used.
			if (File.TitleInfo.Cover == null || File.TitleInfo.Cover.CoverpageImages.Count == 0)
			{
				try
				{
					return new BitmapImage(new Uri("../Icons/bookWithoutImage.png", UriKind.RelativeOrAbsolute));
				}
				catch (Exception)
				{
					return null;
				}
			}
			else
			{
				var firstImage = File.TitleInfo.Cover.CoverpageImages[0];
				var href = firstImage.HRef;

				// An href such as "#cover.jpg" becomes "cover.jpg", the key used in File.Images.
				// Only the first character is dropped, wherever the '#' sits.
				if (href.Contains("#"))
				{
					href = href.Substring(1, href.Length - 1);
				}
                
				// A missing image key or data that cannot be decoded makes the method return null,
				// so no cover is shown.
				try
				{
					var image = File.Images[href];
					var imageData = image.BinaryData;
					var stream = new MemoryStream(imageData);
					var source = new BitmapImage();

					source.SetSource(stream);
					return source;
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		public static string GetAuthors(IEnumerable<AuthorType> bookAuthors)
		{
			var builder = new StringBuilder();

			// Each author becomes "First Last" plus two spaces, and a missing part is left empty.
			// For example, two authors "Leo Tolstoy" and a last name alone "Chekhov" give "Leo
			// Tolstoy   Chekhov  ".
			foreach (var author in bookAuthors)
			{
				builder.Append(string.Format(
					"{0} {1}  ",
					author.FirstName != null ? author.FirstName.Text : string.Empty,
					author.LastName != null ? author.LastName.Text : string.Empty));
			}

			return builder.ToString();
		}

		public void LoadBook()
		{
			// The target view model receives FileName as a navigation parameter.
			NavigationService.UriFor<BookTitleViewModel>()
				.WithParam(x => x.FileName, FileName)
				.Navigate();
		}

		public override string ToString()
		{
			return Title;
		}
	}
}
