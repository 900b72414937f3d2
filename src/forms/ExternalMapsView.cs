/*
 * Offers a button that opens the place in an external mapping app through an Android geo URI. If
 * no app can handle the intent, it logs a warning and tells the user in an alert on the parent
 * page.
 */
using Xamarin.Forms;
using zalraRen.Core;
using zalraRen.forms.Droid;
using Android.Content;

namespace zalraRen.forms
{
  public class ExternalMapsView : OLContentView
  {
    protected IPlace _place;
    protected ContentPageWeakRef _parentPage;

    public ExternalMapsView (ContentPage parentPage, IPlace place) : base()
    {
      _place = place;
      _parentPage = parentPage;
      
      Content = new Button { 
        Text = "View In Mapping App",
        Command = new Command(OnViewTapped)
      };
    }
    
    protected void OnViewTapped()
    {
      // The URI uses a 0,0 anchor with a query of the place's coordinates, formatted with "N5",
      // followed by the URI-escaped place name in parentheses as the label.
      var geoUri =
        Android.Net.Uri.Parse (string.Format("geo:0,0?q={0},{1}({2})", _place.Latitude.ToGPSString("N5"), _place.Longitude.ToGPSString("N5"), System.Uri.EscapeDataString(_place.Name)));
      var mapIntent = new Intent(Intent.ActionView, geoUri);
      try
      {
        MainActivity.theMainActivity.StartActivity(mapIntent);
      }
      catch (ActivityNotFoundException ex)
      {
        ErrorUtil.LogWarn(ex, "Couldn't launch geo-uri intent: {0}", geoUri);
        _parentPage.DisplayAlert("Oops..", "It looks like this device doesn't have any mapping applications installed.", "OK");
      }
    }
  }
}
