/*
 * Base screen for localized pages and dialogs. It exposes the app title and resource strings for
 * binding, and on a culture change it re-raises their property notifications and publishes a
 * NeedStringChangeEvent. Each instance owns a BackgroundWorker whose work and completion handlers
 * are empty virtual hooks, which subclasses override alongside ShowItems and PopulateItems to fill
 * their lists.
 */
using System.ComponentModel;
using Caliburn.Micro;
using System.Threading;
using System.Threading.Tasks;
using RaccoonCore.Events;
using RaccoonCore.Infrastructure;

namespace RaccoonReader.Localization
{
    public abstract class LocalizableScreen : Screen, IContainItems, IHandle<CultureChangedEvent>
    {
        protected readonly BackgroundWorker _backgroundWorker;
        private readonly LocalizedResources _localizedResources = new LocalizedResources();

        protected LocalizableScreen()
        {
            // The handlers are attached once here; subclass overrides take effect through virtual
            // dispatch, so subclasses do not need to subscribe again.
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += BackgroundWorkerDoWork;
            _backgroundWorker.RunWorkerCompleted += BackgroundWorkerRunWorkerCompleted;
        }

        public string AppTitle { get { return Properties.AppResources.Application_Title; } }
        public Properties.AppResources Resources { get { return _localizedResources.Resources; } }

        public virtual void UpdateUiStrings()
        {
            NotifyOfPropertyChange(()=> AppTitle);
            NotifyOfPropertyChange(()=> DisplayName);
            NotifyOfPropertyChange(() => Resources);
        }

        public Task HandleAsync(CultureChangedEvent message, CancellationToken cancellationToken)
        {
            UpdateUiStrings();
            // The event is published without awaiting, with handlers marshalled to the UI thread;
            // the method itself completes at once.
            var eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.PublishAsync(new NeedStringChangeEvent(), Execute.OnUIThreadAsync);
            }
            return Task.CompletedTask;
        }

        public virtual void ShowItems()
        {}

        public virtual void PopulateItems()
        {}
        protected virtual  void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e) {}
        protected virtual  void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {}
    }
}
