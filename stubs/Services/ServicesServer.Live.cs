// Stand-in for Windows Live: the sign-in (/authorize), which accepts at once and redirects back to
// the caller's redirect address with a new access token in the fragment, and the storage API
// (/v5.0/me, /v5.0/me/skydrive/files, /v5.0/{id}/files, /v5.0/{id}/content) over the folder, in
// the JSON the SkyDrive screen reads. Ids are computed from the relative paths: "folder.<id>" and
// "file.<id>".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace RaccoonServices
{
    public partial class ServicesServer
    {
        private const string LiveApiPrefix = "/v5.0/";
        private const string FolderIdPrefix = "folder.";
        private const string FileIdPrefix = "file.";

        /// <summary>
        /// Sign-in is granted at once, with no sign-in or consent page and no check of the client
        /// id, unlike Windows Live, which asks the user first.
        /// </summary>
        private static Reply LiveAuthorize(NameValueCollection query)
        {
            var redirect = query["redirect_uri"];
            if (string.IsNullOrEmpty(redirect))
            {
                return Reply.Text(400, "redirect_uri is missing");
            }
            var token = Guid.NewGuid().ToString("N");
            var scope = Uri.EscapeDataString(query["scope"] ?? string.Empty);
            return new Reply
            {
                Status = 302,
                Location = redirect + "#access_token=" + token + "&token_type=bearer&expires_in=3600&scope=" + scope,
            };
        }

        private Reply LiveApi(string path, NameValueCollection query, string baseUrl)
        {
            // Any access token that is not empty is accepted here, whereas Live checks that the
            // token is valid and unexpired.
            if (string.IsNullOrEmpty(query["access_token"]))
            {
                return Json(401, new { error = new { code = "request_token_missing", message = "An access token is needed." } });
            }

            if (path == "me")
            {
                // For "me", the first name is the served folder's name and the last name is always
                // empty, not the account owner's profile that Live returns.
                var name = Path.GetFileName(Folder);
                return Json(200, new Dictionary<string, object>
                {
                    { "first_name", name },
                    { "last_name", string.Empty },
                    { "link", baseUrl + "/" },
                });
            }
            if (path == "me/skydrive/files")
            {
                return LiveFolder(Folder, baseUrl);
            }

            var slash = path.IndexOf('/');
            var id = slash < 0 ? path : path.Substring(0, slash);
            var part = slash < 0 ? string.Empty : path.Substring(slash + 1);
            string full = null;
            try
            {
                if (part == "files" && id.StartsWith(FolderIdPrefix))
                {
                    full = FullPath(PathFromId(id.Substring(FolderIdPrefix.Length)));
                    if (full != null && Directory.Exists(full))
                    {
                        return LiveFolder(full, baseUrl);
                    }
                }
                if (part == "content" && id.StartsWith(FileIdPrefix))
                {
                    return FileReply(PathFromId(id.Substring(FileIdPrefix.Length)));
                }
            }
            catch (FormatException)
            {
            }
            return Json(404, new { error = new { code = "resource_not_found", message = "No such resource: " + path } });
        }

        /// <summary>
        /// A folder's subfolders and files, by name; every file is listed, the app picks the books.
        /// </summary>
        private Reply LiveFolder(string folder, string baseUrl)
        {
            var data = new DirectoryInfo(folder).EnumerateFileSystemInfos()
                .Where(entry => !IsHidden(entry.FullName))
                .OrderBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase)
                .Select(entry =>
                {
                    var relativePath = RelativePath(entry.FullName);
                    var isFolder = entry is DirectoryInfo;
                    var id = (isFolder ? FolderIdPrefix : FileIdPrefix) + PathId(relativePath);
                    return new Dictionary<string, object>
                    {
                        { "id", id },
                        { "name", entry.Name },
                        { "type", isFolder ? "folder" : "file" },
                        { "link", baseUrl + (isFolder ? LiveApiPrefix + id + "/files" : DownloadPrefix + EscapePath(relativePath)) },
                    };
                })
                .ToList();
            return Json(200, new { data });
        }

        private static Reply Json(int status, object value)
        {
            return Reply.Text(status, JsonSerializer.Serialize(value), "application/json; charset=utf-8");
        }
    }
}
