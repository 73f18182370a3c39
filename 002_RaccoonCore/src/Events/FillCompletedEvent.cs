namespace RaccoonCore.Events
{
	/// <summary>
	/// Has no members; published when the library has been (re)filled.
	/// </summary>
	public class FillCompletedEvent
	{
	}
}
