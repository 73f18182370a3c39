namespace RaccoonReader.Screens
{
	using System;
	using System.Windows.Navigation;
	using Caliburn.Micro;
	using RaccoonCore.Infrastructure;
	using RaccoonCore.Settings;
	using RaccoonReader.Localization;
	using DropNet;
	using DropNet.Exceptions;
	using Microsoft.Phone.Controls;
	using Properties;

    /// <summary>
    /// ViewModel для окна настройки пользовательских параметров соединения.
    /// </summary>
    public class DropboxDialogViewModel : LocalizableScreen
    {
        #region Fields

        /// <summary>
        /// Хранит адрес электронной почты пользователя.
        /// </summary>
        private string _email;

        /// <summary>
        /// Хранит пароль пользователя.
        /// </summary>
        private string _password;

    	private readonly IDropboxService _dropboxService;
		private readonly IAppSettings _appSettings;
		/// <summary>
		/// Webbrowser для логина в dropbox
		/// </summary>
		private WebBrowser _webBrowser;
		/// <summary>
		/// Dropbox NetClient
		/// </summary>
    	private DropNetClient _client;
		/// <summary>
		/// Состояние бегущей строки(показывать или нет)
		/// </summary>
		private bool _indeterminate;
		/// <summary>
		/// Показывать ли индикатор прогресса
		/// </summary>
		private bool _progressVisible;
		/// <summary>
		/// Условия для кнопки(обработать или нет)
		/// </summary>
		private bool _canLogin = true;
		/// <summary>
		/// Закрыть окно с настройкой джобокса
		/// </summary>
		private bool _isClosing;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Credentials are loaded first, so Email starts from the saved user name.
        /// </summary>
        public DropboxDialogViewModel(IDropboxService dropboxService, IAppSettings appSettings)
        {
        	_dropboxService = dropboxService;
        	_appSettings = appSettings;

            this.SetCredentials();
			_isClosing = false;
        }

        #endregion

        /// <summary>
        /// Only the user name is restored; the password is never read back from settings.
        /// </summary>
        private void SetCredentials()
        {
            this.Email = _appSettings.DropboxUserName;
        }

		/// <summary>
		/// Состояние бегущей строки
		/// </summary>
		public bool Indeterminate
		{
			get
			{
				return _indeterminate;
			}
			set
			{
				_indeterminate = value;
				NotifyOfPropertyChange(() => Indeterminate);
			}
		}

		/// <summary>
		/// Видимость индикатора прогресса
		/// </summary>
		public bool ProgressVisible
		{
			get
			{
				return _progressVisible;
			}
			set
			{
				_progressVisible = value;
				NotifyOfPropertyChange(() => ProgressVisible);
			}
		}

		/// <summary>
		/// Email для джобокса
		/// </summary>
		public string Email
		{
			get
			{
				return _email;
			}

			// An empty value is not written to settings, so clearing the field keeps the stored
			// user name.
			set
			{
				_email = value;
				NotifyOfPropertyChange(() => Email);

				// Если не null или пустое
				if (!string.IsNullOrEmpty(_email))
				{
					_appSettings.DropboxUserName = _email;
				}
			}
		}

		/// <summary>
		/// Пароль для джобокса
		/// </summary>
        public string Password
		{
			get
			{
				return _password;
			}

			set
			{
				_password = value;
				NotifyOfPropertyChange(() => Password);
			}
		}

		/// <summary>
		/// Залогинится в Dropbox
		/// </summary>
		public void Login()
		{
			// Открыть бегущую строку
			this.SetProgressState(true);
			// The button is disabled until OnError or OnSuccess turns it back on, so repeated taps
			// cannot start parallel token requests.
			_canLogin = false;
			NotifyOfPropertyChange(() => CanLogin);
			// Инициализирование клиента для джобокса
			_client = (DropNetClient)_dropboxService.GlobalClient;
			// The browser is used only after the request token arrives, because the authorize URL
			// is built from that token.
			_client.GetTokenAsync(
				delegate(DropNet.Models.UserLogin userToken)
					{
						// This page is the callback target; BrowserLoadCompleted treats any load
						// of its "/about" path as the end of the sign-in.
						var url = this._client.BuildAuthorizeUrl(OutsideAddress.Map("http://www.ebook-app.example/about"));
						// The handler is added on every login and never removed, so a second
						// attempt in the same dialog raises it twice per page load.
						_webBrowser.LoadCompleted += BrowserLoadCompleted;
						_webBrowser.Navigate(new Uri(url));
					},
				delegate(DropboxException error)
					{
						this.OnError(error);
					});

			// The fields are cleared at once, while the request is still running; sign-in goes
			// through the browser, not these values.
			Email = string.Empty;
			Password = string.Empty;
		}

		/// <summary>
		/// Необходимо проанализировать ответ от Dropbox и если сервер вернул успешный ответ,
		/// то закрыть диалог авторизации.
		/// </summary>
		private void BrowserLoadCompleted(object sender, NavigationEventArgs e)
		{
			// Pages loaded on the way, such as the sign-in form itself, are ignored; only the
			// callback path leads to the access token.
			if (e.Uri.AbsolutePath == "/about")
			{
				_client.GetAccessTokenAsync(
					delegate(DropNet.Models.UserLogin response)
					{
						// The token pair is written into the shared settings object, so other
						// parts of the app can use the new login.
						_appSettings.DropboxUserLogin.Secret = response.Secret;
						_appSettings.DropboxUserLogin.Token = response.Token;
						this.OnSuccess();
					},
					delegate(DropboxException error)
					{
						this.OnError(error);
					});
			}
		}
		/// <summary>
		/// The result is null on failure, so whoever opened the dialog can tell failure apart from
		/// success.
		/// </summary>
		private void OnError(DropNet.Exceptions.DropboxException error)
		{
			this.Result = null;
			this.SetProgressState(false);
			_canLogin = true;
			NotifyOfPropertyChange(() => CanLogin);
			// Вывод сообщения
			System.Windows.MessageBox.Show(string.Format(AppResources.Message_ErrorConnectingDropbox, error.Message));
			// _isClosing keeps TryClose from running twice when an error, success or cancel
			// arrives after closing has begun.
			if (this._isClosing)
			{
				return;
			}

			this._isClosing = true;
			this.TryCloseAsync();
		}
		/// <summary>
		/// The result becomes a localized success text, not a flag, so the caller compares it
		/// against that resource.
		/// </summary>
		private void OnSuccess()
		{
			this.Result = AppResources.DropBoxDialogView_ResultSuccess;
			this.SetProgressState(false);
			_canLogin = true;
			NotifyOfPropertyChange(() => CanLogin);
			if (this._isClosing)
			{
				return;
			}

			this._isClosing = true;
			this.TryCloseAsync();
		}

		/// <summary>
		/// Получить токен.
		/// </summary>
		public void GetToken()
		{
			((DropNetClient)_dropboxService.GlobalClient).GetTokenAsync(
				delegate
				{
				},
				delegate
				{
					// Не необходимо ничего выводить, если произошла ошибка
				});
		}
		/// <summary>
		/// Доступна ли кнопка входа
		/// </summary>
		/// <value>
		///   <c>true</c> если вход доступен; otherwise, <c>false</c>.
		/// </value>
		public bool CanLogin
		{
			get
			{
				return _canLogin;
			}
			set
			{
				_canLogin = value;
			}
		}

		/// <summary>
        /// Обрабатывает нажатие на кнопку отмены выполнения операции.
        /// </summary>
        public void Cancel()
        {
			// Cancel clears the result even if a login is still pending; a late callback can still
			// overwrite it.
			this.Result = null;
			if (this._isClosing)
			{
				return;
			}

			this._isClosing = true;
			this.TryCloseAsync();
        }

		/// <summary>
		/// Статус подключения
		/// </summary>
    	public string Result { get; set; }

		/// <summary>
		/// Установка состояния индикатора прогресса и бегущей строки
		/// </summary>
		/// <param name="state">Состояние бегущей строки</param>
		private void SetProgressState(bool state)
		{
			// Both flags always move together; the view binds to them separately.
			Indeterminate = state;
			ProgressVisible = state;
		}

		/// <summary>
		/// Загружается View
		/// </summary>
		protected override void OnViewLoaded(object view)
		{
			// Получить ссылку на компонент LoginBrowser
			_webBrowser = ((DropboxDialogView) view).LoginBrowser;
			// The browser reference exists only after the view has loaded, so Login must not be
			// called before this.
			base.OnViewLoaded(view);
		}

    }
}
