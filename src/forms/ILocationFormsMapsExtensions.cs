/*
 * Converts a core location into the Xamarin.Forms.Maps Position and the Google Maps LatLng types,
 * carrying only latitude and longitude.
 */
using Android.Locations;
using Xamarin.Forms.Maps;
using Android.Gms.Maps.Model;

namespace zalraRen.forms
{
  public static class ILocationFormsMapsExtensions
  {
    public static Position GetPosition(this zalraRen.Core.ILocation location)
    {
      return new Position(location.Latitude, location.Longitude);
    }

    public static LatLng ToLatLng(this zalraRen.Core.ILocation loc)
    {
      return new LatLng(loc.Latitude, loc.Longitude);
    }
  }
}
