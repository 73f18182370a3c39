/*
 * Sets up the Caliburn.Micro phone application. Configure builds one PhoneContainer over the root
 * frame, registers shared services and per-request view models, and adds selection bindings for
 * Pivot and Panorama controls. The framework's instance lookups and property injection all go
 * through that container, so Configure must run before any of them. Unhandled exceptions open a
 * prefilled support email before the base handler runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using RaccoonCore.Infrastructure;
using RaccoonCore.Settings;
using RaccoonReader.Screens;
using RaccoonReader.Services;
using RaccoonReader.Settings;
using Application = System.Windows.Application;

namespace RaccoonReader
{
    public class AppBootstrapper : PhoneBootstrapper
    {
        /// <summary>
        /// Created in Configure; GetInstance, GetAllInstances and BuildUp dereference it, so they
        /// assume Configure has already run.
        /// </summary>
        PhoneContainer _container;

        protected override void Configure()
        {
            _container = new PhoneContainer(RootFrame);
            _container.RegisterPhoneServices(false);
            // These are singletons: every view model that asks for the book, settings or Dropbox
            // service gets the same instance, so any state held in them is shared across screens.
            _container.RegisterSingleton(typeof(IBookService), null, typeof(BookService));
            _container.RegisterSingleton(typeof(IAppSettings), null, typeof(AppSettings));
            _container.RegisterSingleton(typeof(IDropboxService), null, typeof(DropboxService));

            // PerRequest builds a new instance on every resolve, so opening a screen or dialog
            // twice gives two separate view models with no shared state.
            _container.PerRequest<MainPageViewModel>();
            _container.PerRequest<BookViewModel>();
            _container.PerRequest<RecentBooksViewModel, RecentBooksViewModel>();
            _container.PerRequest<AllBooksViewModel, AllBooksViewModel>();
            _container.PerRequest<AboutViewModel, AboutViewModel>();
            _container.PerRequest<StoragesViewModel, StoragesViewModel>();
            _container.PerRequest<DropboxViewModel, DropboxViewModel>();
            _container.PerRequest<OpdsViewModel, OpdsViewModel>();
            _container.PerRequest<FeedbooksViewModel, FeedbooksViewModel>();
            _container.PerRequest<EbooksgratuitsViewModel, EbooksgratuitsViewModel>();
            _container.PerRequest<DropboxDialogViewModel, DropboxDialogViewModel>();
            _container.PerRequest<SkydriveViewModel, SkydriveViewModel>();
            _container.PerRequest<SkydriveDialogViewModel, SkydriveDialogViewModel>();
            _container.PerRequest<GoToPageDialogViewModel, GoToPageDialogViewModel>();
            _container.PerRequest<DeleteDialogViewModel, DeleteDialogViewModel>();
            _container.PerRequest<ChoiceDialogViewModel, ChoiceDialogViewModel>();
            _container.PerRequest<SettingsViewModel, SettingsViewModel>();
            _container.PerRequest<AuthorsViewModel, AuthorsViewModel>();
            _container.PerRequest<BookTitleViewModel, BookTitleViewModel>();
            _container.PerRequest<PageBookViewModel, PageBookViewModel>();
            _container.PerRequest<AuthorBooksViewModel, AuthorBooksViewModel>();
            _container.PerRequest<BookContentViewModel, BookContentViewModel>();
            _container.PerRequest<OpdsBookViewModel, OpdsBookViewModel>();
            _container.PerRequest<TextSettingsViewModel, TextSettingsViewModel>();
            _container.PerRequest<AppSettingsViewModel, AppSettingsViewModel>();
            _container.PerRequest<MarketingService, MarketingService>();

            // Runs after registration; the conventions are kept by the static ConventionManager
            // rather than by the container.
            AddCustomConventions();
        }

        private static void AddCustomConventions()
        {
            // A Pivot whose name matches a view-model collection gets that collection as
            // ItemsSource, its SelectedItem tied to the matching selected-item property, and the
            // header template applied. The plain ItemsControl convention is tried first; if it
            // returns false, nothing else is configured and false tells Caliburn the binding did
            // not apply.
            ConventionManager.AddElementConvention<Pivot>(
            ItemsControl.ItemsSourceProperty, "SelectedItem", "SelectionChanged")
            .ApplyBinding = (viewModelType, path, property, element, convention) =>
            {
                if (ConventionManager.GetElementConvention(typeof(ItemsControl))
                    .ApplyBinding(viewModelType, path, property, element, convention))
                {
                    ConventionManager.ConfigureSelectedItem(element, Pivot.SelectedItemProperty, viewModelType, path);
                    ConventionManager.ApplyHeaderTemplate(element, Pivot.HeaderTemplateProperty, viewModelType);
                    return true;
                }
                return false;
            };

            // This follows the same rule as for Pivot, using Panorama's own SelectedItem and
            // HeaderTemplate properties.
            ConventionManager.AddElementConvention<Panorama>(
                ItemsControl.ItemsSourceProperty, "SelectedItem", "SelectionChanged")
                .ApplyBinding = (viewModelType, path, property, element, convention) =>
                {
                    if (ConventionManager.GetElementConvention(typeof(ItemsControl))
                        .ApplyBinding(viewModelType, path, property, element, convention))
                    {
                        ConventionManager.ConfigureSelectedItem(element, Panorama.SelectedItemProperty, viewModelType, path);
                        ConventionManager.ApplyHeaderTemplate(element, Panorama.HeaderTemplateProperty, viewModelType);
                        return true;
                    }
                    return false;
                };
        }

        protected override object GetInstance(Type service, string key)
        {
            // The key may be null for lookups by type only; the container resolves from the
            // registrations made in Configure.
            return _container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return _container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            _container.BuildUp(instance);
        }

        protected override void OnUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // The body holds the message, stack trace and inner exception on separate lines; a
            // null inner exception is formatted as an empty string.
            var task = new EmailComposeTask { To = "support@reader-support.example", Subject = "Support Raccoon Reader", Body = string.Format("{0}\r\n {1}\r\n {2}", e.ExceptionObject.Message, e.ExceptionObject.StackTrace, e.ExceptionObject.InnerException)};
            // Any failure to show the task is swallowed so that the base handler below still runs.
            try
            {
                task.Show();
            }
            catch (Exception)
            {
            }
            base.OnUnhandledException(sender, e);
        }
    }
}
