/*
 * Presents one FB2 author: names read from the AuthorType, a photo, and a way to open that
 * author's books. The photo starts as a bundled placeholder icon set on the UI thread. LoadPicture
 * checks that a network is available and, if so, runs an image search for the first and last name;
 * the first result's link then replaces the placeholder, again on the UI thread. ShowAuthorBooks
 * navigates to the author's books screen, passing the author as a pipe-joined name key.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using C = Caliburn.Micro;
using FB2Library.Elements;
using GoogleSearch;
using HtmlAgilityPack;
using RaccoonReader.Localization;
using RaccoonReader.Services;
using System.Windows.Media.Imaging;
using System.Net;
using System.Net.NetworkInformation;
using RaccoonCore.Infrastructure;
using System.Windows.Media;

namespace RaccoonReader.Screens
{
    public class AuthorViewModel : LocalizableScreen, IEquatable<AuthorViewModel>
    {
        private const string FullNameFormat = "{0} {1}";
        private readonly AuthorType _authorType;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Шаблон запроса картинки в гугл.
        /// {0} - firstname, {1} - lastname.
        /// </summary>
        private const string SearchQueryTemplate = "https://www.google.com/search?num=10&hl=en&site=imghp&tbm=isch&source=hp&biw=1680&bih=947&q={0}+{1}";

        private readonly WebClient _webClient;

        public AuthorViewModel(AuthorType authorType, INavigationService navigationService)
        {
            _authorType = authorType;
            _navigationService = navigationService;
            _webClient = new WebClient();
            _webClient.DownloadStringCompleted += ClientDownloadStringCompleted;

            // инициализация картинки
            DispatcherHelper.SafeDispatch(() => ImageSource = new BitmapImage(new Uri("../Icons/author.png", UriKind.RelativeOrAbsolute)));
        }

        /// <summary>
        /// Without a network nothing is requested and the placeholder icon stays.
        /// </summary>
        private void GetAuthorPhotoAsync()
        {
            bool networkAvailable = NetworkInterface.GetIsNetworkAvailable();
            if (networkAvailable)
            {
                GetPicture();
            }
        }

        private void GetPicture()
        {
            // The template's {0} and {1} take FirstName and LastName, so an empty name leaves an
            // empty slot in the query; the built address goes through OutsideAddress.Map before
            // the search.
            GoogleSearchResultSetFactory.Instance.GetResultSet(OutsideAddress.Map(string.Format(SearchQueryTemplate, FirstName, LastName)), success =>
            {
                // Only a non-empty result list changes the image; a failure, or an empty or null
                // result, keeps the current picture because the failure callback is empty.
                if (success != null && success.Results != null && success.Results.Count > 0)
                {
                    DispatcherHelper.SafeDispatch(() =>
                    {
                        // The BitmapImage is built inside the dispatched lambda so it is created
                        // on the UI thread, and the change is announced explicitly because
                        // ImageSource is an auto-property.
                        ImageSource = new BitmapImage(new Uri(success.Results[0].Link, UriKind.RelativeOrAbsolute));
                        NotifyOfPropertyChange(() => ImageSource);
                    });
                }
            }, failure =>
            {
            });
        }

        public string FirstName
        {
            get
            {
                // Falls back to an empty string when the AuthorType, its FirstName element or that
                // element's text is null, so FullName, Author and the search query never get null.
                return (_authorType != null && _authorType.FirstName != null && _authorType.FirstName.Text != null)
                           ? _authorType.FirstName.Text
                           : string.Empty;
            }
        }
        public string LastName
        {
            get
            {
                return (_authorType != null && _authorType.LastName != null && _authorType.LastName.Text != null)
                           ? _authorType.LastName.Text
                           : string.Empty;
            }
        }
        public string FullName
        {
            get
            {
                // Joins with one space, so a missing first name gives a leading space: "" and
                // "Tolstoy" become " Tolstoy".
                return string.Format(FullNameFormat, FirstName, LastName);
            }
        }
        public ImageSource ImageSource { get; set; }
        private string Author
        {
            // Pipe-joined key handed to the books screen as FilterAuthor; for example "Leo" and
            // "Tolstoy" give "Leo|Tolstoy".
            get { return string.Format("{0}|{1}", FirstName, LastName); }
        }

        public void ShowAuthorBooks()
        {
            _navigationService.UriFor<AuthorBooksViewModel>().WithParam(x => x.FilterAuthor, Author).Navigate();
        }

        public bool Equals(AuthorViewModel other)
        {
            // Two authors are equal when both name strings match, whatever AuthorType objects they
            // wrap.
            return other.FirstName == FirstName && other.LastName == LastName;
        }

        /// <summary>
        /// Takes the first img element that has a src attribute in the downloaded HTML and shows it
        /// on the UI thread. If there is no such element the method returns and the image is
        /// unchanged. Any exception, including one from reading e.Result after a failed download,
        /// is swallowed, so the picture also stays as it was.
        /// </summary>
        private void ClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                var htmlResult = e.Result;

                var doc = new HtmlDocument();
                doc.LoadHtml(htmlResult);

                // поиск по всем ссылками в documentNode
                var imageNode = doc.DocumentNode.Descendants("img").Where(n => n.Attributes.Contains("src")).FirstOrDefault();

                if (imageNode == null)
                    return;
              
                var srcAttribute = imageNode.Attributes.Where(a => a.Name == "src").FirstOrDefault();

                if (srcAttribute == null)
                    return;

                string url = srcAttribute.Value;
                DispatcherHelper.SafeDispatch(() => {
                    ImageSource = new BitmapImage(new Uri(url, UriKind.RelativeOrAbsolute));
                    NotifyOfPropertyChange(() => ImageSource);
                });
            }
            catch (Exception) {
            }
        }

        public void LoadPicture()
        {
            GetAuthorPhotoAsync();
        }
    }
}
