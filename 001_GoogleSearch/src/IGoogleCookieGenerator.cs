/*
 * Contract for fetching a cookie string, reported through success or failure callbacks.
 */
using System;

namespace GoogleSearch
{
    public interface IGoogleCookieGenerator
    {
        string GetCookies(Action<string> success, Action<Exception> failure);
    }
}
