/*
 * Loads, saves and deletes books kept in isolated storage, choosing a reader by file extension:
 * FB2 (plain, or as the first entry of a zip), plain text, and EPUB. Before parsing, a
 * character-set detector names the encoding. Windows-1251 content is decoded and re-encoded as
 * UTF-8, UTF-8 and ASCII are read as they are, and any other result is refused. LoadBooks walks
 * the Books folder with header-only parsing and deletes each file that gives no book, while
 * LoadBook parses one file on demand. Plain text is split into paragraphs and chapters by blank
 * lines, using a static flag that carries a pending chapter start from one loop pass to the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using FB2Library;
using Fb2Library;
using Ionic.Crc;
using Ionic.Zip;
using PhoneMd5;
using RaccoonCore.Infrastructure;
using RaccoonCore.Settings;
using RaccoonEpubLibrary;
using RaccoonReader.Properties;
using Caliburn.Micro;

namespace RaccoonReader.Services
{
    public static class FilesParser
    {
        private const string FolderName = "Books";
        /// <summary>
        /// With the trailing slash, bare names from GetFileNames can be prefixed directly, e.g.
        /// "Books/" + "a.fb2".
        /// </summary>
        private const string Directory = FolderName + "/";

        /// <summary>
        /// Resource paths of books bundled with the app; LoadBooksDebug copies any of them that are
        /// not yet in storage.
        /// </summary>
        private static readonly List<string> Books = new List<string>
        {
            Directory + "KonetsImperii.epub",
        };

        /// <summary>
        /// Set when a section break is written and cleared once the chapter after it is added;
        /// because it is static, its value persists between calls to AppendParagraphs.
        /// </summary>
        private static bool _newChapter;

        /// <summary>
        /// Parses every file directly under Books with headers only; as a side effect, files that
        /// give no book are deleted from storage.
        /// </summary>
        public static List<IFile> LoadBooks()
        {
            var list = new List<IFile>();

            LoadBooks(list, Directory, true);

            return list;
        }

        private static void LoadBooks(List<IFile> list, string directory, bool loadHeadersOnly)
        {
            // Makes sure the Books folder exists before GetFileNames searches it.
            CreateDirectory();

            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // GetFileNames returns names without their folder, so the directory is prepended
                // again before parsing or deleting.
                string[] fileNames = isoStorage.GetFileNames(directory + "*");
                
                foreach (string fileName in fileNames)
                {
                    var book = GetBook(isoStorage, loadHeadersOnly, directory + fileName);
                    if (book != null)
                    {
                        list.Add(book);
                    }
                    else
                    {
                        // An unknown extension and a failed parse both give null here, so such a
                        // file is removed from storage and the user is shown its name in an error
                        // message.
                        DeleteBook(isoStorage, directory + fileName);
                        ShowFileErrorMessage(fileName);
                    }
                }
            }
        }

        private static void ShowFileErrorMessage(string fileName)
        {
            // The message is sent through DispatcherHelper.SafeDispatch and formatted from a
            // resource string with the bare file name.
            DispatcherHelper.SafeDispatch(() => MessageBox.Show(String.Format(AppResources.MessageFormat_BadArchiveOrNotUtfFile, fileName)));
            
        }

        /// <summary>
        /// Removes the book file, the per-book folder named after id, and the id's entry in the
        /// RaccoonBooks settings dictionary, in that order.
        /// </summary>
        public static void DeleteBook(string file, string id)
        {
            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                DeleteBook(isoStorage, file);

                var directoryName = id;
                // The folder name is id with its colons removed, e.g. "a:b" becomes "ab", while
                // the settings entry is still looked up under the unchanged id.
                directoryName = directoryName.Replace(":", string.Empty);

                if (isoStorage.DirectoryExists(directoryName))
                {
                    // Files are deleted one by one first, because isolated storage's
                    // DeleteDirectory requires an empty directory.
                    var fileNames = isoStorage.GetFileNames(directoryName + "/" + "*.*");
                    if (fileNames.Length > 0)
                    {
                        foreach (var fileName in fileNames)
                            isoStorage.DeleteFile(directoryName + "/" + fileName);
                    }
                    isoStorage.DeleteDirectory(directoryName);
                }

                var appSettings = IoC.Get<IAppSettings>();
                var settingsDictionary = appSettings.RaccoonBooks;
                
                if (settingsDictionary.ContainsKey(id))
                {
                    settingsDictionary.Remove(id);
                }
            }
        }

        /// <summary>
        /// A failed delete is reported in a message box and swallowed, so the public DeleteBook
        /// still goes on to remove the folder and the settings entry.
        /// </summary>
        private static void DeleteBook(IsolatedStorageFile isoStorage, string file)
        {
            try
            {
                isoStorage.DeleteFile(file);
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format(AppResources.MessageFormat_ErrorDeletingFile, file));
            }
        }

        private static void CreateDirectory()
        {
            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                isoStorage.CreateDirectory(FolderName);
            }
        }

        /// <summary>
        /// The order of tests matters: "fb2.zip" is checked first, so "Tale.FB2.ZIP" (lowercased)
        /// goes to the zip reader. The ".fb2" test rejects any name containing ".zip", so a name
        /// like "a.zip.fb2" matches nothing, and every unmatched extension gives null.
        /// </summary>
        private static IFile GetBook(IsolatedStorageFile isoStorage, bool loadHeadersOnly, string fileName)
        {
            if (fileName.ToLower().EndsWith("fb2.zip"))
            {
                return GetZippedFbBook(isoStorage, fileName, loadHeadersOnly);
            }

            if (fileName.ToLower().EndsWith(".fb2") && !fileName.ToLower().Contains(".zip"))
            {
                return GetUnzippedFbBook(isoStorage, fileName, loadHeadersOnly);
            }

            if (fileName.ToLower().EndsWith(".txt"))
            {
                return GetTxtBook(fileName, loadHeadersOnly);
            }

            if (fileName.ToLower().EndsWith(".epub"))
            {
                return GetEpubBook(fileName, isoStorage, loadHeadersOnly);
            }

            return null;
        }

        /// <summary>
        /// Reads the whole stream into memory and decodes it with the given code page through
        /// PhoneMd5.Encoding. It then rewrites the encoding names and hands the UTF-8 bytes to an
        /// XmlReader that skips whitespace.
        /// </summary>
        private static XmlReader RecodeToUtf(Stream zis, int encodingPage)
        {
            var data = GetDataFromStream(zis);

            var encoding = PhoneMd5.Encoding.GetEncoding(encodingPage);
            var str = encoding.GetString(data, 0, data.Length);

            // The XML declaration must name utf-8 once the bytes are UTF-8, because XmlReader
            // decodes a byte stream according to the encoding the declaration names.
            str = ReplaceXmlEncodingHeader(str);

            var newStringInUtf8 = System.Text.Encoding.UTF8.GetBytes(str);
            var ms = new MemoryStream(newStringInUtf8);

            return XmlReader.Create(ms, new XmlReaderSettings {IgnoreWhitespace = true});
        }

        /// <summary>
        /// Works like RecodeToUtf for plain text, always decoding as code page 1251, and returns a
        /// StreamReader over the re-encoded UTF-8 bytes.
        /// </summary>
        private static StreamReader RecodeTextToUtf8(Stream zis)
        {
            var data = GetDataFromStream(zis);

            var encoding = PhoneMd5.Encoding.GetEncoding(1251);
            var str = encoding.GetString(data, 0, data.Length);

            str = ReplaceXmlEncodingHeader(str);

            var newStringInUtf8 = System.Text.Encoding.UTF8.GetBytes(str);
            var ms = new MemoryStream(newStringInUtf8);

            return new StreamReader(ms);
        }

        /// <summary>
        /// Matching is case-sensitive and covers only the all-lowercase and capitalized spellings;
        /// every occurrence anywhere in the text is replaced, not only the one in the declaration.
        /// </summary>
        private static string ReplaceXmlEncodingHeader(string str)
        {
            str = str.Replace("windows-1251", "utf-8");
            str = str.Replace("Windows-1251", "utf-8");

            str = str.Replace("windows-1250", "utf-8");
            str = str.Replace("Windows-1250", "utf-8");

            str = str.Replace("windows-1252", "utf-8");
            str = str.Replace("Windows-1252", "utf-8");

            return str;
        }

        private static IFile GetEpubBook(string fileName, IsolatedStorageFile isoStorage, bool loadHeadersOnly)
        {
            IFile fbBook;
            if (ReadEpubBook(fileName, isoStorage, loadHeadersOnly, out fbBook))
            {
                return fbBook;
            }
            return null;
        }

        /// <summary>
        /// Any exception thrown by EpubFile.Load becomes a false result with a null book.
        /// </summary>
        private static bool ReadEpubBook(string fileName, IsolatedStorageFile isoStorage, bool loadHeadersOnly, out IFile fbBook)
        {
            var book = new EpubFile(fileName);
            try
            {
                book.Load(fileName, isoStorage, loadHeadersOnly);
                fbBook = book;
                return true;
            }
            catch (Exception)
            {
                fbBook = null;
                return false;
            }
        }

        private static IFile GetUnzippedFbBook(IsolatedStorageFile isoStorage, string fileName, bool loadHeadersOnly)
        {
            return ReadUnzippedFbBookFile(fileName, isoStorage, loadHeadersOnly);
        }

        /// <summary>
        /// Only windows-1251 and utf-8 (ascii being part of it) are parsed; any other detected
        /// charset, or none at all, gives null.
        /// </summary>
        private static IFile ReadUnzippedFbBookFile(string fileName, IsolatedStorageFile isoStorage, bool loadHeadersOnly)
        {
            // GetFileEncoding gives null when the detector reports no charset, and that case ends
            // here before the file is opened for reading.
            var encodingPageString = GetFileEncoding(fileName);
            if (encodingPageString == null)
            {
                return null;
            }

            IFile fbBook;

            if (encodingPageString.ToLower() == "windows-1251")
            {
                // The file stream stays open until ReadFbBookFile returns. RecodeToUtf has already
                // copied the whole content into memory by then.
                using (var fs = isoStorage.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var rdr = RecodeToUtf(fs, 1251);

                    return ReadFbBookFile(fileName, loadHeadersOnly, out fbBook, rdr) ? fbBook : null;
                }
            }
            
            if (encodingPageString.ToLower() == "utf-8" || encodingPageString.ToLower() == "ascii")
            {
                using (var fs = isoStorage.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var rdr = XmlReader.Create(fs, new XmlReaderSettings {IgnoreWhitespace = true});

                    return ReadFbBookFile(fileName, loadHeadersOnly, out fbBook, rdr) ? fbBook : null;
                }
            }

            return null;
        }

        private static IFile GetZippedFbBook(IsolatedStorageFile isoStorage, string fileName, bool loadHeadersOnly)
        {
            IFile fbBook;
            if (!ReadZippedFbBookFile(fileName, isoStorage, loadHeadersOnly, out fbBook))
            {
                return null;
            }
            return fbBook;
        }

        /// <summary>
        /// Paragraphs are filled in before Load is called. A file that produces no paragraphs, such
        /// as an empty one or one whose encoding is undetected or unsupported, gives null.
        /// </summary>
        private static IFile GetTxtBook(string fileName, bool loadHeadersOnly)
        {
            var textFile = new TextFile(fileName);
            GetPlainTextParagraphs(fileName, textFile);
            textFile.Load(loadHeadersOnly);

            if (!textFile.TextParagraphs.Any())
            {
                return null;
            }

            return textFile;
        }

        /// <summary>
        /// Fills the file's TextParagraphs, TextSizes and Chapters. An undetected encoding, or one
        /// other than windows-1251, utf-8 or ascii, leaves them untouched. Exceptions during
        /// reading are swallowed, so whatever was added before the failure stays.
        /// </summary>
        public static void GetPlainTextParagraphs(string fileName, IFile file)
        {
            var encodingPageString = GetFileEncoding(fileName);

            var paragraph = new StringBuilder();

            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var fs = isoStorage.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (!String.IsNullOrEmpty(encodingPageString))
                    {
                        // The exact lowercase comparison relies on GetFileEncoding returning the
                        // charset already lowercased.
                        if (encodingPageString == "windows-1251")
                        {
                            using (var streamReader = RecodeTextToUtf8(fs))
                            {
                                try
                                {
                                    ReadTxtFile(paragraph, fs, streamReader, file);
                                    // The return skips the UTF-8 test. After a swallowed exception
                                    // control falls through to that test, which cannot match
                                    // "windows-1251", so the method ends.
                                    return;
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }

                        if (encodingPageString == "utf-8" || encodingPageString == "ascii")
                        {
                            using (var streamReader = new StreamReader(fs))
                            {
                                try
                                {
                                    ReadTxtFile(paragraph, fs, streamReader, file);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes ownership of reader and disposes it. Chapters get their Order from their position,
        /// e.g. 0, 1, 2.
        /// </summary>
        private static void ReadTxtFile(StringBuilder paragraph, IsolatedStorageFileStream fs, StreamReader reader, IFile file)
        {
            using (reader)
            {
                AppendParagraphs(paragraph, reader, file);

                for (var i = 0; i < file.Chapters.Count; i++)
                {
                    file.Chapters[i].Order = i;
                }

                reader.Close();
            }
        }

        /// <summary>
        /// A blank line ends a paragraph. Each paragraph is stored as a type 0 text entry followed
        /// by a type 1 empty entry, and TextSizes gets the running character total for each entry.
        /// Example: paragraphs of 10 and 5 characters give sizes 10, 10, 15, 15. The end of the file
        /// ends a last paragraph with no blank line after it.
        /// </summary>
        private static void AppendParagraphs(StringBuilder paragraph, StreamReader reader, IFile file)
        {
            string line;
            int paragraphCounter = 0;
            int textSizesChecker = 0;
            int emptyStringsChecker = 0;

            // At end of file ReadLine gives null. If a paragraph is still pending, an empty string
            // is substituted once to flush it; on the next pass the builder is empty, so the loop
            // ends.
            while ((line = reader.ReadLine() ?? (paragraph.Length > 0 ? String.Empty : null)) != null)
            {
                if (line.Length == 0)
                {
                    if (paragraph.Length > 0)
                    {
                        // The first flushed paragraph also becomes the title of the first chapter,
                        // starting at index 0.
                        if (paragraphCounter == 0)
                        {
                            var chapter = new TextChapter {Title = paragraph.ToString(), ParagraphIndex = paragraphCounter};
                            file.Chapters.Add(chapter);
                        }

                        // The counter holds the blank lines since the last flush, including the
                        // one that caused it, and any leading blank lines, so three or more blank
                        // lines between paragraphs produce a section break. Example: A (10 chars),
                        // three blank lines, B (5 chars) gives sizes 10, 10, 10, 15, 15, with the
                        // section break entry before B.
                        if (emptyStringsChecker >= 3)
                        {
                            var sectionBreak = new TextParagraph(ParagraphKind.SectionBreak, paragraphCounter, String.Empty);
                            file.TextParagraphs.Add(sectionBreak);

                            file.TextSizes.Add(textSizesChecker);

                            paragraphCounter++;

                             _newChapter = true;
                        }

                        var textParagraph = new TextParagraph(ParagraphType: ParagraphKind.Text, Order: paragraphCounter, Text: paragraph.ToString());

                        // Reset only after the section-break decision, so the blank line that
                        // flushes this paragraph starts the next count at 1.
                        emptyStringsChecker = 0;

                        file.TextParagraphs.Add(textParagraph);
                        textSizesChecker += paragraph.Length;
                        
                        file.TextSizes.Add(textSizesChecker);
                        paragraphCounter++;

                        // The chapter's ParagraphIndex is read after the counter was increased for
                        // the text entry. It equals the order of the break entry that follows; in
                        // the example above, B's chapter gets 4.
                        if (_newChapter)
                        {
                            var chapter = new TextChapter { Title = paragraph.ToString(), ParagraphIndex = paragraphCounter};
                            file.Chapters.Add(chapter);
                            _newChapter = false;
                        }

                        // Clears the builder so the next lines start a fresh paragraph, which also
                        // stops the end-of-file flush from repeating.
                        paragraph.Remove(0, paragraph.Length);

                        var emptyParagraph = new TextParagraph(ParagraphKind.ParagraphBreak, paragraphCounter, String.Empty);
                        file.TextParagraphs.Add(emptyParagraph);
                        
                        file.TextSizes.Add(textSizesChecker);
                        paragraphCounter++;
                    }

                    // Counted for every blank line, whether or not it flushed a paragraph.
                    emptyStringsChecker++;
                    continue;
                }

                if (paragraph.Length > 0)
                {
                    // Consecutive non-blank lines are joined with one space, e.g. "ab" and "cd"
                    // become "ab cd", whose length of 5 goes into TextSizes.
                    paragraph.Append(" ");
                }

                paragraph.Append(line);
            }
        }

        /// <summary>
        /// Reads only the first zip entry. The encoding is detected in a separate pass that opens
        /// the archive again, and an unsupported encoding, a directory entry or a failed parse
        /// gives false.
        /// </summary>
        private static bool ReadZippedFbBookFile(string fileName, IsolatedStorageFile isolatedStorage, bool loadHeadersOnly, out IFile fbBook)
        {
            var encodingPageString = GetZippedFileEncoding(isolatedStorage, fileName);
            if (encodingPageString == null)
            {
                fbBook = null;
                return false;
            }

            using (var fs = isolatedStorage.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var zip = ZipFile.Read(fs))
                {
                    var entity = zip.Entries.FirstOrDefault();

                    if (entity != null)
                    {
                        if (!entity.IsDirectory)
                        {
                            CrcCalculatorStream zis = entity.OpenReader();

                            // ToLower is needed here because GetZippedFileEncoding returns the
                            // charset in the detector's own case.
                            if (encodingPageString.ToLower() == "windows-1251")
                            {
                                var finalReader = RecodeToUtf(zis, 1251);

                                if (ReadFbBookFile(fileName, loadHeadersOnly, out fbBook, finalReader))
                                {
                                    return true;
                                }
                            }

                            if (encodingPageString.ToLower() == "utf-8" || encodingPageString.ToLower() == "ascii")
                            {
                                var finalReader = XmlReader.Create(zis, new XmlReaderSettings {IgnoreWhitespace = true});

                                if (ReadFbBookFile(fileName, loadHeadersOnly, out fbBook, finalReader))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            fbBook = null;
            return false;
        }

        /// <summary>
        /// Takes ownership of rdr and disposes it on exit. A failure to parse the XML gives false,
        /// while a failure in Fb2File.Load is only written to the console and still returns true
        /// with a partly loaded book.
        /// </summary>
        private static bool ReadFbBookFile(string fileName, bool loadHeadersOnly, out IFile fbBook, XmlReader rdr)
        {
            using (rdr)
            {
                try
                {
                    var xDoc = XDocument.Load(rdr, LoadOptions.PreserveWhitespace);

                    var tempBook = new Fb2File(filename: fileName);
                    try
                    {
                        tempBook.Load(doc: xDoc, loadHeadersOnly: loadHeadersOnly);
                    }
                        // ReSharper disable EmptyGeneralCatchClause
                    catch (Exception ex)
                        // ReSharper restore EmptyGeneralCatchClause
                    {
                        Console.WriteLine(string.Format("Error loading file : {0}", ex.Message));
                    }

                    fbBook = tempBook;
                    return true;
                }
                catch (Exception)
                {
                    rdr.Close();
                }

                rdr.Close();
                fbBook = null;
                return false;
            }
        }

        /// <summary>
        /// Creates the Books folder and copies each bundled book in Books that is not already in
        /// storage.
        /// </summary>
        public static void LoadBooksDebug()
        {
            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                isoStorage.CreateDirectory(FolderName);

                var booksToCopy = Books.Where(book => !isoStorage.FileExists(book));

                foreach (var book in booksToCopy)
                {
                    CopyBook(isoStorage, book);
                }
            }
        }

        /// <summary>
        /// Copies an app resource into storage one byte at a time; FileMode.Create overwrites any
        /// existing file at that path.
        /// </summary>
        private static void CopyBook(IsolatedStorageFile isoStorage, string book)
        {
            using (var stream = new IsolatedStorageFileStream(book, FileMode.Create, isoStorage))
            {
                using (var writer = new BinaryWriter(stream))
                {
                    var uri = string.Format(CultureInfo.InvariantCulture, book);
                    // The resource is looked up under the app's "/RaccoonReader;component/" path,
                    // e.g. "/RaccoonReader;component/Books/KonetsImperii.epub".
                    var resource = Application.GetResourceStream(new Uri("/RaccoonReader;component/" + uri, UriKind.Relative));

                    using (var reader = new BinaryReader(resource.Stream))
                    {
                        var length = resource.Stream.Length;
                        long i = 0;

                        while (i < length)
                        {
                            writer.Write(reader.ReadByte());
                            ++i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the full content, not just headers, for the given storage path.
        /// </summary>
        public static IFile LoadBook(string fileName)
        {
            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return GetBook(isoStorage, false, fileName);
            }
        }

        public static IFile LoadBook(String fileName, bool loadHeadersOnly)
        {
            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return GetBook(isoStorage, loadHeadersOnly, fileName);
            }
        }

        /// <summary>
        /// The buffer is sized from Length, so the stream must report a length. The loop is needed
        /// because Read may return fewer bytes than asked; if the stream ends early, the remaining
        /// bytes stay zero.
        /// </summary>
        private static byte[] GetDataFromStream(Stream zis)
        {
            var data = new byte[zis.Length];

            var offset = 0;
            while (offset < data.Length)
            {
                var read = zis.Read(data, offset, data.Length - offset);
                if (read <= 0)
                {
                    break;
                }
                offset += read;
            }
            return data;
        }

        /// <summary>
        /// Writes bytes to directoryName/fileName only if the detected encoding is utf-8,
        /// windows-1251 or ascii; EPUB skips detection. An unknown extension leaves the encoding
        /// empty and shows an error message, and an existing file is left untouched.
        /// </summary>
        public static void SaveBook(byte[] bytes, String fileName, String directoryName)
        {
            string encodingPage = String.Empty;

            var stream = new MemoryStream(bytes);
            // These tests are separate ifs, but a name ending in "fb2.zip" matches only the first,
            // because the second rejects names containing ".zip".
            if (fileName.ToLower().EndsWith("fb2.zip"))
            {
                encodingPage = GetFileEncoding(stream,true);
            }
            
            if (fileName.ToLower().EndsWith(".fb2") && !fileName.ToLower().Contains(".zip"))
            {
                encodingPage = GetFileEncoding(stream, false);
            }

            if (fileName.ToLower().EndsWith(".txt"))
            {
                encodingPage = GetFileEncoding(stream, false);
            }

            if (fileName.ToLower().EndsWith(".epub"))
            {
                encodingPage = "utf-8";
            }

            if(!String.IsNullOrEmpty(encodingPage))
            {
                if (encodingPage.ToLower() == "utf-8" || encodingPage.ToLower() == "windows-1251" || encodingPage.ToLower() == "ascii")
                {
                    using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (!isoStorage.DirectoryExists(directoryName))
                        {
                            isoStorage.CreateDirectory(directoryName);
                        }
                        string filePath = directoryName + "/" + fileName;
                        // A file already at that path makes the method return without writing or
                        // reporting anything.
                        if (isoStorage.FileExists(filePath))
		                     return;
                        using (var fileStream = new IsolatedStorageFileStream(filePath, FileMode.Create, isoStorage))
                        {
                            fileStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                else
                {
                    ShowFileErrorMessage(fileName);
                    return;
                }
            }
            else
            {
                ShowFileErrorMessage(fileName);
            }
        }

        /// <summary>
        /// Compares the free space in the store, in bytes, with length.
        /// </summary>
        public static bool IsSpaceAvailable(int length)
        {
            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return isoStorage.AvailableFreeSpace >= length;
            }
        }

        /// <summary>
        /// Creates directoryName if it is missing, but looks up fileName as given rather than
        /// joined with directoryName.
        /// </summary>
        public static bool BookExist(String fileName, String directoryName)
        {
            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isoStorage.DirectoryExists(directoryName))
                {
                    isoStorage.CreateDirectory(directoryName);
                }
                return isoStorage.FileExists(fileName);
            }
        }

        /// <summary>
        /// Feeds the whole first entry to the charset detector and returns the charset in its
        /// original case. It returns null for an empty archive, a first entry that is a directory,
        /// or no detection.
        /// </summary>
        private static string GetZippedFileEncoding(IsolatedStorageFile isoStorage, string fileName)
        {
            using (var fs = isoStorage.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var zip = ZipFile.Read(fs))
                {
                    var entity = zip.Entries.FirstOrDefault();
                    if (entity != null)
                    {
                        if (!entity.IsDirectory)
                        {
                            CrcCalculatorStream zis = entity.OpenReader();
                            var cdet = new Ude.CharsetDetector();
                            cdet.Feed(zis);
                            cdet.DataEnd();
                            if (cdet.Charset != null)
                            {
                                return cdet.Charset;
                            }
                            return null;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the detected charset lowercased, or null when the detector reports none.
        /// </summary>
        private static string GetFileEncoding(string fileName)
        {
            using (var isoStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var fs = isoStorage.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var cdet = new Ude.CharsetDetector();
                    cdet.Feed(fs);
                    cdet.DataEnd();
                    if (cdet.Charset != null)
                    {
                        return cdet.Charset.ToLower();
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Used by SaveBook on in-memory bytes. For a zip it inspects only the first entry, and
        /// unlike the path-based overload it does not lowercase the result.
        /// </summary>
        private static string GetFileEncoding(Stream stream, bool isZip)
        {
            if (isZip)
            {
                using (var zip = ZipFile.Read(stream))
                {
                    var entity = zip.Entries.FirstOrDefault();
                    if (entity != null)
                    {
                        if (!entity.IsDirectory)
                        {
                            CrcCalculatorStream zis = entity.OpenReader();
                            var cdet = new Ude.CharsetDetector();
                            cdet.Feed(zis);
                            cdet.DataEnd();
                            if (cdet.Charset != null)
                            {
                                return cdet.Charset;
                            }
                            return null;
                        }
                    }
                }
                return null;

            }
            else
            {
                var cdet = new Ude.CharsetDetector();
                cdet.Feed(stream);
                cdet.DataEnd();
                if (cdet.Charset != null)
                {
                    return cdet.Charset;
                }
                return null;
            }
        }
    }
}
