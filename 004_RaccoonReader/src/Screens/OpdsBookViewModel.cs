/*
 * Shows the title, author, cover thumbnail and annotation of an OPDS catalog entry, and records
 * whether the user chose to download it. OpdsDownload must be set before the view loads, since
 * OnViewLoaded reads its reader and entry to fill the properties. Download and Cancel store true
 * or null in Result before closing the screen.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using HtmlAgilityPack;
using RaccoonReader.Localization;
using RaccoonCore.Atom;
using RaccoonCore.Events;
using System.Text;
using RaccoonCore.Settings;

namespace RaccoonReader.Screens
{
    public class OpdsBookViewModel : LocalizableScreen
    {
        private readonly IAppSettings _appSettings;
        public OpdsBookViewModel(IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public object Result { get; set; }
        /// <summary>
        /// A new brush is built on every read, with the image chosen by the app's background
        /// setting.
        /// </summary>
        public ImageBrush PanoramaBackground
        {
            get
            {
                var path = _appSettings.IsRaccoonBackground ? "../Icons/OnePageBackground.jpg" : "../Icons/panoramaBackgroundBlue.jpg";
                return new ImageBrush {ImageSource = new BitmapImage(new System.Uri(path, System.UriKind.Relative)), Stretch = Stretch.None};
            }
        }

        public string Title { get; set; }

        public string Authors { get; set; }

        public string Annotation { get; set; }

        public ImageSource ImageSource { get; set; }

        public OpdsDownloadRequiredEvent OpdsDownload { get; set; }

        /// <summary>
        /// The properties are plain auto-properties, so each assignment is followed by a change
        /// notification for the bindings to refresh.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            var reader = OpdsDownload.Reader;
            var entry = OpdsDownload.Entry;

            ImageSource = reader.GetThumbnailImageFromEntry(entry);
            NotifyOfPropertyChange(() => ImageSource);

            Title = entry.Title;
            NotifyOfPropertyChange(() => Title);

            // Falls back to "Unknown author" when there is no author or its name is empty.
            Authors = entry.Author != null ? !string.IsNullOrEmpty(entry.Author.Name) ? entry.Author.Name : "Unknown author" : "Unknown author";
            NotifyOfPropertyChange(() => Authors);

            // The summary is preferred. HTML content is used only when there is no summary, and
            // with neither the annotation is left unchanged.
            if (!string.IsNullOrEmpty(entry.Summary))
            {
                Annotation = entry.Summary;
                NotifyOfPropertyChange(() => Annotation);
            }
            else if (!string.IsNullOrEmpty(entry.Content))
            {
                Annotation = GetAnnotation(entry.Content);
                NotifyOfPropertyChange(() => Annotation);
            }
        }

        /// <summary>
        /// Concatenates the inner text of the top-level nodes with no separator, e.g.
        /// "&lt;p&gt;A&lt;/p&gt;&lt;p&gt;B&lt;/p&gt;" gives "AB".
        /// </summary>
        private string GetAnnotation(string content)
        {
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(content);
            var rootNode = htmlDoc.DocumentNode;
            var result = new StringBuilder();
            if (rootNode.ChildNodes != null)
            {
                foreach (var node in rootNode.ChildNodes)
                {
                    result.Append(node.InnerText);
                }
            }
            return result.ToString();
        }
        
        public void Download()
        {
            Result = true;
            TryCloseAsync();
        }

        public void Cancel()
        {
            Result = null;
            TryCloseAsync();
        }
    }
}
