/*
 * Wraps an EPUB file in the base paginator and, when the IoC container supplies a book service,
 * hands that same file to the service as its current source.
 */
using RaccoonCore.Settings;
using RaccoonEpubLibrary;
using RaccoonReader.Services;
using FB2Library;
using Fb2Library;
using Caliburn.Micro;

namespace RaccoonReader.Paginators
{
    public class EpubOriginalPaginator : BasePaginator
    {
        private readonly EpubFile _fileSource;
        
        public EpubOriginalPaginator(IFile fileSource, IAppSettings appSettings)
            : base(fileSource, appSettings)
        {
            // The cast throws InvalidCastException if the given IFile is not an EpubFile.
            _fileSource = (EpubFile)fileSource;

            var bookService = IoC.Get<IBookService>();
            if (bookService != null)//can be null in unit tests
                bookService.FileSource = _fileSource;
        }  
    }
}
