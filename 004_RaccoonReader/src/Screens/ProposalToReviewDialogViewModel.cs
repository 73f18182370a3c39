/*
 * Review-request dialog: Review shows the review prompt through MarketingService and then closes,
 * while Later only closes.
 */
using RaccoonReader.Localization;
using RaccoonReader.Services;

namespace RaccoonReader.Screens
{
    public class ProposalToReviewDialogViewModel : LocalizableScreen
    {
        
        public void Review()
        {
            MarketingService.ShowReview();
            TryCloseAsync();
        }

        public void Later()
        {
            TryCloseAsync();
        }
    }
}
