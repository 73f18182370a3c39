/*
 * Lays out a book's text paragraphs as fixed-size pages and tracks the reader's position in each
 * book. Each paragraph is split into words, and each word is rendered to a bitmap and placed on a
 * Canvas one line at a time; a word that does not fit is hyphenated and its tail is carried in
 * _wordRestPart to the next word read. PaginateOneChapter only measures words and records where
 * each page starts (PageInfo entries in _bookInfo.Pages), while Paginate draws one page from such
 * a start. Page numbers are estimated from character counts rather than from the real layout.
 * Initialize must run before any page is requested, because it sets _spaceWidth and _bookInfo;
 * StopPagination stores _bookInfo back in the settings dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FB2Library;
using Fb2Library;
using Microsoft.Phone.Controls;
using RaccoonCore.Fonts;
using RaccoonCore.Hyphenator;
using RaccoonCore.Paginator;
using RaccoonCore.Settings;
using RaccoonCore.ViewModels;

namespace RaccoonReader.Paginators
{
	/// <summary>
	/// Subclasses may override Paginate; the rest of the layout, position bookkeeping and rendering
	/// is shared here.
	/// </summary>
	public abstract class BasePaginator : IPaginator
	{
		/// <summary>
		/// Margin given to every rendered page image and to full-page pictures.
		/// </summary>
		protected readonly Thickness BlockMargin = new Thickness(1);
		protected readonly Thickness PageMargin = new Thickness(0, 0, 0, 0);

		/// <summary>
		/// Measured in space widths, so a 6 px space gives a 24 px first-line indent.
		/// </summary>
		private const int FirstLineIndent = 4;
		private const double ParagraphSpacing = 1.0 / 3.0;

		/// <summary>
		/// Physical screen size in pixels; in landscape the page uses these two values swapped.
		/// </summary>
		public const int SCREEN_WIDTH = 480;
		public const int SCREEN_HEIGHT = 800;
		/// <summary>
		/// Reserved on each side of a line, so the portrait LineWidth is 480 - 2*10 = 460.
		/// </summary>
		private const int SIDE_INTERVAL = 10;

		private Size _pageSize;
		private static readonly Brush BlackBrush = new SolidColorBrush(Colors.Black);

		/// <summary>
		/// The orientation fields below feed the CompositeTransform that CreateBitmap applies when
		/// it renders the page onto the background.
		/// </summary>
		private PageOrientation _pageOrientation;
		private double _translateX;
		private double _translateY;
		private double _centerX;
		private double _centerY;
		private int _angle;

		/// <summary>
		/// Usable line width in pixels, recomputed whenever the page width changes.
		/// </summary>
		protected int LineWidth;
		/// <summary>
		/// Holds the tail of the last hyphenated word. The next word read is replaced by this tail,
		/// so both layout passes share it and continue a split word on the next line.
		/// </summary>
		private string _wordRestPart = string.Empty;
		/// <summary>
		/// Width of a rendered space, set in Initialize and used for indents and word gaps by
		/// PaginateOneChapter and AddLineToPage.
		/// </summary>
		private double _spaceWidth;
		
		private readonly IAppSettings _appSettings;
		private readonly string _bookKey;
		protected IFile FileSource;
		/// <summary>
		/// Working copy of this book's stored entry; changes reach _libInfo only through
		/// StopPagination.
		/// </summary>
		private BookInfoSettings _bookInfo;
		/// <summary>
		/// Settings dictionary of all books, keyed by the document ID.
		/// </summary>
		private readonly Dictionary<string, BookInfoSettings> _libInfo;
		/// <summary>
		/// Word bitmaps of the line being built; AddLineToPage empties it after placing the words.
		/// </summary>
		protected readonly List<WriteableBitmap> CurrentLine;

		/// <summary>
		/// Chapters are identified by the paragraph index at which they start, not by an ordinal.
		/// </summary>
		private int _chapterIndex;
		private int _pageOffsetIndex;
		private int _currentPageNumber;

		/// <summary>
		/// These are static, so they are shared by every paginator instance and set by both the
		/// constructor and SetRealPageOrientation.
		/// </summary>
		public static int MaxPageWidth { get; set; }
		public static int MaxPageHeight { get; set; }

		/// <summary>
		/// Characters stripped from every word before it is measured or drawn.
		/// </summary>
		private static readonly List<char> ControlSymbols = new List<char>
			{
				(char) 0x0,
				(char) 0x7,
				(char) 0x8,
				(char) 0xC,
				(char) 0xA,
				(char) 0xD,
				(char) 0x9,
				(char) 0xB
			};

		private readonly Hyphenator _hyphenBuilder;

		/// <summary>
		/// Cache used by ComputeCharWidth: a sample of up to 512 characters of book text and its
		/// average glyph width.
		/// </summary>
		private float _myCharWidth = -1;
		private readonly char[] _myLettersBuffer = new char[512];
		private int _myLettersBufferLength;
		private static readonly char[] SplitChars = { ' ', '\t', '\n', '\r' };

		/// <summary>
		/// Fallback sample for the width estimate when no text paragraph supplies characters.
		/// </summary>
		private static readonly char[] OurDefaultLetters =
			"System developers have used modeling languages for decades to specify, visualize, construct, and document systems. The Unified Modeling Language (UML) is one of those languages. UML makes it possible for team members to collaborate by providing a common language that applies to a multitude of different systems. Essentially, it enables you to communicate solutions in a consistent, tool-supported language.`~!@#$%^&*1234567890".
				ToCharArray();

		/// <summary>
		/// Reads the orientation from the settings: both portrait modes use 480x800 and landscape
		/// uses 800x480. Any other value leaves the static size from an earlier instance in place.
		/// </summary>
		protected BasePaginator(IFile fileSource, IAppSettings appSettings)
		{
			_hyphenBuilder = new Hyphenator();

			_appSettings = appSettings;
			CurrentLine = new List<WriteableBitmap>();

			if (_appSettings.ReadPageOrientation == ReadPageOrientation.Portrait ||
				_appSettings.ReadPageOrientation == ReadPageOrientation.PortraitReverse)
			{
				MaxPageWidth = SCREEN_WIDTH;
				MaxPageHeight = SCREEN_HEIGHT;
			}
			else if (_appSettings.ReadPageOrientation == ReadPageOrientation.Landscape)
			{
				MaxPageWidth = SCREEN_HEIGHT;
				MaxPageHeight = SCREEN_WIDTH;
			}

			LineWidth = MaxPageWidth - SIDE_INTERVAL * 2;

			FileSource = fileSource;

			// A book without an ID gets a GUID derived from its file name, so the same file maps
			// to the same settings key on each open.
			if (fileSource.DocumentInfo.ID == null)
			{
				fileSource.DocumentInfo.ID = MD5Core.GetDeterministicGuid(FileSource.FileName).ToString();
			}

			_bookKey = fileSource.DocumentInfo.ID;
			_libInfo = _appSettings.RaccoonBooks;

			// With an 800 px page, font size 24 and line interval 8, this gives 800 / 32 = 25
			// lines per page.
			MaxLines = (int) (PageHeight/(FontSizeFromSettings + LineInterval));
		}

		/// <summary>
		/// Restores the reading position. If the book is known and the font is unchanged, the saved
		/// chapter and page offset are used as they are. If the font changed, the chapter is
		/// paginated again up to the saved page's paragraph and the reader lands on the last page
		/// produced. Unknown books start at the beginning.
		/// </summary>
		public void Initialize()
		{
			// The space width must be known before PaginateOneChapter runs, since that pass uses
			// _spaceWidth.
			var spaceBitmap = GetWriteableBitmap(" ", FontStyles.Normal, FontWeights.Normal);
			_spaceWidth = spaceBitmap.PixelWidth;

			if (_libInfo.ContainsKey(_bookKey))
			{
				var info = _libInfo[_bookKey];
				// A clone, so the stored entry changes only when StopPagination writes it back.
				_bookInfo = info.Clone();

				if (_bookInfo.CurrentFontName == FontNameFromSettings && _bookInfo.CurrentFontSize == FontSizeFromSettings)
				{
					_chapterIndex = _bookInfo.ChapterIndex;
					_pageOffsetIndex = _bookInfo.PageNumber;
				}
				else
				{
					// Old page offsets describe the layout of the old font, so only the old page's
					// paragraph is kept as an anchor for the new layout.
					_chapterIndex = _bookInfo.ChapterIndex;
					_pageOffsetIndex = _bookInfo.PageNumber;

					var currentPage = _bookInfo.Pages.FirstOrDefault(p => (p.ChapterIndex == _chapterIndex && p.PageOffsetIndex == _pageOffsetIndex));

					if (currentPage != null)
					{
						var par = currentPage.ParagraphIndex;

						// Paginates one paragraph further unless that paragraph is an epigraph, so
						// the anchor paragraph is inside the pages produced. After the last
						// paragraph there is none to check, so it goes to the end.
						if (par + 1 == FileSource.TextParagraphs.Count || FileSource.TextParagraphs[par + 1].Kind != ParagraphKind.SectionBreak)
							par++;
						// The new font is recorded in the book info before page entries for the
						// new layout are added.
						_bookInfo.ChangeFont(FontNameFromSettings, FontSizeFromSettings);
						var pages = PaginateOneChapter(_chapterIndex, par);
						for (int i = 0; i < pages.Count; i++)
						{
							PageInfo pageInfo = pages[i];
							pageInfo.ChapterIndex = _chapterIndex;
							pageInfo.PageOffsetIndex = i;

							// Entries equal to one already in the list are not added a second
							// time.
							if (!_bookInfo.Pages.Contains(pageInfo))
							{
								_bookInfo.Pages.Add(pageInfo);
							}
						}

						// The last page produced is the one that holds the anchor paragraph.
						PageInfo lastPage = pages[pages.Count - 1];
						_pageOffsetIndex = lastPage.PageOffsetIndex;
					}
					else
					{
						// No page entry matches the saved position, so reading restarts at the
						// first page.
						_bookInfo.ChangeFont(FontNameFromSettings, FontSizeFromSettings);
						_chapterIndex = 0;
						_pageOffsetIndex = 0;
					}
				}

			}
			else
			{
				_bookInfo = new BookInfoSettings { CurrentFontName = FontNameFromSettings, CurrentFontSize = FontSizeFromSettings };
				_chapterIndex = 0;
				_pageOffsetIndex = 0;
			}

			_bookInfo.LastOpenDateTime = DateTime.Now;
		}

		#region IPaginator

		public double PageWidth
		{
			get { return MaxPageWidth; }
		}

		public double PageHeight
		{
			get { return MaxPageHeight; }
		}

		public int ChapterIndex
		{
			get { return _chapterIndex; }
		}

		public int PageOffsetIndex
		{
			get { return _pageOffsetIndex; }
		}

		public int CurrentPageNumber
		{
			get { return _currentPageNumber; }
		}

		public int PagesCount
		{
			// An estimate from the total text length, not a count of laid-out pages.
			get { return ComputeTextPageNumber(SizeOfFullText); }
		}

		/// <summary>
		/// Opens the first page of the chapter that holds the content item. Only the chapter's
		/// first paragraph is measured (upper bound start + 1), which is enough to record page 0.
		/// </summary>
		public void GoToChapter(BookContentItemViewModel bookContentItem)
		{
			var chapterParIndex = GetPreviousChapterIndex(bookContentItem.ParagraphIndex);
			var pages = PaginateOneChapter(chapterParIndex, chapterParIndex + 1);
			for (int i = 0; i < pages.Count; i++)
			{
				PageInfo pageInfo = pages[i];
				pageInfo.ChapterIndex = chapterParIndex;
				pageInfo.PageOffsetIndex = i;

				if (!_bookInfo.Pages.Contains(pageInfo))
				{
					_bookInfo.Pages.Add(pageInfo);
				}
			}
			// pages[0] is the chapter's first page, so the reader lands at its start.
			PageInfo lastPage = pages[0];
			_chapterIndex = lastPage.ChapterIndex;
			_pageOffsetIndex = lastPage.PageOffsetIndex;

		}

		/// <summary>
		/// Sets the rendering transform for the device's actual orientation. Landscape rotates by
		/// 90 or 270 degrees around the page center and shifts the result back onto the 480x800
		/// bitmap.
		/// </summary>
		public void SetRealPageOrientation(PageOrientation realOrientation)
		{
			_pageOrientation = realOrientation;

			if (realOrientation == PageOrientation.PortraitUp)
			{
				MaxPageWidth = SCREEN_WIDTH;
				MaxPageHeight = SCREEN_HEIGHT;

				_angle = 0;
				_translateX = 0;
				_translateY = 0;

				_centerX = PageWidth / 2;
				_centerY = PageHeight / 2;
			}
			else if (realOrientation == PageOrientation.PortraitDown)
			{
				MaxPageWidth = SCREEN_WIDTH;
				MaxPageHeight = SCREEN_HEIGHT;

				_angle = 180;
				_translateX = 0;
				_translateY = 0;

				_centerX = PageWidth / 2;
				_centerY = PageHeight / 2;
			}
			else if (realOrientation == PageOrientation.LandscapeLeft)
			{
				MaxPageWidth = SCREEN_HEIGHT;
				MaxPageHeight = SCREEN_WIDTH;

				_angle = 90;
				// For an 800x480 page the shift is (800 - 480) / 2 = 160, so TranslateX = -160 and
				// TranslateY = 160, with rotation around (400, 240).
				_translateX = -(PageWidth - PageHeight) / 2;
				_translateY = (PageWidth - PageHeight) / 2;

				_centerX = PageWidth / 2;
				_centerY = PageHeight / 2;
			}
			else if (realOrientation == PageOrientation.LandscapeRight)
			{
				MaxPageWidth = SCREEN_HEIGHT;
				MaxPageHeight = SCREEN_WIDTH;

				_angle = 270;
				_translateX = -(PageWidth - PageHeight) / 2;
				_translateY = (PageWidth - PageHeight) / 2;

				_centerX = PageWidth / 2;
				_centerY = PageHeight / 2;
			}

			// A new page size changes both line width and line count.
			LineWidth = MaxPageWidth - SIDE_INTERVAL * 2;
			MaxLines = (int)(PageHeight/ (FontSizeFromSettings + LineInterval));
			
			// Recorded page starts belong to the old layout, so they are discarded and pages are
			// laid out again on request.
			if (_bookInfo != null && _bookInfo.Pages != null)
			{
				_bookInfo.Pages.Clear();
			}
		}

		/// <summary>
		/// Writes the working book info, with its page entries, back into the settings dictionary,
		/// replacing any older entry for this book.
		/// </summary>
		public void StopPagination()
		{
			if (_libInfo == null)
			{
				return;
			}

			if (_libInfo.ContainsKey(_bookKey))
			{
				_libInfo.Remove(_bookKey);
			}

			_libInfo.Add(_bookKey, _bookInfo);
		}

		/// <summary>
		/// Each request builds a fresh canvas and draws the page from its recorded start.
		/// </summary>
		public FrameworkElement GetPage(int chapterIndex, int pageOffsetIndex)
		{
			var canvas = CreateNewPage();
			return PreparePage(chapterIndex, pageOffsetIndex, canvas);
		}

		/// <summary>
		/// Both public variants delegate to the private GetLastPage.
		/// </summary>
		public FrameworkElement QueryLastPage(int chapterIndex, out int pageOffsetIndex)
		{
			return GetLastPage(chapterIndex, out pageOffsetIndex, paginateIfNecessary: false);
		}

		public FrameworkElement GetLastPage(int chapterIndex, out int pageOffsetIndex)
		{
			return GetLastPage(chapterIndex, out pageOffsetIndex, paginateIfNecessary: true);
		}

		/// <summary>
		/// Scans backward from two paragraphs before the given index and returns the first
		/// paragraph after the nearest section break. Example: with a break at 10 and text at 11,
		/// an input of 15 checks 13, 12, 11 and 10 and returns 11. The scan stops before index 0,
		/// so when no break is found the result is 0.
		/// </summary>
		public int GetPreviousChapterIndex(int prevPageChapterIndex)
		{
			for (int i = prevPageChapterIndex - 2; i > 0; i--)
			{
				var curPar = FileSource.TextParagraphs[i];

				if (curPar.Kind == ParagraphKind.SectionBreak && FileSource.TextParagraphs[i + 1].Kind != ParagraphKind.SectionBreak)
				{
					return i + 1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Returns the first paragraph after the next run of section breaks. Example: from 11 with
		/// breaks at 20 and 21 the result is 22. When no break follows, the result is
		/// TextParagraphs.Count.
		/// </summary>
		public int GetNextChapterIndex(int nextPageChapterIndex)
		{
			int i = nextPageChapterIndex + 1;
			while (i < FileSource.TextParagraphs.Count)
			{
				var curPar = FileSource.TextParagraphs[i];
				if (curPar.Kind == ParagraphKind.SectionBreak)
				{
					i++;
					while (i < FileSource.TextParagraphs.Count && FileSource.TextParagraphs[i].Kind == ParagraphKind.SectionBreak)
					{
						i++;
					}

					return i;
				}

				i++;
			}
			return i;
		}

		/// <summary>
		/// Ignored until Initialize has created the book info.
		/// </summary>
		public void OnPageChanged(int chapterIndex, int pageOffsetIndex)
		{
			if (_bookInfo != null)
			{
				_bookInfo.ChapterIndex = chapterIndex;
				_bookInfo.PageNumber = pageOffsetIndex;

				CalculateCurrentPageNumber(chapterIndex, pageOffsetIndex);
			}
		}

		/// <summary>
		/// The page number is estimated as characters before the page's start divided by the
		/// estimated characters per page. Example: 5000 characters at 1000 per page gives ceil(5) +
		/// 1 = 6. The number is left unchanged when the page has no recorded entry.
		/// </summary>
		private void CalculateCurrentPageNumber(int chapterIndex, int pageOffsetIndex)
		{
			var existedPageInfo = _bookInfo.Pages.FirstOrDefault(p => p.ChapterIndex == chapterIndex && p.PageOffsetIndex == pageOffsetIndex);
			if (existedPageInfo != null)
			{
				float charsPerline;
				float charsPerPage = ComputeCharsPerPage(out charsPerline);
				int textSize = SizeOfTextBeforeCursor(existedPageInfo.ParagraphIndex, existedPageInfo.WordIndex);
				_currentPageNumber = (int)(Math.Ceiling(textSize / charsPerPage)) + 1;
			}
		}
		#endregion IPaginator
		/// <summary>
		/// Draws a page from its recorded start and records where the following page starts. It
		/// returns null for a negative offset, an unrecorded page, a start past the last paragraph,
		/// or an empty page at the end of the book.
		/// </summary>
		private FrameworkElement PreparePage(int chapterIndex, int pageOffsetNumber, Canvas pageCanvas)
		{
			pageCanvas.Children.Clear();

			if (pageOffsetNumber < 0)
			{
				return null;
			}

			var oldChapterIndex = chapterIndex;
			var oldPageOffsetIndex = pageOffsetNumber;
			var currentPage = _bookInfo.Pages.FirstOrDefault(p => p.ChapterIndex == oldChapterIndex && p.PageOffsetIndex == oldPageOffsetIndex);

			if (currentPage != null)
			{
				var paragraph = currentPage.ParagraphIndex;
				var words = currentPage.WordIndex;

				if (paragraph == FileSource.TextParagraphs.Count)
				{
					return null;
				}

				// Paginate advances chapterIndex, paragraph and words to the position where this
				// page stopped.
				Paginate(ref chapterIndex, ref paragraph, ref words, pageCanvas);

				// The page ended on a section break, so it is the chapter's last page; offset -1
				// makes the next page's offset 0 in the new chapter.
				if (chapterIndex != oldChapterIndex)
				{
					currentPage.IsLastPageInChapter = true;
					pageOffsetNumber = -1;
				}

				// The stop position becomes the start of the next page, so pages can be drawn one
				// after another without a separate measuring pass.
				if (paragraph < FileSource.TextParagraphs.Count)
				{
					var newCurrentPageInfo = new PageInfo
							{
								ChapterIndex = chapterIndex,
								PageOffsetIndex = pageOffsetNumber + 1,
								ParagraphIndex = paragraph,
								WordIndex = words
							};

					if (!_bookInfo.Pages.Contains(newCurrentPageInfo))
					{
						_bookInfo.Pages.Add(newCurrentPageInfo);
					}
				}
				else
				{
					// Reached the end of the text and drew nothing, so there is no page.
					if (!pageCanvas.Children.Any())
					{
						return null;
					}
				}
			}
			else
			{
				return null;
			}

			var image = CreateBitmap(pageCanvas);
			image.Margin = PageMargin;
			return image;
		}

		/// <summary>
		/// Turns the laid-out canvas into one screen-sized image. A canvas that holds a single
		/// Image (a picture page) first has that image snapshotted and replaced by a full-page
		/// version. The canvas is then measured and arranged at page size and rendered with the
		/// orientation transform onto a 480x800 background taken from the theme.
		/// </summary>
		private Image CreateBitmap(Canvas canvas)
		{
			if (canvas == null)
				return null;

			if (canvas.Children.Count == 1 && canvas.Children[0] is Image)
			{
				var img = (Image)canvas.Children[0];

				WriteableBitmap firstPageBitmap;
				try
				{
					// If the snapshot throws, an empty image is used so the page still renders.
					firstPageBitmap = new WriteableBitmap(img, null);
				}
				catch (Exception)
				{
					var image = new Image();
					firstPageBitmap = new WriteableBitmap(image, null);
				}

				canvas.Children.Clear();

				// Images with no tag or tagged "endText" keep their natural size; other tags, such
				// as "image", are scaled uniformly to the page.
				var keepNaturalSize = img.Tag == null || img.Tag.ToString() == "endText";

				var newImage = new Image
				               	{
				               		Source = firstPageBitmap,
				               		Stretch = keepNaturalSize ? Stretch.None : Stretch.Uniform,
				               		Margin = BlockMargin,
				               		Width = PageWidth,
				               		Height = PageHeight
				               	};

				canvas.Children.Add(newImage);
			}

			// Measure and Arrange lay out the canvas children before the Render call below.
			canvas.Measure(new Size(PageWidth, PageHeight));
			canvas.Arrange(new Rect(0, 0, PageWidth, PageHeight));

			var newBmp = GetCurrentThemeBackgroundImage();
			WriteableBitmap background;
			if (newBmp != null)
			{
				background = new WriteableBitmap(newBmp, null);
			}
			else
			{
				background = new WriteableBitmap(SCREEN_WIDTH, SCREEN_HEIGHT);
				background.Clear(GetCurrentThemeBackgroundColor());
			}

			// The transform state comes from SetRealPageOrientation.
			var transform = new CompositeTransform();

			transform.TranslateX = _translateX;
			transform.TranslateY = _translateY;
			transform.Rotation = _angle;
			transform.CenterX = _centerX;
			transform.CenterY = _centerY;

			background.Render(canvas, transform);

			background.Invalidate();
			var result = new Image
				{
					Source = background,
					Stretch = Stretch.None,
					Margin = BlockMargin,
					Width = SCREEN_WIDTH,
					Height = SCREEN_HEIGHT
				};
			
			return result;
		}

		private static void ShowMemoryUsage()
		{
		}

		/// <summary>
		/// Draws one page starting at paragraphIndex and wordIndex, and on return leaves the refs
		/// at the start of the next page. maxLines counts the lines drawn, and setting it to
		/// MaxLines + 1 ends the page at the next check. paragraphIndex -1 marks the end of the
		/// book.
		/// </summary>
		protected virtual void Paginate(ref int chapterIndex, ref int paragraphIndex, ref int wordIndex, Canvas page)
		{
			if (FileSource == null)
			{
				return;
			}

			// Starting exactly at the end yields no page and marks the end of the book.
			if (paragraphIndex == FileSource.TextParagraphs.Count)
			{
				paragraphIndex = -1;
				wordIndex = 0;
				return;
			}

			var spaceBitmap = GetWriteableBitmap(" ", FontStyles.Normal, FontWeights.Normal);
			var spaceWidth = spaceBitmap.PixelWidth;
			var maxLines = 0;
			var indent = false;

			while (paragraphIndex < FileSource.TextParagraphs.Count && paragraphIndex != -1)
			{
				if(paragraphIndex == -1)
					return;

				if (maxLines >= MaxLines)
				{
					return;
				}

				ITextParagraph paragraph = FileSource.TextParagraphs[paragraphIndex];

				// A picture gets a page of its own: if lines were already drawn, the pending line
				// is flushed and the page ends without consuming the picture, which then starts
				// the next page.
				if (paragraph.Kind == ParagraphKind.Picture)
				{
					if (maxLines != 0)
					{
						AddLineToPage(maxLines, CurrentLine, center: false, canvas: page, indent: indent);
						maxLines = MaxLines + 1;
					}
					else
					{
						var source = FileSource.GetImage(paragraph.Data);
						if (source != null)
						{
							var image = new Image { Source = source, Stretch = Stretch.UniformToFill };
							AddImageToPage(image, page);
						}

						maxLines = MaxLines + 1;
						paragraphIndex++;
					}
				}
				else if (paragraph.Kind == ParagraphKind.ParagraphBreak)
				{
					paragraphIndex++;
				}
				else if (paragraph.Kind == ParagraphKind.SectionBreak)
				{
					// A section break ends the page, and the next page starts at the first
					// paragraph of the next chapter, which also becomes the new chapter index.
					maxLines = MaxLines + 1;

					paragraphIndex = GetNextChapterIndex(chapterIndex);
					chapterIndex = paragraphIndex;
				}
				else
				{
					// Consecutive separators produce no empty words, so words holds only real
					// words.
					var words = Explode(paragraph.Data, SplitChars);

					// A paragraph without words is skipped and uses no line.
					if (words.Length == 0)
					{
						CurrentLine.Clear();
						paragraphIndex++;
						wordIndex = 0;

						if (paragraphIndex == FileSource.TextParagraphs.Count)
						{
							paragraphIndex = -1;
						}
					}
					else
					{
						double lengthOfLine = LineWidth;
						CurrentLine.Clear();

						// A paragraph start gets the first-line indent, which shortens the room
						// left on the first line.
						if (wordIndex == 0)
						{
							lengthOfLine -= spaceWidth * FirstLineIndent;
							indent = true;
						}

						// Resumes mid-paragraph when the page begins inside a paragraph.
						int parsedCount = wordIndex;
						while (parsedCount <= words.Length - 1)
						{
							// The page filled inside this paragraph; the word index saved here is
							// where the next page resumes.
							if (maxLines >= MaxLines)
							{
								wordIndex = parsedCount;
								return;
							}
							string txt = words[parsedCount];

							//patch: some fb2 decoder can generate empty text words, pass it
							if (txt == " ")
							{
								parsedCount++;
								continue;
							}

							// A pending hyphenation tail replaces the word at parsedCount. That
							// index was not advanced when the word was split, so the tail stands
							// for the rest of that same word.
							var text = string.IsNullOrEmpty(_wordRestPart) ? RemoveControlSymbolsFromSingleWord(txt) : _wordRestPart;
							if (!string.IsNullOrEmpty(_wordRestPart))
							{
								_wordRestPart = string.Empty;
							}

							var fontStyle = GetFontStyle(paragraph);
							var fontWeight = GetFontWeight(paragraph);

							if (string.IsNullOrEmpty(text))
							{
								parsedCount++;
								continue;
							}

							var textBitmap = GetWriteableBitmap(text, fontStyle, fontWeight);

							// The fit test counts a trailing space after the word.
							if (lengthOfLine >= textBitmap.PixelWidth + spaceWidth)
							{
								AddWordToLine(CurrentLine, textBitmap);
								lengthOfLine = lengthOfLine - textBitmap.PixelWidth - spaceWidth;
								parsedCount++;
							}
							else
							{
								// Only words longer than six characters are hyphenated, and never
								// on the page's last line. The head goes on this line, and the
								// tail waits in _wordRestPart while parsedCount stays on the word.
								if (text.Length > 6 && maxLines < (MaxLines - 1))
								{
									string hyphen;
									var wasHyphenated = HyphenateWord(text, spaceWidth, fontStyle, fontWeight, lengthOfLine, out hyphen);

									if (wasHyphenated)
									{
										var hyphenatedWord = GetWriteableBitmap(hyphen, fontStyle, fontWeight);
										AddWordToLine(CurrentLine, hyphenatedWord);
									}
								}
								else if (text != RemoveControlSymbolsFromSingleWord(txt))
								{
									// The tail of a word wider than a line finds no line left on
									// this page; it is passed, or each page would begin the word again.
									parsedCount++;
								}

								// The full line is placed and the next line starts at full width
								// with no indent.
								maxLines = AddLineToPage(maxLines, CurrentLine, false, page, indent);
								indent = false;
								CurrentLine.Clear();
								lengthOfLine = LineWidth;
							}
						}

						// The paragraph's last, possibly partial, line is placed and layout moves
						// on to the next paragraph.
						maxLines = AddLineToPage(maxLines, CurrentLine, false, page, indent);
						indent = false;
						paragraphIndex++;
						wordIndex = 0;

						if (paragraphIndex == FileSource.TextParagraphs.Count)
						{
							paragraphIndex = -1;
						}
					}
				}
			}
		}

		/// <summary>
		/// Measures the paragraphs from lowBound onward without drawing and returns one PageInfo
		/// per page start, ending as soon as upperBound is reached. Each pass of the outer loop
		/// begins a page and records its start before measuring. Unlike Paginate, a section break
		/// here moves forward by one paragraph instead of jumping to the next chapter.
		/// </summary>
		private List<PageInfo> PaginateOneChapter(int lowBound, int upperBound)
		{
			int parNumber = lowBound;
			int words = 0;
			var pages = new List<PageInfo>();
			while (true)
			{
				var maxLines = 0;
				var pageIsFull = false;
				pages.Add(new PageInfo { ParagraphIndex = parNumber, WordIndex = words });

				while (parNumber <= upperBound && parNumber != -1)
				{
					// Stops at the bound, so the last entry is the page on which upperBound would
					// begin.
					if (parNumber == upperBound)
						return pages;
					
					if (maxLines >= MaxLines)
					{
						// The page filled at a paragraph boundary; the next outer pass records the
						// current position as the new page's start.
						pageIsFull = true;
						break;
					}

					var paragraph = FileSource.TextParagraphs[parNumber];

					if (paragraph.Kind == ParagraphKind.Picture)
					{
						// As in Paginate, a picture that meets a partly filled page ends the page
						// without being consumed.
						if (maxLines != 0)
						{
							maxLines = MaxLines + 1;
						}
						else
						{
							maxLines = MaxLines + 1;
							parNumber++;
						}
					}
					else if (paragraph.Kind == ParagraphKind.ParagraphBreak)
					{
						parNumber++;
					}
					else if (paragraph.Kind == ParagraphKind.SectionBreak)
					{
						maxLines = MaxLines + 1;
						parNumber++;
					}
					else
					{
						var parWords = Explode(paragraph.Data, SplitChars);

						if (parWords.Length == 0)
						{
							parNumber++;
							words = 0;

							if (parNumber == FileSource.TextParagraphs.Count)
							{
								parNumber = -1;
							}
						}
						else
						{
							double lengthOfLine = LineWidth;
							if (words == 0)
							{
								lengthOfLine -= _spaceWidth * FirstLineIndent;
							}

							int parsedCount = words;
							while (parsedCount <= parWords.Length - 1)
							{
								if (maxLines >= MaxLines)
								{
									words = parsedCount;
									pageIsFull = true;
									break;
								}
								var txt = parWords[parsedCount];

								//patch: some fb2 decoder can generate empty text words, pass it
								if (txt == " ")
								{
									parsedCount++;
									continue;
								}

								var text = string.IsNullOrEmpty(_wordRestPart) ? RemoveControlSymbolsFromSingleWord(txt) : _wordRestPart;
								if (!string.IsNullOrEmpty(_wordRestPart))
								{
									_wordRestPart = string.Empty;
								}

								var fontStyle = GetFontStyle(paragraph);
								var fontWeight = GetFontWeight(paragraph);

								if (string.IsNullOrEmpty(text))
								{
									parsedCount++;
									continue;
								}

								// Only measured here; trailing spaces are trimmed so they do not
								// affect the width.
								var textWidth = MeasureString(text.Trim(), fontStyle, fontWeight).Width;

								if (lengthOfLine >= textWidth + _spaceWidth)
								{
									lengthOfLine = lengthOfLine - textWidth - _spaceWidth;
									parsedCount++;
								}
								else
								{
									if (text.Length > 6 && maxLines < (MaxLines - 1))
									{
										string hyphen;
										// The return value is not needed; the tail left in
										// _wordRestPart is read as the next word.
										HyphenateWord(text, _spaceWidth, fontStyle, fontWeight, lengthOfLine, out hyphen);
									}
									else if (text != RemoveControlSymbolsFromSingleWord(txt))
									{
										parsedCount++;
									}
									// A line break costs one line, and the next line starts at
									// full width.
									maxLines++;
									lengthOfLine = LineWidth;
								}
							}

							if (pageIsFull)
							{
								break;
							}

							parNumber++;
							// The paragraph's last line also counts as a line.
							maxLines++;
							words = 0;
							if (parNumber == FileSource.TextParagraphs.Count)
							{
								parNumber = -1;
							}
						}
					}
				}

				// Stopping without a full page means the bound or the end of the book was reached.
				if (!pageIsFull)
				{
					break;
				}
			}
			return pages;
		}

		/// <summary>
		/// These index the font tables with the current settings indexes.
		/// </summary>
		protected string FontNameFromSettings
		{
			get { return Fonts.FontNames[_appSettings.CurrentFontIndex]; }
		}

		protected int FontSizeFromSettings
		{
			get { return Fonts.FontSizes[_appSettings.CurrentFontSizeIndex]; }
		}

		protected int LineInterval
		{
			get { return Fonts.FontLineIntervals[_appSettings.CurrentFontSizeIndex]; }
		}

		protected int MaxLines { get; set; }

		/// <summary>
		/// Places one line of word bitmaps at row gridsCount, at y = gridsCount * (font size + line
		/// interval), starting 5 px from the left, and returns the next row. With left alignment
		/// the gaps are one space. Otherwise, lines longer than half the width are justified: for a
		/// 460 px line holding 400 px of words in 4 words with no indent, each of the 3 gaps is
		/// (460 - 400) / 3 = 20 px. Shorter lines keep normal spacing.
		/// </summary>
		protected int AddLineToPage(int gridsCount, List<WriteableBitmap> wordsList, bool center, Canvas canvas,
										   bool indent)
		{
			int indentValue = indent ? ((int)_spaceWidth * FirstLineIndent) : 0;

			// One less than the word count: the number of gaps between words.
			int words = wordsList.Count() - 1;
			double length = wordsList.Aggregate(0.0,
												(current, word) => current + word.PixelWidth);

			if (!center)
			{
				double spaceInterval = _appSettings.TextAlignment == HorizontalAlignment.Left
											? _spaceWidth
											: (length > (LineWidth / 2))
												  ? (words == 0 ? 0 : (LineWidth - length - indentValue) / words)
												  : _spaceWidth;
				var needSpace = true;

				// Copied because the caller's list is cleared before drawing.
				var lineWords = wordsList.ToList();
				wordsList.Clear();
				double leftCoord = indent ? (5d + indentValue) : 5d;
				for (int i = 0; i < lineWords.Count; i++)
				{
					WriteableBitmap word = lineWords[i];
					double lengthOfWord = word.PixelWidth;

					if (i == lineWords.Count - 1)
					{
						needSpace = false;
					}

					var txt = new Image { Source = word };
					canvas.Children.Add(txt);
					Canvas.SetTop(txt, gridsCount * (FontSizeFromSettings + LineInterval));
					Canvas.SetLeft(txt, leftCoord);

					leftCoord += needSpace ? lengthOfWord + spaceInterval : lengthOfWord;
				}
			}
			else
			{
				var needSpace = true;
				var lineWords = wordsList.ToList();
				wordsList.Clear();
				// Centers the line: for 200 px of words with 2 gaps of 6 px, x = 5 + (460 - 12 -
				// 200) / 2 = 129.
				double leftCoord = 5d + (LineWidth - words * _spaceWidth - length) / 2;

				for (int i = 0; i < lineWords.Count; i++)
				{
					WriteableBitmap word = lineWords[i];
					double lengthOfWord = word.PixelWidth;

					if (i == lineWords.Count - 1)
					{
						needSpace = false;
					}

					var txt = new Image { Source = word };
					canvas.Children.Add(txt);
					Canvas.SetTop(txt, gridsCount * (FontSizeFromSettings + LineInterval));
					Canvas.SetLeft(txt, leftCoord);

					leftCoord += needSpace ? lengthOfWord + _spaceWidth : lengthOfWord;
				}
			}

			gridsCount++;
			return gridsCount;
		}

		/// <summary>
		/// The tag is read by CreateBitmap to decide whether a lone image keeps its natural size.
		/// </summary>
		protected void AddWordToPageCenter(WriteableBitmap word, string name, Canvas canvas)
		{
			var txt = new Image { Source = word, Tag = name };
			canvas.Children.Add(txt);

			Canvas.SetLeft(txt, (PageWidth - word.PixelWidth) / 2);
			Canvas.SetTop(txt, (PageHeight - word.PixelHeight) / 2);
		}

		/// <summary>
		/// The bitmap is sized to the measured text, rounded to whole pixels, and drawn in the
		/// theme's ink color.
		/// </summary>
		protected WriteableBitmap GetWriteableBitmap(string text, FontStyle fontStyle, FontWeight weight)
		{
			Size measured = MeasureString(text, fontStyle, weight);
			WriteableBitmap result = new WriteableBitmap(Convert.ToInt32(measured.Width),
													 Convert.ToInt32(measured.Height));

			BitmapFont.DrawString(result, text, 0, 0, FontNameFromSettings, FontSizeFromSettings, GetCurrentThemeInkColor(),
								  fontStyle, weight);
			return result;
		}

        /// <summary>
        /// Redraws a picture onto a white bitmap of the same pixel size. If the source is not a
        /// BitmapImage or rendering throws, the original image is returned instead.
        /// </summary>
        protected Image GetWriteableBitmap(Image image)
			{
				try
				{
					var bitmap = image.Source as BitmapImage;
					var w = Convert.ToInt32(bitmap.PixelWidth);
					var h = Convert.ToInt32(bitmap.PixelHeight);

					WriteableBitmap result = new WriteableBitmap(w, h);
					result.FillRectangle(0, 0, w, h, Colors.White);
					result.Invalidate();
					result.Render(image, null);
					result.Invalidate();
					
					var bmp = new Image{ Source = result };
					return bmp;
				}
				catch (Exception)
				{
					return image;
				}
			}


		protected void AddWordToLine(List<WriteableBitmap> line, WriteableBitmap word)
		{
			line.Add(word);
		}

		/// <summary>
		/// All measurement uses the current font name and size from the settings.
		/// </summary>
		protected Size MeasureString(string text, FontStyle fontStyle, FontWeight fontWeight)
		{
			return BitmapFont.MeasureString(text, FontNameFromSettings, FontSizeFromSettings, fontStyle, fontWeight);
		}

		/// <summary>
		/// Splits text at hyphenation points and keeps the longest head plus "-" that fits in
		/// lineLength. On success it returns true, sets hyphen to the head and leaves the tail in
		/// _wordRestPart.
		/// </summary>
		protected bool HyphenateWord(string text, double spaceWidth, FontStyle fontStyle, FontWeight fontWeight, double lineLength, out string hyphen)
		{
			var word = text;
			
			// The hyphenator works on the lowercase word, but only the part lengths are used to
			// cut the original text, so the case is kept. Parts of lengths 2, 3 and 3 give slices
			// [0,2), [2,5) and [5,8).
			var parts = _hyphenBuilder.GetParts(text.ToLower());
			var result = new string[parts.Length];
			int start = 0;

			for (int i = 0; i < parts.Length; i++)
			{
				result[i] = word.Substring(start, parts[i].Length);
				start += parts[i].Length;
			}

			var testStr = word;
			var size = MeasureString(testStr, fontStyle, fontWeight);
			var newWord = string.Empty;
			var hyph = string.Empty;
			// Drops trailing parts one at a time until the head plus "-" and a space fit in
			// lineLength; newWord is the dropped remainder. The loop never drops the first part.
			for (int i = result.Length - 1; ((size.Width + spaceWidth) > lineLength) && i > 0; i--)
			{
				testStr = string.Join(string.Empty, result.ToArray(), 0, i);
				hyph = testStr.EndsWith("-") ? testStr : testStr + "-";
				size = MeasureString(hyph, fontStyle, fontWeight);
				newWord = string.Join(string.Empty, result, i, result.Length - i);
			}

			// A single-part word too wide even for a whole line is cut character by character from
			// its end until head plus "-" fits in LineWidth, and the rest becomes the tail.
			if ((size.Width + spaceWidth) > LineWidth && result.Length == 1)
			{
				var tempWord = text.ToLower();
				result = _hyphenBuilder.GetParts(tempWord);
				newWord = string.Empty;
				hyph = string.Empty;
				int i;
				for (i = result.Length - 1; ((size.Width + spaceWidth) > LineWidth) && i > 0; i--)
				{
					testStr = string.Join(string.Empty, result.ToArray(), 0, i);
					hyph = testStr.EndsWith("-") ? testStr : testStr + "-";
					size = MeasureString(hyph, fontStyle, fontWeight);
					newWord = string.Join(string.Empty, result, i, result.Length - i);
				}
				if ((size.Width + spaceWidth) > LineWidth && i == 0)
				{
					testStr = result[0];
					while ((size.Width + spaceWidth) > LineWidth)
					{
						testStr = testStr.Substring(0, testStr.Length - 1);
						hyph = testStr + "-";
						size = MeasureString(hyph, fontStyle, fontWeight);
						newWord = text.Substring(testStr.Length);
					}
				}


			}

			// Whether the chosen head fits in the space left on the current line.
			var wasFit = (size.Width + spaceWidth) <= lineLength;

			// A head of one letter plus "-" is rejected and the whole word moves to the next line.
			if (hyph.Length == 2)
			{
				hyphen = string.Empty;
				return false;
			}
			else
			{
				// The tail is kept only when the head fits; without a split newWord is empty, so
				// the method returns false.
				_wordRestPart = wasFit ? newWord : string.Empty;
				hyphen = hyph;
				return !string.IsNullOrEmpty(_wordRestPart);
			}
		}

		protected static string RemoveControlSymbols(int wordsCount, string[] words)
		{
			return RemoveControlSymbolsFromSingleWord(words[wordsCount]);
		}

		/// <summary>
		/// Removes every occurrence of each listed character. A word made only of them becomes
		/// empty, and callers skip empty words.
		/// </summary>
		protected static string RemoveControlSymbolsFromSingleWord(string wordText)
		{
			foreach (var controlSymbol in ControlSymbols)
			{
				while (wordText.Contains(controlSymbol))
				{
					int lastIndexOf = wordText.LastIndexOf(controlSymbol);
					wordText = wordText.Remove(lastIndexOf, 1);
				}
			}

			return wordText;
		}


		protected Color GetCurrentThemeBackgroundColor()
		{
			return Themes.BackgroundColors[_appSettings.CurrentThemeIndex];
		}

		protected Color GetCurrentThemeInkColor()
		{
			return Themes.InkColors[_appSettings.CurrentThemeIndex];
		}

		/// <summary>
		/// The "image" tag makes CreateBitmap scale the picture uniformly to the page.
		/// </summary>
		protected void AddImageToPage(Image image, Canvas page)
		{
			Image pageImage = GetWriteableBitmap(image);
			pageImage.Stretch = Stretch.UniformToFill;
            pageImage.Tag = "image";
			page.Children.Add(pageImage);
		}

		private FontStyle GetFontStyle(ITextParagraph paragraph)
		{
			if (!paragraph.Italic)
			{
				return FontStyles.Normal;
			}
			else
			{
				return FontStyles.Italic;
			}
		}

		private FontWeight GetFontWeight(ITextParagraph paragraph)
		{
			if (!paragraph.Bold)
			{
				return FontWeights.Normal;
			}
			else
			{
				return FontWeights.Bold;
			}
		}

		/// <summary>
		/// Splits on any separator character and drops empty pieces, so "a  b" gives ["a", "b"].
		/// Pieces containing "&amp;" are passed to the file's TranslateEntity.
		/// </summary>
		private string[] Explode(string str, char[] splitChars)
		{
			List<string> parts = new List<string>();
			int startIndex = 0;
			while (true)
			{
				int index = str.IndexOfAny(splitChars, startIndex);

				if (index == -1)
				{
					string s = str.Substring(startIndex, str.Length - startIndex);
					if (s.Contains("&"))
					{
						s = ((BaseIFile)FileSource).TranslateEntity(s);
					}
					if (!string.IsNullOrEmpty(s))
					{
						parts.Add(s);
					}
					return parts.ToArray();
				}

				string s1 = str.Substring(startIndex, index - startIndex);
				if (s1.Contains("&"))
				{
					s1 = ((BaseIFile)FileSource).TranslateEntity(s1);
				}
				if (!string.IsNullOrEmpty(s1))
				{
					parts.Add(s1);
				}
				startIndex = index + 1;
			}
		}

		/// <summary>
		/// Estimated page number for a character offset. With 1000 characters per page and offset
		/// 25000: 25 + 1 - 0.0005, truncated to 25. The result is never below 1, and an empty book
		/// gives 1.
		/// </summary>
		public int ComputeTextPageNumber(int textSize)
		{
			if (FileSource == null || FileSource.TextParagraphs.Count == 0)
			{
				return 1;
			}
			float charsPerLine;
			// The reciprocal, so the variable holds pages per character despite its name.
			float charsPerPage = 1 / ComputeCharsPerPage(out charsPerLine);
			float page = textSize * charsPerPage;
			return Math.Max((int)(page + 1 - 0.5f * charsPerPage), 1);
		}

		/// <summary>
		/// Estimates characters per line as the smaller of the width-based count and 1.2 times the
		/// average paragraph length, then multiplies by MaxLines. Example: 100000 characters in 500
		/// paragraphs average 200; with a 24 px indent and a 460 px line the bonus is (24 + 230) /
		/// 200 = 1.27; at 10 px per character this gives (460 - 1.27) / 10 = 45.9 per line, and 25
		/// lines give about 1147 per page.
		/// </summary>
		private float ComputeCharsPerPage(out float charsPerline)
		{
			int lineWidth = LineWidth;

			int parCount = FileSource.TextParagraphs.Count;
			int textSize = FileSource.GetTextLength(parCount - 1);

			float charsPerPar = (float)textSize / parCount;

			float charWidth = ComputeCharWidth();

			int indentWidth = (int)_spaceWidth * FirstLineIndent;
			float firstLineBonus = (indentWidth + 0.5f * lineWidth) / charsPerPar;
			float charsPerLine1 = (lineWidth - firstLineBonus) / charWidth;
			float charsPerLine2 = charsPerPar * 1.2f;
			float charsPerLine = Math.Min(charsPerLine1, charsPerLine2);
			int linesPerPage = MaxLines;
			charsPerline = charsPerLine;
			return charsPerLine * linesPerPage;
		}

		/// <summary>
		/// Fills the sample buffer with up to 512 characters from text paragraphs, starting near
		/// the middle of the book when it is longer than the buffer, and returns their average
		/// width. The cache is reset at the start, so each call measures again.
		/// </summary>
		private float ComputeCharWidth()
		{
			_myLettersBufferLength = 0;
			_myCharWidth = -1;

			int textSize = FileSource.GetTextLength(FileSource.TextParagraphs.Count - 1);
			int index = 0;
			if (textSize > _myLettersBuffer.Length)
			{
				index = FileSource.FindParagraphByTextLength((textSize - _myLettersBuffer.Length) / 2);
			}
			while ((index < FileSource.TextParagraphs.Count) && (_myLettersBufferLength < _myLettersBuffer.Length))
			{
				ITextParagraph par = FileSource.TextParagraphs[index];
				if (par.Kind == ParagraphKind.Text)
				{
					int copyCharsAmount = Math.Min(par.Data.Length, _myLettersBuffer.Length - _myLettersBufferLength);
					char[] parData = par.Data.ToCharArray();
					if (_myLettersBufferLength < _myLettersBuffer.Length)
					{
						Array.Copy(parData, 0, _myLettersBuffer, _myLettersBufferLength, copyCharsAmount);
						_myLettersBufferLength += copyCharsAmount;
					}
				}
				index++;
			}

			// No text paragraph supplied characters, so the built-in sample is used.
			if (_myLettersBufferLength == 0)
			{
				_myLettersBufferLength = Math.Min(_myLettersBuffer.Length, OurDefaultLetters.Length);
				Array.Copy(OurDefaultLetters, 0, _myLettersBuffer, 0, _myLettersBufferLength);
			}

			if (_myCharWidth < 0)
			{
				_myCharWidth = ComputeCharWidth(_myLettersBuffer, _myLettersBufferLength);
			}

			return _myCharWidth;
		}

		/// <summary>
		/// Total measured width divided by the character count.
		/// </summary>
		private float ComputeCharWidth(char[] pattern, int length)
		{
			return (float)GetStringWidth(pattern, 0, length) / length;
		}

		/// <summary>
		/// Measures characters as a string rounded to the nearest pixel; soft hyphens (U+00AD) are
		/// removed before measuring.
		/// </summary>
		public int GetStringWidth(char[] str, int offset, int length)
		{
			bool hasSoftHyphen = false;
			for (int i = offset; i < offset + length; ++i)
			{
				if (str[i] == '\u00AD')
				{
					hasSoftHyphen = true;
					break;
				}
			}
			if (!hasSoftHyphen)
			{
				var size = MeasureString(new string(str, offset, length), FontStyles.Normal, FontWeights.Normal);
				return (int)((float)size.Width + 0.5f);
			}
			char[] strippedChars = new char[length];
			int shift = 0;
			for (int l = offset; l < offset + length; ++l)
			{
				char ch = str[l];
				if (ch != '\u00AD')
				{
					strippedChars[shift++] = ch;
				}
			}

			var size1 = MeasureString(new string(strippedChars, 0, shift), FontStyles.Italic, FontWeights.Normal);
			return (int)((float)size1.Width + 0.5f);
		}

		/// <summary>
		/// Text length reported through the paragraph before the given one.
		/// </summary>
		public int SizeOfTextBeforeParagraph(int paragraphIndex)
		{
			if (FileSource == null)
			{
				return 0;
			}
			return FileSource.GetTextLength(paragraphIndex - 1);
		}

		/// <summary>
		/// Reloads the current position from the values OnPageChanged last stored in the book info.
		/// </summary>
		public void SaveCurrentPlace()
		{
			_chapterIndex = _bookInfo.ChapterIndex;
			_pageOffsetIndex = _bookInfo.PageNumber;
		}

		/// <summary>
		/// Jumps to an estimated page: the page number times the estimated characters per page
		/// gives a character offset (page 10 at 1000 per page gives 10000). That offset is mapped
		/// to a paragraph, the chapter holding it is found, the chapter is measured up to that
		/// paragraph, and the reader lands on its last page.
		/// </summary>
		public void GotoPage(int page)
		{
			if (FileSource == null || FileSource.TextParagraphs.Count == 0)
			{
				return;
			}

			float charsPerLine;
			float charsPerPage = ComputeCharsPerPage(out charsPerLine);
			float charOffset = page * charsPerPage;
			int charIndex = (int)charOffset;

			int parIndex = FileSource.FindParagraphByTextLength(charIndex);
			if (parIndex > 0 && FileSource.GetTextLength(parIndex) > charIndex)
			{
				parIndex--;
			}
			charIndex = FileSource.GetTextLength(parIndex);
			int prevcharIndex = FileSource.GetTextLength(parIndex - 1);
			// Paragraphs that add no length, such as breaks and pictures, are stepped back over
			// until one that contributes text is reached.
			while (parIndex > 0 && charIndex == prevcharIndex)
			{
				parIndex--;
				charIndex = prevcharIndex;
				prevcharIndex = FileSource.GetTextLength(parIndex - 1);
			}

			var currentPageParagraph = parIndex;

			var sectionBreakParIndex = parIndex;

			// Walks back to the nearest section break; the chapter starts one paragraph after it,
			// or at 0 when none is found.
			while (sectionBreakParIndex != 0 && FileSource.TextParagraphs[sectionBreakParIndex].Kind != ParagraphKind.SectionBreak)
			{
				sectionBreakParIndex--;
			}

			var prevChapterParIndex = sectionBreakParIndex > 0 ? sectionBreakParIndex + 1 : 0;

			var pages = PaginateOneChapter(prevChapterParIndex, currentPageParagraph);
			for (int i = 0; i < pages.Count; i++)
			{
				PageInfo pageInfo = pages[i];
				pageInfo.ChapterIndex = prevChapterParIndex;
				pageInfo.PageOffsetIndex = i;
				if (!_bookInfo.Pages.Contains(pageInfo))
				{
					_bookInfo.Pages.Add(pageInfo);
				}
			}

			PageInfo lastPage = pages[pages.Count - 1];
			_chapterIndex = lastPage.ChapterIndex;
			_pageOffsetIndex = lastPage.PageOffsetIndex;
		}

		/// <summary>
		/// Returns 1 for an empty book.
		/// </summary>
		public int SizeOfFullText
		{
			get
			{
				if (FileSource == null || FileSource.TextParagraphs.Count == 0)
				{
					return 1;
				}
				return FileSource.GetTextLength(FileSource.TextParagraphs.Count - 1);
			}
		}

		/// <summary>
		/// Characters before the start of a page: the length before the paragraph plus a share in
		/// proportion to the word index. For a 300-character paragraph of 10 words, starting at
		/// word 4 adds 300 * 4 / 10 = 120.
		/// </summary>
		private int SizeOfTextBeforeCursor(int paragraphIndex, int word)
		{
			if (paragraphIndex == 0)
			{
				return 0;
			}
			int textSize = FileSource.GetTextLength(paragraphIndex - 1);
			if (paragraphIndex == FileSource.TextParagraphs.Count)
			{
				return textSize;
			}
			ITextParagraph par = FileSource.TextParagraphs[paragraphIndex];
			var parWords = Explode(par.Data, SplitChars);
			int count = parWords.Count();
			if (count > 0)
			{
				int parLength = FileSource.TextParagraphs[paragraphIndex].Length;
				int wordsLength = parLength * word / count;
				textSize += wordsLength;
			}
			return textSize;
		}

		/// <summary>
		/// Returns the drawn last page of a chapter and its offset, or null and -1 for an index
		/// outside the paragraphs. If pages of the chapter are recorded, it loops until the
		/// highest-offset entry is marked last, measuring the chapter up to the next chapter's
		/// start when needed. pagesInChapter is a deferred LINQ query, so each pass sees the
		/// entries added by the previous one.
		/// </summary>
		private FrameworkElement GetLastPage(int chapterIndex, out int pageOffsetIndex, bool paginateIfNecessary)
		{
			if (chapterIndex < 0 || chapterIndex > (FileSource.TextParagraphs.Count - 1))
			{
				pageOffsetIndex = -1;
				return null;
			}

			var pagesInChapter = _bookInfo.Pages.Where(p => p.ChapterIndex == chapterIndex);

			if (pagesInChapter.Any())
			{
				int lastIndex;
				while (true)
				{
					lastIndex = pagesInChapter.Max(p => p.PageOffsetIndex);

					var lastPageInfo = pagesInChapter.FirstOrDefault(p => p.PageOffsetIndex == lastIndex);
					if (lastPageInfo != null && lastPageInfo.IsLastPageInChapter)
					{
						var lastPage = CreateNewPage();
						var paragraph = lastPageInfo.ParagraphIndex;
						var words = lastPageInfo.WordIndex;
						// Drawing from the recorded start reproduces the chapter's last page.
						Paginate(ref chapterIndex, ref paragraph, ref words, lastPage);
						
						var image = CreateBitmap(lastPage);
						image.Margin = PageMargin;
						pageOffsetIndex = lastIndex;
						return image;

					}
					else
					{
						var nextChapterIndex = GetNextChapterIndex(chapterIndex);

						var pages = PaginateOneChapter(lastPageInfo.ChapterIndex, nextChapterIndex);

						for (int i = 0; i < pages.Count; i++)
						{
							PageInfo pageInfo = pages[i];
							pageInfo.ChapterIndex = chapterIndex;
							pageInfo.PageOffsetIndex = i;

							// The final measured page of the chapter is flagged so the next loop
							// pass accepts it.
							if (i == pages.Count - 1)
							{
								pageInfo.IsLastPageInChapter = true;
							}

							if (!_bookInfo.Pages.Contains(pageInfo))
							{
								_bookInfo.Pages.Add(pageInfo);
							}
						}

					}
				}
			}
			else
			{
				// Nothing recorded for this chapter yet: the whole chapter is measured and its
				// last page is drawn directly.
				var nextChapterIndex = GetNextChapterIndex(chapterIndex);

				var pages = PaginateOneChapter(chapterIndex, nextChapterIndex);
				for (int i = 0; i < pages.Count; i++)
				{
					PageInfo pageInfo = pages[i];
					pageInfo.ChapterIndex = chapterIndex;
					pageInfo.PageOffsetIndex = i;
					if (i == pages.Count - 1)
					{
						pageInfo.IsLastPageInChapter = true;
					}

					if (!_bookInfo.Pages.Contains(pageInfo))
					{
						_bookInfo.Pages.Add(pageInfo);
					}
				}
				PageInfo lastPage = pages[pages.Count - 1];

				var lastPageVisual = CreateNewPage();
				var paragraph = lastPage.ParagraphIndex;
				var words = lastPage.WordIndex;
				Paginate(ref chapterIndex, ref paragraph, ref words, lastPageVisual);

				var image = CreateBitmap(lastPageVisual);
				image.Margin = PageMargin;
				pageOffsetIndex = lastPage.PageOffsetIndex;
				return image;

			}
		}

		/// <summary>
		/// A canvas fixed to the current page size, given the theme color as background when no
		/// background image is returned.
		/// </summary>
		private Canvas CreateNewPage()
		{
			var result = new Canvas
			{
				Margin = new Thickness(1),
				MinHeight = PageHeight,
				MaxHeight = PageHeight,
				MinWidth = PageWidth,
				MaxWidth = PageWidth
			};

			var newBmp = GetCurrentThemeBackgroundImage();
			if (newBmp == null)
			{
				result.Background = new SolidColorBrush(GetCurrentThemeBackgroundColor());
			}

			return result;
		}

		/// <summary>
		/// Returns the theme's page image at 480x800, or, when the theme has none, a 480x800 bitmap
		/// filled with the theme's background color.
		/// </summary>
		private Image GetCurrentThemeBackgroundImage()
		{
			var backgroundImage = Themes.PageImageUrls[_appSettings.CurrentThemeIndex];
			if (backgroundImage != null)
			{
				var backBorder = new Image
									{
										Source = backgroundImage,
										Width = SCREEN_WIDTH,
										Height = SCREEN_HEIGHT,
										MaxWidth = SCREEN_WIDTH,
										MaxHeight = SCREEN_HEIGHT,
										MinWidth = SCREEN_WIDTH,
										MinHeight = SCREEN_HEIGHT
									};

				return backBorder;
			}
			else
			{
				var back = new WriteableBitmap(SCREEN_WIDTH, SCREEN_HEIGHT);
				back.Clear(Themes.BackgroundColors[_appSettings.CurrentThemeIndex]);
				var background = new Image { Source = back };
				return background;
			}
		}

		public void SetPageSize(Size size)
		{
			_pageSize = size;
		}
	}
}
