/*
 * List cell that shows word-wrapped text in a single label, centred in a horizontal stack. It also
 * declares a two-way bindable Text property, defaulting to an empty string.
 */
using System;

using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
  public class MultilineViewCell : ViewCell
  {
    public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(MultilineViewCell),
        String.Empty, BindingMode.TwoWay);

    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    public MultilineViewCell()
    {
      var label = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.WordWrap };
      // The "Text" path is resolved against the binding context the label inherits from the cell,
      // which is normally the list item.
      label.SetBinding(Label.TextProperty, "Text");


      var layout = new StackLayout
      {
        Orientation = StackOrientation.Horizontal,
        Children = { label },
        VerticalOptions = LayoutOptions.CenterAndExpand,
        HorizontalOptions = LayoutOptions.CenterAndExpand
      };

      View = layout;
    }
  }
}
