/*
 * Builds a DropNetClient from the API key and secret at construction and exposes it, typed as
 * object, through GlobalClient.
 */
using DropNet;
using RaccoonCore.Settings;

namespace RaccoonCore.Infrastructure
{
	public class DropboxService : ICloudService, IDropboxService
	{
		private const string ApiKey = "YOUR_DROPBOX_API_KEY";
		private const string ApiSecret = "YOUR_DROPBOX_API_SECRET";

		private readonly IAppSettings _appSettings;
		private DropNetClient _globalClient;

		public object GlobalClient
		{
			get { return _globalClient; }
		}

		public void LoginAsync(string email, string password)
		{
		}

		/// <summary>
		/// The client is created before the constructor returns, so GlobalClient is set from then
		/// on.
		/// </summary>
		public DropboxService(IAppSettings appSettings)
		{
			_appSettings = appSettings;
			InitializeClient();
		}

		private void InitializeClient()
		{
			var login = _appSettings.DropboxUserLogin;
			_globalClient = new DropNetClient(ApiKey, ApiSecret);
		}
	}
}
