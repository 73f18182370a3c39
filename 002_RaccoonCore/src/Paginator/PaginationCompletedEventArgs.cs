/*
 * Defines EventArgs carrying a single settable total count of pages.
 */
using System;

namespace RaccoonCore.Paginator
{
	public class PaginationCompletedEventArgs : EventArgs
	{
		public int PagesCount { get; set; }
		public PaginationCompletedEventArgs() { }
	}
}
