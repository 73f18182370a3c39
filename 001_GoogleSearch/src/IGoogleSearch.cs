/*
 * Contract for running a query and returning a result set, with callbacks.
 */
using System;

namespace GoogleSearch
{
    public interface IGoogleSearch
    {

        IGoogleSearchResultSet Search(string query, Action<GoogleSearchResultSet> success, Action<Exception> failure);

    }
}
