// Stand-in for DropNet's DropboxException: a failed Dropbox request.
using System;

namespace DropNet.Exceptions
{
    public class DropboxException : Exception
    {
        public DropboxException(string message)
            : base(message)
        {
        }
    }
}
