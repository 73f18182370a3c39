/*
 * View model for a choice dialog. Each choice method records its Choice in Result and then asks
 * the screen to close, so a caller reads Result after the dialog closes. Result stays Choice.None
 * if the dialog closes any other way.
 */
namespace RaccoonReader.Screens
{
	using System;

	using RaccoonReader.Localization;

	/// <summary>
	/// ViewModel для окна, предлагающего на выбор два варианта.
	/// </summary>
	public class ChoiceDialogViewModel : LocalizableScreen
	{
		#region Fields

		private string _choice1Text;

		private string _choice2Text;

		private string _choice3Text;

		private string _mainText;

		#endregion

		#region Constructors and Destructors

		public ChoiceDialogViewModel()
		{
			Result = Choice.None;
		}

		#endregion

		#region Properties

		public Choice Result { get; set; }

		public string MainText
		{
			get
			{
				return _mainText;
			}

			set
			{
				_mainText = value;
				NotifyOfPropertyChange(() => MainText);
			}
		}

		public bool Button1Visibility
		{
			get
			{
				return String.IsNullOrEmpty(Choice1Text);
			}
		}

		public bool Button2Visibility
		{
			get
			{
				return String.IsNullOrEmpty(Choice2Text);
			}
		}

		public string Choice1Text
		{
			get
			{
				return _choice1Text;
			}

			set
			{
				_choice1Text = value;
				NotifyOfPropertyChange(() => Choice1Text);
				// Button1Visibility is computed from Choice1Text, so both changes are announced to
				// the view.
				NotifyOfPropertyChange(() => Button1Visibility);
			}
		}

		public string Choice2Text
		{
			get
			{
				return _choice2Text;
			}

			set
			{
				_choice2Text = value;
				NotifyOfPropertyChange(() => Choice2Text);
				// Button2Visibility is computed from Choice2Text, so both changes are announced.
				NotifyOfPropertyChange(() => Button2Visibility);
			}
		}

		#endregion

		public void Choice1()
		{
			Result = Choice.Choice1;
			// Result is assigned before closing, so it is already set whenever the close
			// completes.
			this.TryCloseAsync();
		}

		public void Choice2()
		{
			Result = Choice.Choice2;  
			this.TryCloseAsync();
		}
	}
}
