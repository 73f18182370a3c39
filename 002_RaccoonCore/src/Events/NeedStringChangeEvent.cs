namespace RaccoonCore.Events
{
	/// <summary>
	/// Has no members; published after the language changes so screens reload their strings.
	/// </summary>
	public class NeedStringChangeEvent
	{
	}
}
