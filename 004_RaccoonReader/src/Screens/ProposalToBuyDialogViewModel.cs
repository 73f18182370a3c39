/*
 * Dialog offering the full version: Buy opens the purchase prompt via MarketingService and closes;
 * Later only closes.
 */
using RaccoonReader.Localization;
using RaccoonReader.Services;

namespace RaccoonReader.Screens
{
    public class ProposalToBuyDialogViewModel : LocalizableScreen
    {
        public void Buy()
        {
            MarketingService.ShowBuy();
            TryCloseAsync();
        }

        public void Later()
        {
            TryCloseAsync();
        }
    }
}
