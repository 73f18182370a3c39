using RaccoonCore.Atom;

namespace RaccoonCore.Events
{
	/// <summary>
	/// A catalogue book the user asked for: the entry and the reader of the catalogue it came from.
	/// </summary>
	public class OpdsDownloadRequiredEvent
	{
		public IOpdsReader Reader { get; set; }

		public Entry Entry { get; set; }
	}
}
