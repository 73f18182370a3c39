/*
 * Wraps a plain text file in the base paginator and, when the IoC container supplies a book
 * service, sets that same file as the service's current source so both share one file object.
 */
using RaccoonCore.Settings;
using RaccoonReader.Services;
using FB2Library;
using Fb2Library;
using System.IO.IsolatedStorage;
using Caliburn.Micro;

namespace RaccoonReader.Paginators
{
	/// <summary>
	/// Plain text file paginator
	/// </summary>
    public class PlainTextPaginator : BasePaginator
    {
        private readonly TextFile _fileSource;

        public PlainTextPaginator(IFile fileSource, IAppSettings appSettings) : base(fileSource, appSettings)
        {
            // The cast throws InvalidCastException for any IFile that is not a TextFile.
            _fileSource = (TextFile)fileSource;

            var bookService = IoC.Get<IBookService>();
            if (bookService != null)//can be null in unit tests
                bookService.FileSource = _fileSource;
        } 
    }
}
