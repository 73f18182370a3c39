/*
 * Dialog model that turns a typed page number or percentage into PageIndexToGo and then closes
 * itself. The caller sets MaxPageNumber before showing it. The two input strings are parsed only
 * when Goto runs.
 */
using System;
using System.Linq.Expressions;
using Caliburn.Micro;
using RaccoonReader.Localization;

namespace RaccoonReader.Screens
{
    public class GoToPageDialogViewModel : LocalizableScreen
    {
        private string _pageNumber = "";
        private string _pagePercent = "";
        public GoToPageDialogViewModel()
        {
            // -1 means no target was chosen, and Cancel or invalid input leaves it there.
            PageIndexToGo = -1;
        }

        public string PageNumber
        {
            get { return _pageNumber; }
            set
            {
                _pageNumber = value;
                NotifyOfPropertyChange(() => PageNumber);
            }
        }

        public string PagePercent
        {
            get { return _pagePercent; }
            set
            {
                _pagePercent = value;
                NotifyOfPropertyChange(() => PagePercent);
            }
        }

        public int PageIndexToGo { get; set; }
        public int MaxPageNumber { get; set; }

        public string PagesInterval
        {
            // The label is built from MaxPageNumber when read; with 250 pages it is " (1-250)".
            get { return " (1-" + MaxPageNumber + ")"; }
        }
        public string PagesPercents
        {
            get { return " (0-100)"; }
        }

        /// <summary>
        /// A valid page number wins, and the percent is then not read. There is no lower bound
        /// on the page number, so 0 or negatives are accepted.
        /// </summary>
        public void Goto()
        {
            int number;
            bool hasPageNumber = Int32.TryParse(PageNumber, out number);
            // A number above MaxPageNumber is not rejected outright, because control falls through
            // to the percent field.
            if (hasPageNumber && number <= MaxPageNumber)
            {
                PageIndexToGo = number;
                TryCloseAsync();
                return;
            }

            float percent;
            bool hasPagePercent = Single.TryParse(PagePercent, out percent);
            // If neither field parses into range, the dialog stays open and PageIndexToGo is
            // unchanged.
            if (hasPagePercent && percent >= 0 && percent <= 100)
            {
                // The product is cast to int before the integer division. With 250 pages and 10.5
                // percent, 2625 becomes 2625 / 100 = 26, and 100 percent yields MaxPageNumber
                // itself.
                PageIndexToGo = (int) (MaxPageNumber*percent) / 100;
                TryCloseAsync();
            }
        }

        public void Cancel()
        {
            TryCloseAsync();
        }
    }
}
