/*
 * Holds one content entry's text, order and paragraph index, and keeps the Caliburn.Micro
 * navigation service it was built with in a private field.
 */
using Caliburn.Micro;

namespace RaccoonCore.ViewModels
{
	public class BookContentItemViewModel
	{
		#region Fields

		private INavigationService _navigationService;

		#endregion

		public BookContentItemViewModel(INavigationService navigationService)
		{
			_navigationService = navigationService;
		}

		#region Properties

		public string Text { get; set; }
		public int Order { get; set; }
		public int ParagraphIndex { get; set; }

		#endregion
	}
}
