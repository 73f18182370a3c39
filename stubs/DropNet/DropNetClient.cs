// Stand-in for DropNet's DropNetClient: the Dropbox client, over a local folder that stands for
// the user's Dropbox (the RACCOON_DROPBOX_FOLDER environment variable; unset, an empty folder
// under the temp folder). Its sign-in accepts at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DropNet.Exceptions;
using DropNet.Models;
using RestSharp;

namespace DropNet
{
    public class DropNetClient
    {
        private const string FolderVariable = "RACCOON_DROPBOX_FOLDER";

        private static string _emptyFolder;

        private readonly string _root;
        private UserLogin _requestToken;

        public DropNetClient(string apiKey, string appSecret)
        {
            _root = Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrEmpty(_root))
            {
                _root = _emptyFolder ?? (_emptyFolder = Directory.CreateTempSubdirectory("raccoon-dropbox").FullName);
            }
        }

        /// <summary>
        /// Gets a request token.
        /// </summary>
        public void GetTokenAsync(Action<UserLogin> success, Action<DropboxException> failure)
        {
            Run(() => _requestToken = NewToken(), success, failure);
        }

        /// <summary>
        /// The address where the user grants access; as the grant is at once, it is the callback
        /// address with the request token, as Dropbox redirects to it.
        /// </summary>
        public string BuildAuthorizeUrl(string callback)
        {
            return string.Format("{0}{1}oauth_token={2}", callback, callback.Contains("?") ? "&" : "?",
                Uri.EscapeDataString(_requestToken.Token));
        }

        /// <summary>
        /// Trades the request token for an access token.
        /// </summary>
        public void GetAccessTokenAsync(Action<UserLogin> success, Action<DropboxException> failure)
        {
            Run(() =>
                {
                    if (_requestToken == null)
                    {
                        throw new DropboxException("No request token");
                    }
                    return NewToken();
                }, success, failure);
        }

        /// <summary>
        /// The entry of a path with, for a folder, its subfolders and files.
        /// </summary>
        public void GetMetaDataAsync(string path, Action<MetaData> success, Action<DropboxException> failure)
        {
            Run(() =>
                {
                    var fullPath = GetFullPath(path);
                    var metaData = CreateMetaData(path, Directory.Exists(fullPath));
                    if (!metaData.Is_Dir)
                    {
                        return metaData;
                    }
                    metaData.Contents = new List<MetaData>();
                    foreach (var entry in new DirectoryInfo(fullPath).EnumerateFileSystemInfos())
                    {
                        var entryPath = path.TrimEnd('/') + "/" + entry.Name;
                        metaData.Contents.Add(CreateMetaData(entryPath, entry is DirectoryInfo));
                    }
                    return metaData;
                }, success, failure);
        }

        /// <summary>
        /// The bytes of a file.
        /// </summary>
        public void GetFileAsync(string path, Action<RestResponse> success, Action<DropboxException> failure)
        {
            Run(() =>
                {
                    var fullPath = GetFullPath(path);
                    if (!File.Exists(fullPath))
                    {
                        throw new DropboxException("Path not found: " + path);
                    }
                    return new RestResponse { RawBytes = File.ReadAllBytes(fullPath) };
                }, success, failure);
        }

        /// <summary>
        /// The local path of a Dropbox path; a missing file or folder fails.
        /// </summary>
        private string GetFullPath(string path)
        {
            var fullPath = Path.Combine(_root, path.TrimStart('/'));
            if (!File.Exists(fullPath) && !Directory.Exists(fullPath))
            {
                throw new DropboxException("Path not found: " + path);
            }
            return fullPath;
        }

        private static MetaData CreateMetaData(string path, bool isDir)
        {
            var name = path.TrimEnd('/');
            return new MetaData { Is_Dir = isDir, Name = name.Substring(name.LastIndexOf('/') + 1), Path = path };
        }

        private static UserLogin NewToken()
        {
            return new UserLogin { Token = Guid.NewGuid().ToString("N"), Secret = Guid.NewGuid().ToString("N") };
        }

        /// <summary>
        /// Runs the request on a pool thread and calls back on the caller's synchronization
        /// context, if it has one.
        /// </summary>
        private static void Run<T>(Func<T> request, Action<T> success, Action<DropboxException> failure)
        {
            var context = SynchronizationContext.Current;
            ThreadPool.QueueUserWorkItem(state =>
                {
                    var result = default(T);
                    DropboxException error = null;
                    try
                    {
                        result = request();
                    }
                    catch (Exception e)
                    {
                        error = e as DropboxException ?? new DropboxException(e.Message);
                    }
                    SendOrPostCallback callback = x =>
                        {
                            if (error == null)
                            {
                                success(result);
                            }
                            else
                            {
                                failure(error);
                            }
                        };
                    if (context != null)
                    {
                        context.Post(callback, null);
                    }
                    else
                    {
                        callback(null);
                    }
                });
        }
    }
}
