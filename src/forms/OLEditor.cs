/*
 * Multi-line editor at least 100 tall.
 */
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
  public class OLEditor : Editor
  {
    public OLEditor(string text)
    {
      Text = text;
      
      Keyboard = Keyboard.Default;
      
      // Null text or text of up to 100 characters gets a fixed height of 100. Longer text gets no
      // fixed height, so the editor can grow with its content.
      if (Text == null || Text.Length <= 100)
      {
        HeightRequest = 100;
      }
      
      MinimumHeightRequest = 100;
      VerticalOptions = LayoutOptions.FillAndExpand;
      HorizontalOptions = LayoutOptions.FillAndExpand;
    }
  }
}
