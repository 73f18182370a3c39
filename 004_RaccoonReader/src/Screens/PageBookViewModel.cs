/*
 * Runs the reading screen for one book. When the view loads, the code takes its controls, attaches
 * event handlers and asks the book service to load FileName. BookLoadingCompleted then builds a
 * paginator that matches the file type, gives it to the BookViewer as its page source and jumps to
 * the paginator's current place. After that, touch gestures go to the viewer unless the management
 * panel is open. Accelerometer tilts can rotate and re-lay the pages. A pages slider and a
 * brightness slider map a horizontal position in 0..480 to a page number or to a mask opacity.
 * Deactivation stops loading and pagination and detaches every handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using System.Threading.Tasks;
using FB2Library;
using Fb2Library;
using FB2Library.Elements;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using RaccoonBusyControl;
using RaccoonCore.Fonts;
using RaccoonCore.Infrastructure;
using RaccoonCore.Paginator;
using RaccoonCore.Settings;
using RaccoonCore.ViewModels;
using RaccoonEpubLibrary;
using RaccoonReader.Controls;
using RaccoonReader.Localization;
using RaccoonReader.Paginators;
using RaccoonReader.Properties;
using RaccoonReader.Services;
using RaccoonReader.Transitions;
using TestAccel;
using GestureEventArgs = Microsoft.Phone.Controls.GestureEventArgs;


namespace RaccoonReader.Screens
{
    public class PageBookViewModel : LocalizableScreen
    {
        /// <summary>
        /// A tap whose Y in BookViewer coordinates is above 100 or below 700 opens the management
        /// panel instead of turning a page.
        /// </summary>
        private const double BelowBorder = 100;
        private const double UpperBorder = 700;

        /// <summary>
        /// Marks that no press is in progress on a slider; every move, leave and up handler checks
        /// for it before acting.
        /// </summary>
        private const double OutOfSliderPosition = -1;
        /// <summary>
        /// Brightness moves closer than 5 pixels to the press point are ignored as jitter.
        /// </summary>
        private const double MinimalPossibleSliderDelta = 5;

        private string _bookName;
        private readonly IBookService _bookService;
        private readonly IAppSettings _appSettings;

        private double _brightnessOpacity;
        private double _brightnessSliderWidth;

        /// <summary>
        /// Both sliders share this 0..480 range; the pages slider shows its value as the width of
        /// its first grid column.
        /// </summary>
        private const double SliderMinimalValue = 0;
        private const double SliderMaximalValue = 480;

        private int _currentPageNumber;
        private int _pagesCount;
        private string _currentPageNumberString;

        private Accelerometer _accelerometer;
        /// <summary>
        /// Turns an acceleration vector into a PageOrientation for the tilt handler.
        /// </summary>
        private AcccelVectorToOrientationConverter _converter;

        private GestureListener _pageGl;

        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The accelerometer reports once per second but is only started in SignToEvents and
        /// OnViewLoaded, not here.
        /// </summary>
        public PageBookViewModel(IBookService bookService, IAppSettings appSettings, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _accelerometer = new Accelerometer();
            _accelerometer.TimeBetweenUpdates = new TimeSpan(0, 0, 0, 1);
            _converter = new AcccelVectorToOrientationConverter();
            _eventAggregator.Subscribe(this);
            _bookService = bookService;
            _appSettings = appSettings;
            _pagesCount = 0;
        }

        private BookViewer _bookViewer;
        private BusyIndicator _busyIndicator;
        private bool _eventSigned;

        private IPaginator _paginator;

        private PageBookView _pageView;

        /// <summary>
        /// True only after the view is attached, a paginator exists and a gesture listener is held;
        /// UnsignFromEvents clears _pageGl, so this is false again until the handlers are
        /// re-attached.
        /// </summary>
        private bool IsBookLoaded
        {
            get { return _pageView != null && _paginator != null && _pageGl != null; }
        }

        /// <summary>
        /// Replaced in CreatePaginator by the orientation the settings ask for.
        /// </summary>
        private PageOrientation _realPageOrientation = PageOrientation.PortraitDown;
        private object _accelerometerVectorLock = new Object();

        /// <summary>
        /// Changes the reading orientation from device tilt, but only while no page animation runs
        /// and only to an orientation that the ReadPageOrientation setting allows.
        /// </summary>
        void OnAccelerometerCurrentValueChanged(object sender, SensorReadingEventArgs<AccelerometerReading> e)
        {
            if (_bookViewer.AnimationInProgress) return;
            
            Vector3 xnaAcceleration;
            PageOrientation pageOrientation;
            lock (_accelerometerVectorLock)
            {
                var accelerometerReading = e.SensorReading;
                xnaAcceleration = new Vector3(accelerometerReading.Acceleration.X,
                    e.SensorReading.Acceleration.Y, e.SensorReading.Acceleration.Z);
                // Readings are in units of gravity; a large Z means the device lies too flat for a
                // clear orientation, so the sample is dropped.
                if (Math.Abs(e.SensorReading.Acceleration.Z) > 0.5) return;
                // At least one of X or Y must pass 0.8: a reading of X=0.9, Y=0.1, Z=0.2 goes on,
                // while X=0.6, Y=0.6 is dropped.
                if (Math.Abs(e.SensorReading.Acceleration.X) < 0.8&&Math.Abs(e.SensorReading.Acceleration.Y)<0.8) return;
                pageOrientation = _converter.Convert(xnaAcceleration);
                // Assigning RealPageOrientation re-lays the pages, so it is done only when the
                // converted orientation really differs.
                if (RealPageOrientation != pageOrientation)
                {
                    // Auto accepts any of the four orientations; the Landscape and Portrait
                    // settings below accept only their own two.
                    if (_appSettings.ReadPageOrientation == ReadPageOrientation.Auto)
                    {
                        RealPageOrientation = pageOrientation;
                    }
                    else if ((_appSettings.ReadPageOrientation == ReadPageOrientation.Landscape) &&
                             (pageOrientation == PageOrientation.LandscapeLeft ||
                              pageOrientation == PageOrientation.LandscapeRight))
                    {
                        RealPageOrientation = pageOrientation;
                    }
                    else if ((_appSettings.ReadPageOrientation == ReadPageOrientation.Portrait) &&
                             (pageOrientation == PageOrientation.PortraitUp ||
                              pageOrientation == PageOrientation.PortraitDown))
                    {
                        RealPageOrientation = pageOrientation;
                    }
                }
            }

        }

        private void gestureListener_Gesture_Begin(object sender, GestureEventArgs e)
        {
            if (!IsBookLoaded) return;

            _bookViewer.OnGestureListenerGestureBegin(sender, e);
        }

        private void gestureListener_Gesture_Completed(object sender, GestureEventArgs e)
        {
            if (!IsBookLoaded) return;

            _bookViewer.OnGestureListenerGestureCompleted(sender, e);
        }

        /// <summary>
        /// While the panel is open, a tap inside the vertical extent of TextSampleWindow closes it
        /// and any other tap is dropped. Otherwise taps in the top or bottom band open the panel,
        /// and other taps turn the page toward the tapped half.
        /// </summary>
        private void gestureListener_Tap_Handler(object sender, GestureEventArgs e)
        {
            if (!IsBookLoaded) return;

            double textSampleY;

            textSampleY = e.GetPosition(_pageView.TextSampleWindow).Y;
            var isClickOnPageNumber = textSampleY > 0 && textSampleY < _pageView.TextSampleWindow.Height;
            if (IsPanelShowed)
            {
                if (isClickOnPageNumber)
                    HideManagementPanel();
                return;
            }

            var tappedPoint = e.GetPosition(_pageView.BookViewer);
            double x = tappedPoint.X;
            var y = e.GetPosition(_pageView.BookViewer).Y;

            if (y < BelowBorder || y > UpperBorder)
            {
                ShowManagementPanel();
                return;
            }

            // 240 is half of the 480 slider width; the sides swap in LandscapeLeft and
            // PortraitDown because the page content is mirrored there.
            var isRightSide = x > 240;
            if ((RealPageOrientation == PageOrientation.LandscapeLeft)
                || (RealPageOrientation == PageOrientation.PortraitDown))
                isRightSide = !isRightSide;
            _bookViewer.OnGestureListenerTap(sender, e, isRightSide);
        }

        /// <summary>
        /// IsPaginationFinished is derived from this count, so both are announced together.
        /// </summary>
        protected int PagesCount
        {
            get { return _pagesCount; }
            set
            {
                _pagesCount = value;
                NotifyOfPropertyChange(() => PagesCount);
                NotifyOfPropertyChange(() => IsPaginationFinished);
            }
        }

        /// <summary>
        /// While the panel is shown, drags do not reach the viewer; the same guard is on the delta
        /// and completed handlers.
        /// </summary>
        private void gestureListener_DragStarted_Handler(object sender, DragStartedGestureEventArgs e)
        {
            if (!IsBookLoaded || IsPanelShowed) return;

            _bookViewer.OnGestureListenerDragStarted(sender, e);
        }

        private void gestureListener_DragDelta_Handler(object sender, DragDeltaGestureEventArgs e)
        {
            if (!IsBookLoaded || IsPanelShowed) return;

            _bookViewer.OnGestureListenerDragDelta(sender, e);
        }

        private void gestureListener_DragCompleted_Handler(object sender, DragCompletedGestureEventArgs e)
        {
            if (!IsBookLoaded || IsPanelShowed) return;

            _bookViewer.OnGestureListenerDragCompleted(sender, e);
        }

        /// <summary>
        /// The setter is ignored until the book is loaded and when the value is unchanged. A change
        /// inverts X for LandscapeLeft and PortraitDown and Y only for PortraitDown, then jumps
        /// back to the reading place.
        /// </summary>
        public PageOrientation RealPageOrientation
        {
            get { return _realPageOrientation; }
            set
            {
                if (_paginator != null && IsBookLoaded && _realPageOrientation != value)
                {
                    _realPageOrientation = value;
                    _paginator.SetRealPageOrientation(_realPageOrientation);
                    bool isXInverted = (_realPageOrientation == PageOrientation.LandscapeLeft) ||
                                       (_realPageOrientation == PageOrientation.PortraitDown);
                    bool isYInverted = (_realPageOrientation == PageOrientation.PortraitDown);
                    JumpToCurrentPlace(isXInverted, isYInverted);
                }
            }
        }

        public string FileName { get; set; }
        public string File { get; set; }
        public IFile FileSource { get; set; }

        /// <summary>
        /// Loading is only started here; success arrives later through BookLoadingCompleted, while
        /// an exception hides the busy indicator and shows an error message.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _pageView = (PageBookView)view;
        
            _bookViewer = _pageView.BookViewer;
            _busyIndicator = _pageView.BusyIndicator;
            _busyIndicator.IsWaiting = false;
            SignToEvents();
            HideManagementPanel();
            // Reverses the formula in SetupBrightnessSlider: a saved opacity of 0.375 gives 0.375
            // / 0.75 * 480 = 240.
            double widthByOpacity = 1 / 0.75 * _appSettings.CurrentPageOpacity * SliderMaximalValue;
            SetupBrightnessSlider(widthByOpacity);
            try
            {
                ShowWaitProgress();
                _bookService.LoadBook(FileName);
            }
            catch (Exception exception)
            {
                HideWaitProgress();
                MessageBox.Show(AppResources.MessageFormat_ErrorLoadingBook);
            }
            _accelerometer.Start();
        }

        /// <summary>
        /// Types are matched exactly, so a subclass of one of the three file types gets none of
        /// these paginators.
        /// </summary>
        private void CreatePaginator()
        {
            if (FileSource.GetType() == typeof(TextFile))
            {
                _paginator = new PlainTextPaginator(FileSource, _appSettings);
            }
            else if (FileSource.GetType() == typeof(Fb2File))
            {
                _paginator = new Fb2Paginator(FileSource, _appSettings);
            }
            else if (FileSource.GetType() == typeof(EpubFile))
            {
                _paginator = new EpubOriginalPaginator(FileSource, _appSettings);
            }
            // Portrait and Auto start upright; Landscape starts in LandscapeLeft.
            _realPageOrientation = (_appSettings.ReadPageOrientation == ReadPageOrientation.Portrait) || 
                (_appSettings.ReadPageOrientation == ReadPageOrientation.Auto) ? 
                PageOrientation.PortraitUp : PageOrientation.LandscapeLeft;            
            // Set without the setter's jump by page estimate, so a reopened book keeps its saved page.
            _paginator.SetRealPageOrientation(_realPageOrientation);
        }

        /// <summary>
        /// Exceptions from the paginator are swallowed so that the handlers are always detached
        /// afterwards.
        /// </summary>
        public void StopPagination()
        {
            try
            {
                if (_paginator != null)
                {
                    _paginator.StopPagination();
                }
            }
            catch (Exception e)
            {
            }
            UnsignFromEvents();
        }

        public void StopLoadingBook()
        {
            _bookService.StopLoadingBook();
        }

        /// <summary>
        /// Guarded by _eventSigned so repeated activation does not attach handlers twice; the
        /// accelerometer starts with them, so a screen activated again reads the tilt again.
        /// </summary>
        private void SignToEvents()
        {
            if (_eventSigned) return;

            if (_pageView != null)
            {
                _bookService.BookLoadingCompleted += BookLoadingCompleted;
                _bookViewer.PageChanged += OnPageChanged;
                _pageView.PageNumberString.MouseLeftButtonDown += OnMouseLeftButtonDownPageNumber;
                _pageView.PagesSlider.MouseLeftButtonDown += OnPagesSliderMouseLeftButtonDown;
                _pageView.PagesSlider.MouseMove += OnPagesSliderMouseMove;
                _pageView.PagesSlider.MouseLeave += OnPagesSliderMouseLeave;
                _pageView.PagesSlider.MouseLeftButtonUp += OnPagesSliderMouseLeftButtonUp;

                _pageView.BrightnessSlider.MouseLeftButtonDown += OnBrightnessSliderMouseLeftButtonDown;
                _pageView.BrightnessSlider.MouseMove += OnBrightnessSliderMouseMove;
                _pageView.BrightnessSlider.MouseLeftButtonUp += OnBrightnessSliderMouseLeftButtonUp;

                // The listener is attached to the BookViewer, and holding it is part of
                // IsBookLoaded.
                _pageGl = GestureService.GetGestureListener(_pageView.BookViewer);
                _pageGl.GestureBegin += gestureListener_Gesture_Begin;
                _pageGl.GestureCompleted += gestureListener_Gesture_Completed;
                _pageGl.Tap += gestureListener_Tap_Handler;
                _pageGl.DragStarted += gestureListener_DragStarted_Handler;
                _pageGl.DragDelta += gestureListener_DragDelta_Handler;
                _pageGl.DragCompleted += gestureListener_DragCompleted_Handler;

                _accelerometer.CurrentValueChanged += OnAccelerometerCurrentValueChanged;
                _accelerometer.Start();
                _eventSigned = true;
            }
        }

        /// <summary>
        /// The viewer reports a chapter and an offset; the paginator turns them into a page number.
        /// Setting CurrentPageNumber then moves the slider and the page text, and hiding the busy
        /// indicator ends the wait that jumps start.
        /// </summary>
        public void OnPageChanged(object sender, EventArgs e)
        {
            if (_bookViewer != null)
            {
                _paginator.OnPageChanged(_bookViewer.ChapterIndex,_bookViewer.PageOffsetIndex);
                CurrentPageNumber = _paginator.CurrentPageNumber;
                NotifyOfPropertyChange(() => CurrentPageNumber);
                HideWaitProgress();
            }
        }

        /// <summary>
        /// The view and accelerometer handlers are detached only when a view exists. The gesture
        /// handlers are detached separately, and _pageGl is cleared, which turns IsBookLoaded
        /// false.
        /// </summary>
        private void UnsignFromEvents()
        {
	        if(!_eventSigned)
                return;

            if (_pageView != null)
            {
                _bookService.BookLoadingCompleted -= BookLoadingCompleted;
                _bookViewer.PageChanged -= OnPageChanged;

                _pageView.PageNumberString.MouseLeftButtonDown -= OnMouseLeftButtonDownPageNumber;

                _pageView.PagesSlider.MouseLeftButtonDown -= OnPagesSliderMouseLeftButtonDown;
                _pageView.PagesSlider.MouseMove -= OnPagesSliderMouseMove;
                _pageView.PagesSlider.MouseLeave -= OnPagesSliderMouseLeave;
                _pageView.PagesSlider.MouseLeftButtonUp -= OnPagesSliderMouseLeftButtonUp;

                _pageView.BrightnessSlider.MouseLeftButtonDown -= OnBrightnessSliderMouseLeftButtonDown;
                _pageView.BrightnessSlider.MouseMove -= OnBrightnessSliderMouseMove;
                _pageView.BrightnessSlider.MouseLeftButtonUp -= OnBrightnessSliderMouseLeftButtonUp;

                _accelerometer.CurrentValueChanged -= OnAccelerometerCurrentValueChanged;
                _accelerometer.Stop();
                _eventSigned = false;
            }

            if (_pageGl != null)
            {
                _pageGl.GestureBegin -= gestureListener_Gesture_Begin;
                _pageGl.GestureCompleted -= gestureListener_Gesture_Completed;
                _pageGl.Tap -= gestureListener_Tap_Handler;
                _pageGl.DragStarted -= gestureListener_DragStarted_Handler;
                _pageGl.DragDelta -= gestureListener_DragDelta_Handler;
                _pageGl.DragCompleted -= gestureListener_DragCompleted_Handler;
                _pageGl = null;
            }
        }

        /// <summary>
        /// Re-attaches the handlers detached by a previous deactivation; SignToEvents does nothing
        /// before the view is loaded.
        /// </summary>
        protected override async Task OnActivatedAsync(CancellationToken cancellationToken)
        {
            await base.OnActivatedAsync(cancellationToken);

            SignToEvents();
            HideManagementPanel();
        }

        /// <summary>
        /// Loading and pagination are stopped before the base deactivation runs.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            StopLoadingBook();
            StopPagination();

            await base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// Hides the busy indicator and prepares the bitmap font for the current font and size
        /// settings, even when no file arrived. With a file, it builds the paginator, initializes
        /// it, picks the page transition and jumps to the paginator's current place.
        /// </summary>
        private void BookLoadingCompleted(object sender, BookLoadingCompletedEventArgs e)
        {
            HideWaitProgress();
            BitmapFont.EnsureFont(Fonts.FontNames[_appSettings.CurrentFontIndex], Fonts.FontSizes[_appSettings.CurrentFontSizeIndex]);
            HideManagementPanel();

            if (e.FileSource == null)
                return;

            FileSource = e.FileSource;
            if (FileSource == null)
                return;
            BookName = FileSource.TitleInfo.BookTitle.Text;

            CreatePaginator();

            // The viewer needs its page provider before the jump at the end asks it for pages.
            _bookViewer.PageProvider = _paginator;


            _paginator.Initialize();

            // Any setting without a case of its own falls back to Slide.
            PageTransition pageTransition = new SlideTransition();
            switch (_appSettings.ReadPageTransition)
            {
                case ReadPageTransition.Slide:
                    pageTransition = new SlideTransition();
                    break;
                case ReadPageTransition.InstantSlide:
                    pageTransition = new InstantSlideTransition();
                    break;
                case ReadPageTransition.Curl:
                    pageTransition = new CurlTransition();
                    break;
                default:
                    pageTransition = new SlideTransition();
                    break;
            }

            // Only X inversion is set here; Y inversion is first set by a later orientation change
            // or jump.
            pageTransition.IsXInverted = _realPageOrientation == PageOrientation.LandscapeLeft;
            _bookViewer.PageTransition = pageTransition;
            _bookViewer.JumpToPage(_paginator.ChapterIndex, _paginator.PageOffsetIndex);
        }

        private void ShowWaitProgress()
        {
            _busyIndicator.IsWaiting = true;
        }

        private void HideWaitProgress()
        {
            _busyIndicator.IsWaiting = false;
        }

        /// <summary>
        /// Raises the panel above the mask and the viewer (z-index 2, 1, 0) and shifts all three up
        /// by 32 pixels while the system tray is visible; HideManagementPanel undoes both.
        /// </summary>
        private void ShowManagementPanel()
        {
            SystemTray.IsVisible = true;
            _pageView.ManagementPanel.SetValue(Canvas.ZIndexProperty, 2);
            _pageView.BookViewer.SetValue(Canvas.ZIndexProperty, 0);
            _pageView.BrightnessMask.SetValue(Canvas.ZIndexProperty, 1);
            _pageView.ManagementPanel.SetValue(Canvas.TopProperty, -32.0);
            _pageView.BookViewer.SetValue(Canvas.TopProperty, -32.0);
            _pageView.BrightnessMask.SetValue(Canvas.TopProperty, -32.0);
            IsPanelShowed = true;
        }

        /// <summary>
        /// Can run from OnActivatedAsync before the view is attached, hence the null check. Hiding
        /// puts the brightness mask on top of the viewer.
        /// </summary>
        private void HideManagementPanel()
        {
			if(_pageView == null)
				return;
            SystemTray.IsVisible = false;
            _pageView.ManagementPanel.SetValue(Canvas.ZIndexProperty, 0);
            _pageView.BookViewer.SetValue(Canvas.ZIndexProperty, 1);
            _pageView.BrightnessMask.SetValue(Canvas.ZIndexProperty, 2);
            _pageView.ManagementPanel.SetValue(Canvas.TopProperty, 0.0);
            _pageView.BookViewer.SetValue(Canvas.TopProperty, 0.0);
            _pageView.BrightnessMask.SetValue(Canvas.TopProperty, 0.0);
            IsPanelShowed = false;
        }

        public string PageNumberString
        {
            get { return _currentPageNumberString; }
            set
            {
                _currentPageNumberString = value;
                NotifyOfPropertyChange(() => PageNumberString);
            }
        }

        /// <summary>
        /// The setter keeps the slider and the page text in step but raises no change notice
        /// itself; OnPageChanged raises it.
        /// </summary>
        private int CurrentPageNumber
        {
            get { return _currentPageNumber; }
            set
            {
                _currentPageNumber = value;
                SetSliderValueByPage(_currentPageNumber);
                PageNumberString = GetWishablePageString(_currentPageNumber);
            }
        }

        public string BookName
        {
            get { return _bookName; }
            set
            {
                _bookName = value;
                NotifyOfPropertyChange(() => BookName);
            }
        }

        public bool IsPanelShowed { get; set; }

        /// <summary>
        /// Slider value 0 selects page 0.
        /// </summary>
        public void FastBackward()
        {
            SetupPagesSlider(0, true);
        }

        /// <summary>
        /// The dialog's value is one-based, and zero or less means no page was chosen. It is turned
        /// into a zero-based page before the jump.
        /// </summary>
        public IEnumerable<IResult> ShowGoToPageDialog()
        {
            if (!IsBookLoaded) yield break;

ShowDialog<GoToPageDialogViewModel> showDialog = new ShowDialog<GoToPageDialogViewModel>().Init(
	x => x.MaxPageNumber = _paginator.PagesCount);
yield return showDialog;
int result = showDialog.Dialog.PageIndexToGo;
     

            if (result <= 0) 
                yield break;

            CurrentPageNumber = showDialog.Dialog.PageIndexToGo - 1;
            ShowWaitProgress();
            _paginator.GotoPage(CurrentPageNumber);
            _bookViewer.JumpToPage(_paginator.ChapterIndex, _paginator.PageOffsetIndex);
        }

        /// <summary>
        /// Creates a live tile from the book's authors, its name and its file name.
        /// </summary>
        public void MakeLiveTile()
        {
            if (!IsBookLoaded) return;

            var manager = new TileManager();
            manager.CreateLiveTile(BookViewModel.GetAuthors(FileSource.TitleInfo.BookAuthors), BookName, FileName);
        }

        /// <summary>
        /// A null dialog result means no contents entry was chosen.
        /// </summary>
        public IEnumerable<IResult> GoToContents()
        {
            if (!IsBookLoaded) yield break;

var showDialog = new ShowDialog<BookContentViewModel>();
yield return showDialog;

BookContentItemViewModel contentItem = (BookContentItemViewModel) showDialog.Dialog.Result;

            if (contentItem == null) yield break;

            ShowWaitProgress();
            _paginator.GoToChapter(contentItem);
            _bookViewer.JumpToPage(_paginator.ChapterIndex, _paginator.PageOffsetIndex);
        }

        /// <summary>
        /// Slider value 480 selects the last page, PagesCount - 1.
        /// </summary>
        public void FastForward()
        {
            SetupPagesSlider(SliderMaximalValue, true);
        }

        /// <summary>
        /// Applies the press position at once and marks the event handled so it does not travel
        /// further.
        /// </summary>
        private void OnBrightnessSliderMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (!IsBookLoaded) return;

            _startBrightnessSliderPosition = args.GetPosition(sender as UIElement).X;
            SetupBrightnessSlider(_startBrightnessSliderPosition);

            args.Handled = true;
        }

        /// <summary>
        /// Distance is measured from the press point, which stays fixed during the drag, unlike the
        /// pages slider.
        /// </summary>
        private void OnBrightnessSliderMouseMove(object sender, MouseEventArgs args)
        {
            if (!IsBookLoaded) return;

            if (_startBrightnessSliderPosition != OutOfSliderPosition)
            {
                double x = args.GetPosition(sender as UIElement).X;
                if (Math.Abs(x - _startBrightnessSliderPosition) < MinimalPossibleSliderDelta) return;
                SetupBrightnessSlider(x);
            }
        }

        /// <summary>
        /// A release at least 5 pixels from the press point is applied, and the sentinel ends the
        /// drag.
        /// </summary>
        private void OnBrightnessSliderMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (!IsBookLoaded) return;

            if (_startBrightnessSliderPosition != OutOfSliderPosition)
            {
                double x = args.GetPosition(sender as UIElement).X;
                if (Math.Abs(x - _startBrightnessSliderPosition) >= MinimalPossibleSliderDelta)
                {
                    SetupBrightnessSlider(x);
                }
            }
            _startBrightnessSliderPosition = OutOfSliderPosition;
            args.Handled = true;
        }

        /// <summary>
        /// Hold the press or last tracked X of each slider, or OutOfSliderPosition when no drag is
        /// active.
        /// </summary>
        private double _startPagesSliderPosition = OutOfSliderPosition;
        private double _startBrightnessSliderPosition = OutOfSliderPosition;

        /// <summary>
        /// A press only previews a page in the page text; pages change on release or leave.
        /// </summary>
        private void OnPagesSliderMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            _startPagesSliderPosition = args.GetPosition(sender as UIElement).X;
            SetupPagesSlider(_startPagesSliderPosition, false);
        }

        private void OnPagesSliderMouseMove(object sender, MouseEventArgs args)
        {
            if (_startPagesSliderPosition != OutOfSliderPosition)
            {
                // Remembers the last X so that OnPagesSliderMouseLeave can fall back to it.
                double x = args.GetPosition(sender as UIElement).X;
                SetupPagesSlider(x, false);
                _startPagesSliderPosition = x;
            }
        }

        /// <summary>
        /// Leaving commits the drag. If the pointer left past either end of 0..480, the last
        /// tracked position is used instead.
        /// </summary>
        private void OnPagesSliderMouseLeave(object sender, MouseEventArgs args)
        {
            if (_startPagesSliderPosition != OutOfSliderPosition)
            {
                double x = args.GetPosition(sender as UIElement).X;
                if (x < SliderMinimalValue || x > SliderMaximalValue)
                {
                    SetupPagesSlider(_startPagesSliderPosition, true);
                }
                else
                {
                    SetupPagesSlider(x, true);
                }
            }
            _startPagesSliderPosition = OutOfSliderPosition;
        }

        /// <summary>
        /// Release commits the page under the pointer and ends the drag.
        /// </summary>
        private void OnPagesSliderMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (_startPagesSliderPosition != OutOfSliderPosition)
            {
                double x = args.GetPosition(sender as UIElement).X;
                SetupPagesSlider(x, true);
            }
            _startPagesSliderPosition = OutOfSliderPosition;
        }

        /// <summary>
        /// The bar width grows with the page: with 200 pages, page 50 gives 480 / 200 * 50 = 120,
        /// clamped to 0..480. With no pages yet the bar is empty.
        /// </summary>
        public void SetSliderValueByPage(int pageNumber)
        {
            if (_paginator == null || _paginator.PagesCount == 0)
            {
                _pageView.PagesSlider.ColumnDefinitions[0].Width = new GridLength(0);
                return;
            }

            var sliderValue = (SliderMaximalValue / (double)_paginator.PagesCount) * (double)pageNumber;
            if (sliderValue <= SliderMinimalValue)
            {
                sliderValue = SliderMinimalValue;
            }
            else if (sliderValue >= SliderMaximalValue)
            {
                sliderValue = SliderMaximalValue;
            }
            _pageView.PagesSlider.ColumnDefinitions[0].Width = new GridLength(sliderValue);           
        }

        /// <summary>
        /// The page is the truncated share of the count: with 300 pages, X=240 gives (int)(0.5 *
        /// 300) = 150. Values at or past the ends become page 0 or the last page. A commit sets
        /// CurrentPageNumber and jumps without inversion; a preview only updates the page text.
        /// </summary>
        private void SetupPagesSlider(double value, bool applyOnPages)
        {
            if (!IsBookLoaded) return;

            double sliderValue = value;
            var pageNumber = (int)((sliderValue / SliderMaximalValue) * _paginator.PagesCount);

            if (value <= SliderMinimalValue)
            {
                sliderValue = SliderMinimalValue;
                pageNumber = 0;
            }

            else if (value >= SliderMaximalValue)
            {
                sliderValue = SliderMaximalValue;
                pageNumber = _paginator.PagesCount - 1;
            }
            _pageView.PagesSlider.ColumnDefinitions[0].Width = new GridLength(sliderValue);
            
            if (applyOnPages)
            {
                CurrentPageNumber = pageNumber;
                ShowWaitProgress();
                JumpToCurrentPage(false, false);
            }
            else
            {
                PageNumberString = GetWishablePageString(pageNumber);
            }
        }

        /// <summary>
        /// Queued through the thread pool and dispatched back, so the jump runs after the current
        /// input handler returns, reading CurrentPageNumber at that time.
        /// </summary>
        private void JumpToCurrentPage(bool xInverted, bool yInverted)
        {
            ThreadPool.QueueUserWorkItem(x =>
                                             {
                                                 DispatcherHelper.SafeDispatch(() =>
                                                                                   {
                                                                                       _paginator.GotoPage(CurrentPageNumber);
                                                                                       _bookViewer.PageTransition.IsXInverted = xInverted;
                                                                                       _bookViewer.PageTransition.IsYInverted = yInverted;
                                                                                       _bookViewer.JumpToPage(_paginator.ChapterIndex, _paginator.PageOffsetIndex);
                                                                                   });
                                             });
        }

        /// <summary>
        /// Unlike JumpToCurrentPage, this goes to page CurrentPageNumber - 1 and applies the
        /// inversion flags of the new orientation.
        /// </summary>
        private void JumpToCurrentPlace(bool xInverted, bool yInverted)
        {
            ThreadPool.QueueUserWorkItem(x =>
            {
                DispatcherHelper.SafeDispatch(() =>
                {
                    _paginator.GotoPage(CurrentPageNumber - 1);
                    _bookViewer.PageTransition.IsXInverted = xInverted;
                    _bookViewer.PageTransition.IsYInverted = yInverted;
                    _bookViewer.JumpToPage(_paginator.ChapterIndex, _paginator.PageOffsetIndex);
                });
            });
        }

        /// <summary>
        /// Positions within 15 pixels of an end snap to it. Opacity is value / 480 * 0.75, so 240
        /// gives 0.375, and 470 snaps to 480 for the maximum of 0.75.
        /// </summary>
        private void SetupBrightnessSlider(double value)
        {
            double sliderValue = value;
            if (sliderValue < 15)
            {
                sliderValue = 0;
            }
            else if ((SliderMaximalValue - sliderValue) < 15)
            {
                sliderValue = SliderMaximalValue;
            }

            BrightnessOpacity = sliderValue / SliderMaximalValue * 100 * 0.75 / 100;
            BrightnessSliderWidth = sliderValue;
        }

        /// <summary>
        /// Shows "?" for the total while the page count is still zero.
        /// </summary>
        private string GetWishablePageString(int wishablepage)
        {
            if (_paginator.PagesCount == 0)
                return string.Format("{0}/?", wishablepage);
            return string.Format("{0}/{1}", wishablepage, _paginator.PagesCount);
        }

        public void OnMouseLeftButtonDownPageNumber(object sender, MouseButtonEventArgs args)
        {
            if (!IsPanelShowed)
                ShowManagementPanel();
        }

        /// <summary>
        /// The setter also saves the value to the settings and writes it straight to the mask, so
        /// it needs the view to be attached.
        /// </summary>
        public double BrightnessOpacity
        {
            get { return _brightnessOpacity; }
            set
            {
                _brightnessOpacity = value;
                _appSettings.CurrentPageOpacity = _brightnessOpacity;
                _pageView.BrightnessMask.Opacity = _brightnessOpacity;
                NotifyOfPropertyChange(() => BrightnessOpacity);
            }
        }

        public double BrightnessSliderWidth
        {
            get { return _brightnessSliderWidth; }
            set
            {
                _brightnessSliderWidth = value;
                NotifyOfPropertyChange(() => BrightnessSliderWidth);
            }
        }

        /// <summary>
        /// Pagination counts as finished once any pages are counted.
        /// </summary>
        protected bool IsPaginationFinished
        {
            get { return PagesCount > 0; }
        }
    }
}
