/*
 * Map that starts on the given region and keeps the native map page it was created for, exposed
 * read-only through MapPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace zalraRen.forms
{
  public class OLMap : Map
  {
    protected NativeMapPage _nativeMapPage;
    
    public NativeMapPage MapPage
    {
      get
      {
        return _nativeMapPage;
      }
    }
  
    public OLMap(NativeMapPage nativeMapPage, MapSpan region) : base(region)
    {
      _nativeMapPage = nativeMapPage;
    }
  }
}
