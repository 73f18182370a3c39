/*
 * Code-behind for the main page that shows an advertising banner only when the app runs as a
 * trial. The banner is created once in the constructor and placed in adPanel on navigation to the
 * page. It is taken out again on navigation away or when the ad control reports an error. It is
 * added only if the panel is empty, so returning to the page does not add it a second time.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Advertising.Mobile.UI;
using RaccoonReader.Services;

namespace RaccoonReader.Screens
{
  public partial class MainPage : PhoneApplicationPage
  {
    private AdControl adControl;

    // Конструктор
    public MainPage()
    {
      InitializeComponent();
      
      this.adControl = GetNewAdControl();
    }

    protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
    {
        if (adPanel.Content == null && MarketingService.IsTrial)
        {
            AddAdControl();
        }

    }

      private void AddAdControl()
      {
          
          this.adPanel.Content = this.adControl;
          this.adPanel.Visibility = Visibility.Visible;
      }

      protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
      {
          RemoveAdControl();
      }

      private void RemoveAdControl()
      {
          this.adPanel.Content = null;
          this.adPanel.Visibility = Visibility.Collapsed;
      }

    private AdControl GetNewAdControl()
    {
      // A single 480 by 80 banner is reused each time the page is shown.
      AdControl ads = new AdControl("YOUR_AD_APPLICATION_ID", "YOUR_AD_UNIT_ID", true)
      {
        Width = 480,
        Height = 80
      };

      ads.ErrorOccurred += OnErrorOccurred;

      return ads;
    }

    private void OnErrorOccurred(object sender, Microsoft.Advertising.AdErrorEventArgs args)
    {
        // Any exception while hiding the banner after an ad error is swallowed, so an ad failure
        // cannot stop the page.
        try
        {
            RemoveAdControl();
        }
        catch (System.Exception)
        {
        }
    }
  }

}
