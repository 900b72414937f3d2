/*
 * Base page that applies a single shared style setting the default background colour.
 */
using Xamarin.Forms;

namespace zalraRen.forms
{
  public class OLContentPage : ContentPage
  {
    /// <summary>
    /// Shared by every OLContentPage. It is created on first access to OLContentPageStyle and
    /// reused after that.
    /// </summary>
    protected static Style _style;
    
    public static Style OLContentPageStyle
    {
      get
      {
        if (_style == null)
        {
          _style = new Style(typeof(OLContentPage));
          _style.Setters.Add(new Setter() {
            Property = VisualElement.BackgroundColorProperty,
            Value = ColorScheme.DefaultBackgroundColor
          });
        }
        
        return _style;
      }
    }


    public OLContentPage () : base()
    {
      Style = OLContentPageStyle;
    }
  }
}
