namespace RaccoonCore.Infrastructure
{
	/// <summary>
	/// The Dropbox service: the shared DropNet client the Dropbox screens cast and use.
	/// </summary>
	public interface IDropboxService
	{
		object GlobalClient { get; }

		void LoginAsync(string email, string password);
	}
}
