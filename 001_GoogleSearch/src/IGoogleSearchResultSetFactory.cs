/*
 * Contract for turning a query into a parsed result set through callbacks.
 */
using System;

namespace GoogleSearch
{
    public interface IGoogleSearchResultSetFactory
    {
        IGoogleSearchResultSet GetResultSet(string query, Action<GoogleSearchResultSet> success, Action<Exception> failure);
    }
}
