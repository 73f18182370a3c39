/*
 * Shows one page of a book taken from an IPaginator and turns pages by tap, flick or drag, moving
 * an animated PageTransition. Three Border hosts form a ring: slot _pageHostBaseIndex holds the
 * current page, slot (base+1)%3 the following page and slot (base+2)%3 the preceding one.
 * JumpToPage fills the ring. Gestures then move the transition's FractionalBaseIndex by fractions,
 * and a Storyboard finishes the move. When an animation completes, the base index rotates, the
 * chapter and page indices shift, and only the slot that fell out of range is refilled from the
 * provider, which raises PageChanged.
 */
namespace RaccoonReader.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using RaccoonCore.Paginator;
    using Microsoft.Phone.Controls;
    using RaccoonReader.Paginators;
    using RaccoonReader.Transitions;

    /// <summary>
    /// Контрол, показывающий выбранную страницу книги и обрабатывающий жесты листания страниц.
    /// </summary>
    public partial class BookViewer
    {
        public static readonly DependencyProperty PageProviderProperty = DependencyProperty.Register(
            "PageProvider", typeof(IPaginator), typeof(BookViewer), new PropertyMetadata(OnPageProviderChanged));

        public static readonly DependencyProperty PageTransitionProperty =
            DependencyProperty.Register(
                "PageTransition", typeof(PageTransition), typeof(BookViewer), new PropertyMetadata(OnPageTransitionChanged));

        public static readonly DependencyProperty ChapterIndexProperty =
            DependencyProperty.Register(
                "ChapterIndex", typeof(int), typeof(BookViewer), new PropertyMetadata(0, OnPageChanged));

        public static readonly DependencyProperty PageOffsetIndexProperty =
            DependencyProperty.Register(
                "PageOffsetIndex", typeof(int), typeof(BookViewer), new PropertyMetadata(0, OnPageChanged));

        /// <summary>
        /// Ring of three page slots addressed relative to _pageHostBaseIndex; a slot whose Child is
        /// null means there is no page in that direction.
        /// </summary>
        private readonly Border[] _pageHosts = new Border[3];

        /// <summary>
        /// While true, GestureBegin leaves _gestureInProgress false, so the tap, flick and drag
        /// handlers do nothing.
        /// </summary>
        private bool _animationInProgress;
        /// <summary>
        /// Cached at gesture start from whether the neighbouring slots hold a page; they bound the
        /// drag range and gate taps and flicks.
        /// </summary>
        private bool _canGoNextPage;
        private bool _canGoPrevPage;

        /// <summary>
        /// Drag offset in page widths, clamped to [-1, 1]: positive moves toward the next page,
        /// negative toward the previous one.
        /// </summary>
        private double _dragFactor;
        /// <summary>
        /// Set when a flick has already started an animation, so DragCompleted does not start a
        /// second one.
        /// </summary>
        private bool _gestureHadFlick;
        private bool _gestureInProgress;

        /// <summary>
        /// Chapter and page indices of the page held in the next slot; after a forward turn they
        /// are copied into ChapterIndex and PageOffsetIndex.
        /// </summary>
        private int _nextPageChapterIndex;
        private int _nextPagePageIndex;

        /// <summary>
        /// Ring index of the slot showing the current page; it stays 0, 1 or 2 because it starts at
        /// 0 and every update is taken modulo 3.
        /// </summary>
        private int _pageHostBaseIndex;
        /// <summary>
        /// Indices of the page in the previous slot; GetLastPage and QueryLastPage write the page
        /// index through an out parameter.
        /// </summary>
        private int _prevPageChapterIndex;
        private int _prevPagePageIndex;

        public BookViewer()
        {
            this.InitializeComponent();
            // Fills the ring in slot order, so the modulo-3 arithmetic below addresses pageHost0,
            // pageHost1 and pageHost2.
            this._pageHosts[0] = this.pageHost0;
            this._pageHosts[1] = this.pageHost1;
            this._pageHosts[2] = this.pageHost2;
        }

        /// <summary>
        /// Поставщик страниц.
        /// </summary>
        public IPaginator PageProvider
        {
            get
            {
                return (IPaginator)GetValue(PageProviderProperty);
            }
            set
            {
                SetValue(PageProviderProperty, value);
            }
        }

        /// <summary>
        /// Используемый при отображении переход.
        /// </summary>
        public PageTransition PageTransition
        {
            get
            {
                return (PageTransition)GetValue(PageTransitionProperty);
            }
            set
            {
                SetValue(PageTransitionProperty, value);
            }
        }

        /// <summary>
        /// Получает индекс главы, страница которой отображается в данный момент.
        /// </summary>
        public int ChapterIndex
        {
            get
            {
                return (int)GetValue(ChapterIndexProperty);
            }

            protected set
            {
                SetValue(ChapterIndexProperty, value);
            }
        }

        /// <summary>
        /// Получает индекс страницы, отображаемой в данный момент.
        /// </summary>
        public int PageOffsetIndex
        {
            get
            {
                return (int)GetValue(PageOffsetIndexProperty);
            }

            protected set
            {
                SetValue(PageOffsetIndexProperty, value);
            }
        }

        /// <summary>
        /// Получает или устанавливает значение, выполняется ли сейчас анимация перехода.
        /// </summary>
        public bool AnimationInProgress
        {
            get
            {
                return _animationInProgress;
            }
            set
            {
                _animationInProgress = value;
            }
        }

        /// <summary>
        /// Возникает, если изменились страницы, доступные для листания. В этот момент можно обновить
        /// состояние пейджера в приложении.
        /// </summary>
        public event EventHandler PageChanged;

        /// <summary>
        /// Осуществляет переход к указанной странице.
        /// </summary>
        /// <returns>true, если страница найдена и нет сбоя программы, иначе false.</returns>
        public bool JumpToPage(int chapterIndex, int pageOffsetIndex)
        {
            // The indices are stored before the lookup, so they stay changed even when false is
            // returned because there is no provider or no such page.
            this.ChapterIndex = chapterIndex;
            this.PageOffsetIndex = pageOffsetIndex;
            if (this.PageProvider != null)
            {
                this.PageProvider.SetPageSize(new Size(BasePaginator.MaxPageWidth, BasePaginator.MaxPageHeight));

                var page = this.PageProvider.GetPage(chapterIndex, pageOffsetIndex);
                if (page != null)
                {
                    // The current slot is replaced only on success. Both neighbours are then
                    // refilled from the indices set above, which SetUpNextPage and
                    // SetUpPreviousPage read. Finally the transition snaps to the base slot,
                    // discarding any partial drag.
                    this._pageHosts[this._pageHostBaseIndex].Child = page;
                    this.SetUpNextPage();
                    this.SetUpPreviousPage();
                    this.PageTransition.FractionalBaseIndex = this._pageHostBaseIndex;
                    return true;
                }
            }

            return false;
        }

        public void OnGestureListenerGestureBegin(object sender, GestureEventArgs args)
        {
            // A gesture that begins during an animation stays ignored until the next GestureBegin.
            this._gestureInProgress = !this.AnimationInProgress;

            if (this._gestureInProgress)
            {
                this._gestureHadFlick = false;
                // Slot (base+1)%3 is the next page and (base+2)%3 the previous one; for example,
                // with base 2 the next page is in slot 0 and the previous one in slot 1.
                this._canGoNextPage = this._pageHosts[(this._pageHostBaseIndex + 1) % 3].Child != null;
                this._canGoPrevPage = this._pageHosts[(this._pageHostBaseIndex + 2) % 3].Child != null;
            }
        }

        public void OnGestureListenerGestureCompleted(object sender, GestureEventArgs args)
        {
            this._gestureInProgress = false;
        }

        public void OnGestureListenerTap(object sender, GestureEventArgs args, bool goNextPressed)
        {
            // goNextPressed picks the direction; nothing happens if that neighbour slot was empty
            // when the gesture began.
            if (this._gestureInProgress && this._canGoNextPage)
            {
                if (goNextPressed)
                {
                    this.AnimateToNextPage();
                }
            }

            if (this._gestureInProgress && this._canGoPrevPage)
            {
                if (!goNextPressed)
                {
                    this.AnimateToPreviousPage();
                }
            }
        }

        public void OnGestureListenerFlick(object sender, FlickGestureEventArgs args)
        {
            if (this._gestureInProgress)
            {
                // As in DragDelta, an inverted X axis mirrors the flick (angle a becomes 180° - a).
                var angle = this.PageTransition.IsXInverted ? (540 - args.Angle) % 360 : args.Angle;
                // Angles below 45 or above 315 go back a page, and angles between 135 and 225 go
                // forward. For example, with inverted X an angle of 170 becomes (540-170)%360 =
                // 10, which goes back.
                if (angle < 45 || angle > 315)
                {
                    // If the previous slot was empty although this is page 0 of a chapter other
                    // than 0, the preceding chapter's last page is fetched now through
                    // GetLastPage, which also sets _prevPagePageIndex.
                    if (!this._canGoPrevPage && this.ChapterIndex != 0 && this.PageOffsetIndex == 0)
                    {
                        this._pageHosts[(this._pageHostBaseIndex + 2) % 3].Child =
                            this.PageProvider.GetLastPage(this._prevPageChapterIndex, out this._prevPagePageIndex);
                        this._canGoPrevPage = this._pageHosts[(this._pageHostBaseIndex + 2) % 3].Child != null;
                    }

                    if (this._canGoPrevPage)
                    {
                        // Marks the flick so that DragCompleted skips its own animation.
                        this._gestureHadFlick = true;
                        this.AnimateToPreviousPage();
                    }
                }
                else if (angle > 135 && angle < 225)
                {
                    if (this._canGoNextPage)
                    {
                        this._gestureHadFlick = true;
                        this.AnimateToNextPage();
                    }
                }
            }
        }

        public void OnGestureListenerDragStarted(object sender, DragStartedGestureEventArgs args)
        {
            // Resets the offset even during an animation; DragDelta still ignores moves unless a
            // gesture is in progress.
            this._dragFactor = 0;
        }

        public void OnGestureListenerDragDelta(object sender, DragDeltaGestureEventArgs args)
        {
            if (this._gestureInProgress)
            {
                var horizontalChange = this.PageTransition.IsXInverted ? -args.HorizontalChange : args.HorizontalChange;
                // Converts pixels to page widths and negates them, so dragging left moves toward
                // the next page; a leftward drag of half of SCREEN_WIDTH adds 0.5.
                var dragFactorDelta = -horizontalChange / BasePaginator.SCREEN_WIDTH;
                var newDragFactor = this._dragFactor + dragFactorDelta;
                // Same lazy fetch of the preceding chapter's last page as in the flick handler,
                // done only once the drag first heads backward.
                if (newDragFactor < 0 && !this._canGoPrevPage && this.ChapterIndex != 0 && this.PageOffsetIndex == 0)
                {
                    this._pageHosts[(this._pageHostBaseIndex + 2) % 3].Child =
                        this.PageProvider.GetLastPage(this._prevPageChapterIndex, out this._prevPagePageIndex);
                    this._canGoPrevPage = this._pageHosts[(this._pageHostBaseIndex + 2) % 3].Child != null;
                }

                // Clamps the offset to [-1, 1], or to 0 on a side with no page; for example, 1.2
                // with a next page gives 1, and -0.3 with no previous page gives 0.
                var max = this._canGoNextPage ? 1 : 0;
                var min = this._canGoPrevPage ? -1 : 0;
                this._dragFactor = Math.Max(min, (Math.Min(max, newDragFactor)));
                // Fractional position handed to the transition; for example, base 1 with an offset
                // of 0.4 gives 1.4.
                this.PageTransition.FractionalBaseIndex = this._pageHostBaseIndex + this._dragFactor;
            }
        }

        public void OnGestureListenerDragCompleted(object sender, DragCompletedGestureEventArgs args)
        {
            if (this._gestureInProgress && !this._gestureHadFlick)
            {
                // Past half a page the turn completes, otherwise the page springs back; for
                // example, 0.6 goes forward and -0.4 returns to the same page.
                if (this._dragFactor > 0.5)
                {
                    this.AnimateToNextPage();
                }
                else if (this._dragFactor < -0.5)
                {
                    this.AnimateToPreviousPage();
                }
                else
                {
                    this.AnimateToSamePage();
                }
            }
        }

        /// <summary>
        /// Looks for the next page in the current chapter, then falls back to page 0 of the chapter
        /// that GetNextChapterIndex returns. If both are null, the next slot is left empty, which
        /// blocks forward turns at the next gesture. It raises PageChanged after filling the slot.
        /// </summary>
        private void SetUpNextPage()
        {
            this._nextPageChapterIndex = this.ChapterIndex;
            this._nextPagePageIndex = this.PageOffsetIndex + 1;

            var nextPage = this.PageProvider.GetPage(this._nextPageChapterIndex, this._nextPagePageIndex);
            if (nextPage == null)
            {
                this._nextPageChapterIndex = this.PageProvider.GetNextChapterIndex(this.ChapterIndex);
                this._nextPagePageIndex = 0;
                nextPage = this.PageProvider.GetPage(this._nextPageChapterIndex, this._nextPagePageIndex);
            }

            this._pageHosts[(this._pageHostBaseIndex + 1) % 3].Child = nextPage;

            if (this.PageChanged != null)
            {
                this.PageChanged(this, EventArgs.Empty);
            }
        }

        private void SetUpPreviousPage()
        {
            this._prevPageChapterIndex = this.ChapterIndex;
            this._prevPagePageIndex = this.PageOffsetIndex - 1;

            FrameworkElement prevPage = null;
            // An index of -1 means the current page is the first of its chapter. For chapter 0 the
            // previous slot stays null; otherwise the last page of the preceding chapter is
            // queried and its page index is written to _prevPagePageIndex.
            if (this._prevPagePageIndex != -1)
            {
                prevPage = this.PageProvider.GetPage(this._prevPageChapterIndex, this._prevPagePageIndex);
            }
            else
            {
                if (this._prevPageChapterIndex != 0)
                {
                    this._prevPageChapterIndex = this.PageProvider.GetPreviousChapterIndex(this._prevPageChapterIndex);
                    prevPage = this.PageProvider.QueryLastPage(this._prevPageChapterIndex, out this._prevPagePageIndex);
                }
            }

            this._pageHosts[(this._pageHostBaseIndex + 2) % 3].Child = prevPage;

            if (this.PageChanged != null)
            {
                this.PageChanged(this, EventArgs.Empty);
            }
        }

        private void AnimateToNextPage()
        {
            // Animates FractionalBaseIndex from wherever a drag left it to base+1, with a duration
            // proportional to the remaining distance.
            var animation = new DoubleAnimation
            {
                To = this._pageHostBaseIndex + 1,
                Duration = this.CalculateFractionalDuration(this._pageHostBaseIndex + 1)
            };
            Storyboard.SetTarget(animation, this.PageTransition);
            Storyboard.SetTargetProperty(
                animation, new PropertyPath(PageTransition.FractionalBaseIndexProperty));

            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            storyboard.Completed += (sender, args) =>
            {
                // The old current page already sits in the new previous slot, because
                // (newBase+2)%3 equals the old base, so only its indices are recorded. The old
                // previous slot becomes the new next slot, which SetUpNextPage refills. Its
                // indices must be advanced first, because SetUpNextPage reads them. For example,
                // base 2 animates to 3, then snaps to 0.
                this._pageHostBaseIndex = (this._pageHostBaseIndex + 1) % 3;

                this.PageTransition.FractionalBaseIndex = this._pageHostBaseIndex;
                this._prevPageChapterIndex = this.ChapterIndex;
                this._prevPagePageIndex = this.PageOffsetIndex;
                this.ChapterIndex = this._nextPageChapterIndex;
                this.PageOffsetIndex = this._nextPagePageIndex;

                this.SetUpNextPage();

                this.AnimationInProgress = false;
            };

            // Set before Begin so that gestures starting mid-animation are ignored; it is cleared
            // only in Completed.
            this.AnimationInProgress = true;
            storyboard.Begin();
        }

        private void AnimateToPreviousPage()
        {
            var animation = new DoubleAnimation
            {
                To = this._pageHostBaseIndex - 1,
                Duration = this.CalculateFractionalDuration(this._pageHostBaseIndex - 1)
            };
            Storyboard.SetTarget(animation, this.PageTransition);
            Storyboard.SetTargetProperty(
                animation, new PropertyPath(PageTransition.FractionalBaseIndexProperty));

            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            storyboard.Completed += (sender, args) =>
            {
                // Adding 2 modulo 3 steps back one slot, so base 0 becomes 2. The old current page
                // now sits in the next slot, and the old next slot becomes the previous slot,
                // which SetUpPreviousPage refills from the indices updated just below.
                this._pageHostBaseIndex = (this._pageHostBaseIndex + 2) % 3;

                this.PageTransition.FractionalBaseIndex = this._pageHostBaseIndex;
                this._nextPageChapterIndex = this.ChapterIndex;
                this._nextPagePageIndex = this.PageOffsetIndex;
                this.ChapterIndex = this._prevPageChapterIndex;
                this.PageOffsetIndex = this._prevPagePageIndex;

                this.SetUpPreviousPage();

                this.AnimationInProgress = false;
            };

            this.AnimationInProgress = true;
            storyboard.Begin();
        }

        private void AnimateToSamePage()
        {
            // Springs back to the base slot without changing any indices or slots.
            var animation = new DoubleAnimation
            {
                To = this._pageHostBaseIndex,
                Duration = this.CalculateFractionalDuration(this._pageHostBaseIndex)
            };
            Storyboard.SetTarget(animation, this.PageTransition);
            Storyboard.SetTargetProperty(
                animation, new PropertyPath(PageTransition.FractionalBaseIndexProperty));

            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            storyboard.Completed += (sender, args) =>
            {
                this.AnimationInProgress = false;
            };

            this.AnimationInProgress = true;
            storyboard.Begin();
        }

        private Duration CalculateFractionalDuration(double fractionalBaseIndexDestination)
        {
            // Duration scales with the remaining fraction of a page; moving from 1.3 to 2 takes
            // 0.7 × AnimationDuration milliseconds.
            var distanceToDestination = Math.Abs(fractionalBaseIndexDestination - this.PageTransition.FractionalBaseIndex);
            var duration = distanceToDestination * this.PageTransition.AnimationDuration;

            var timeSpan = TimeSpan.FromMilliseconds(duration);
            return new Duration(timeSpan);
        }

        #region Dependency Property callbacks

        private static void OnPageProviderChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        private static void OnPageTransitionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var bookViewer = obj as BookViewer;
            if (bookViewer != null)
            {
                bookViewer.OnPageTransitionChanged((PageTransition)args.OldValue, (PageTransition)args.NewValue);
            }
        }

        private void OnPageTransitionChanged(PageTransition oldPageTransition, PageTransition newPageTransition)
        {
            // The new transition receives the old one's position, or -1 when there was no old
            // transition.
            double oldValue = -1;

            if (oldPageTransition != null)
            {
                oldValue = oldPageTransition.FractionalBaseIndex;
                // The old transition is detached before the new one is attached to the layout root
                // and the three page containers.
                oldPageTransition.Detach();
            }

            if (newPageTransition != null)
            {
                newPageTransition.Attach(this.LayoutRoot, this.pageContainer0, this.pageContainer1, this.pageContainer2);
                newPageTransition.FractionalBaseIndex = oldValue;
            }
        }

        private static void OnPageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        #endregion
    }
}
