/*
 * Common base class for content views such as the amenity and map views. It adds no members to
 * ContentView.
 */
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
  public class OLContentView : ContentView
  {
    public OLContentView() : base()
    {

    }
  }
}
