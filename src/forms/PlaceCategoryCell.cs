/*
 * List cell for a place category. It shows a bound icon on the left and, to its right, a stack
 * holding a large title over a small wrapping description. The bindings use LocalizedName,
 * LocalizedDescription and IconImageSource on the row's item, which is a PlaceCategory in
 * SelectPlaceCategoryPage.
 */
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
  public class PlaceCategoryCell : ViewCell
  {
    /// <summary>
    /// SelectPlaceCategoryPage also uses this height as the list's row height, so the cell layout
    /// and the row spacing stay in step.
    /// </summary>
    public const int CELL_HEIGHT = 70;
	
		public PlaceCategoryCell ()
		{
			StackLayout stackLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HeightRequest = CELL_HEIGHT
			};
			
			// The title sits at the top and is cut off at the end when it is too long, so it keeps
			// to one line while the description takes the remaining height.
			Label titleLabel = new Label {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalTextAlignment = TextAlignment.End,
        TextColor = ColorScheme.ListViewItemTextColor
      };
      
			titleLabel.FontSize = Device.GetNamedSize (NamedSize.Large, titleLabel);
			titleLabel.SetBinding (Label.TextProperty, "LocalizedName");
      titleLabel.TextColor = ColorScheme.ListViewItemTextColor;

      Label descriptionLabel = new Label {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
        LineBreakMode = LineBreakMode.WordWrap
			};

			descriptionLabel.FontSize = Device.GetNamedSize (NamedSize.Micro, descriptionLabel);
			descriptionLabel.SetBinding (Label.TextProperty, "LocalizedDescription");

      Image iconImage = new Image();
      iconImage.SetBinding(Image.SourceProperty, "IconImageSource");
      
			StackLayout textLayout = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Orientation = StackOrientation.Vertical
			};
			
			textLayout.Children.Add(titleLabel);
			textLayout.Children.Add(descriptionLabel);

			stackLayout.Children.Add(iconImage);
			stackLayout.Children.Add(textLayout);

			View = stackLayout;

		}
	}
}
