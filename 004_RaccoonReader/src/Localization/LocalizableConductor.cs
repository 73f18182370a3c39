/*
 * Base for Caliburn.Micro conductors that keep one child screen active and refresh their bound
 * text when the culture changes. A CultureChangedEvent reaches HandleAsync, which calls the
 * overridable UpdateUiStrings so that bindings reread the title, display name and resource
 * strings.
 */
using RaccoonCore.Events;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using RaccoonReader.Properties;
using RaccoonReader.Services;

namespace RaccoonReader.Localization
{
    public abstract class LocalizableConductor : Conductor<IScreen>.Collection.OneActive, IContainItems,
                                                 IHandle<CultureChangedEvent>
    {
        protected readonly IBookService _bookService;

        private readonly LocalizedResources _localizedResources = new LocalizedResources();

        protected LocalizableConductor(IBookService bookService)
        {
            _bookService = bookService;
        }

        public AppResources Resources
        {
            get { return _localizedResources.Resources; }
        }

        public string AppTitle
        {
            get { return AppResources.Application_Title; }
        }

        public Task HandleAsync(CultureChangedEvent message, CancellationToken cancellationToken)
        {
            UpdateUiStrings();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Derived classes override this to notify their own localized properties and should call
        /// base so that AppTitle, DisplayName and Resources still refresh.
        /// </summary>
        public virtual void UpdateUiStrings()
        {
            NotifyOfPropertyChange(() => AppTitle);
            NotifyOfPropertyChange(() => DisplayName);
            NotifyOfPropertyChange(() => Resources);
        }

        #region Implementation of IContainItems

        public virtual void ShowItems()
        {
        }

        #endregion
    }
}
