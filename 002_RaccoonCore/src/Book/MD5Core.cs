using System;
using System.Security.Cryptography;
using System.Text;

namespace Fb2Library
{
    /// <summary>
    /// Makes a Guid from a string that is the same for the same string on every run, so a book
    /// without an ID keeps the same key (e.g. from its file name).
    /// </summary>
    public static class MD5Core
    {
        /// <summary>
        /// The MD5 hash of the string's UTF-8 bytes, read as the Guid's 16 bytes.
        /// </summary>
        public static Guid GetDeterministicGuid(string input)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }
    }
}
