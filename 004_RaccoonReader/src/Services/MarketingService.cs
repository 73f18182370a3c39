/*
 * Counts app launches and, at fixed launch periods, shows a dialog proposing purchase to trial
 * installs and a dialog proposing a review while none is recorded. License state comes from one
 * static LicenseInformation shared by all instances and the static members.
 */
namespace RaccoonReader.Services
{
	using Caliburn.Micro;
	using RaccoonCore.Settings;
	using RaccoonReader.Screens;
	using Microsoft.Phone.Marketplace;
	using Microsoft.Phone.Tasks;

	/// <summary>
	/// Сервис продвижения.
	/// </summary>
	public class MarketingService
	{
		#region Constants

		/// <summary>
		/// Book limit that MaxBooksCount returns: 5 in trial mode and 1000000 otherwise.
		/// </summary>
		private const int MaxInTrial = 5;

		private const int MaxNonTrial = 1000000;

		private const int ShowReviewSuggestionPeriod = 25;

		private const int ShowBuySuggestionPeriod = 31;

		#endregion

		#region Constants and Fields

		public const string FullVersionId = "00000000-0000-0000-0000-000000000000";

		private readonly IAppSettings _appSettings;

		private static LicenseInformation _licenseInformation = new LicenseInformation();

		#endregion

		#region Constructors and Destructors

		public MarketingService(IAppSettings appSettings)
		{
			_appSettings = appSettings;
		}

		#endregion

		#region Properties

		public static bool IsTrial
		{
			get
			{
				return _licenseInformation.IsTrial();
			}
		}

		public static int MaxBooksCount
		{
			get
			{
				if (!IsTrial)
				{
					return MaxNonTrial;
				}

				return MaxInTrial;
			}
		}

		#endregion

		#region Public Methods

		public void HandleAppRun()
		{

			// The count is raised before the checks, so the first launch is tested as 1. In trial,
			// launch 31 offers purchase; launch 25 offers a review; launch 775 (25 × 31) can show
			// both dialogs, one after the other.
			_appSettings.AppRunCount += 1;
			// если trial - периодично можно показывать предложение купить
			// каждый 31 запуск - об этом домысливает уже ShowBuySuggestionPeriod
			if (IsTrial && (_appSettings.AppRunCount % ShowBuySuggestionPeriod == 0))
			{
				var windowManager = IoC.Get<IWindowManager>();
				var viewModel = new ProposalToBuyDialogViewModel();
				windowManager.ShowDialog(viewModel);
			}

			// если приложение не оценивали - периодично можно показывать предложение оценить
			// каждый 25 запуск - об этом домысливает уже ShowReviewSuggestionPeriod
			if (!_appSettings.IsAppReviewed &&
				(_appSettings.AppRunCount % ShowReviewSuggestionPeriod == 0))
			{
				var windowManager = IoC.Get<IWindowManager>();
				var viewModel = new ProposalToReviewDialogViewModel();
				windowManager.ShowDialog(viewModel);
			}
		}

		public void HandlePaidVersionFunctionRun()
		{
		}

		#endregion

		#region Methods

		public static void ShowBuy()
		{
			var marketplaceDetailTask = new MarketplaceDetailTask();
			try
			{
				// Any exception thrown while opening the marketplace detail page is swallowed.
				marketplaceDetailTask.Show();
			}
			catch
			{
			}
		}

		public static void ShowReview()
		{
			var task = new MarketplaceReviewTask();
			task.Show();
		}

		#endregion
	}
}
