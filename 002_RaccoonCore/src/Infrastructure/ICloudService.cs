namespace RaccoonCore.Infrastructure
{
	/// <summary>
	/// Marks a cloud storage service the app can download books from.
	/// </summary>
	public interface ICloudService
	{
	}
}
