/*
 * Builds one tappable amenity tile. It finds the option the place holds for the amenity and draws
 * that option's icon. For amenities with more than three options and a specific, non-"no" option,
 * it widens the tile with a slide-out image holding the option name. Tapping the tile shows the
 * amenity name and the option description in an alert on the parent page.
 */
using System;
using Xamarin.Forms;
using zalraRen.Core;
using Newtonsoft.Json.Linq;
using System.IO;

namespace zalraRen.forms
{
  public class AmenityView : OLContentView
  {
    protected ContentPageWeakRef _parentPage;
    protected IPlace _place;
    protected PropertyDef _amenity;
    protected PropertyDefOption _option;

    public AmenityView (ContentPage parentPage, IPlace place, PropertyDef amenity) : base()
    {
      _parentPage = parentPage;
      _place = place;
      _amenity = amenity;

      // The place's stored value is treated as an option identifier string, and that option also
      // drives the icon name, the slide-out and the tap alert.
      var optionId = _place.GetPropertyValue(_amenity);
      _option = _amenity.GetOptionWithIdentifier ((string)optionId);
      string optionIconName = _amenity.GetIconNameFromOption (_option);
      
      RelativeLayout amenityLayout = new RelativeLayout ();

      var amenityIconSize = 54;

		  // Both the amenity-specific icon path and a placeholder path chosen by the option's icon
		  // name are passed to Icon.GetIconImageSource.
		  string iconPlaceholderPath = string.Format (@"icons/amenity/placeholder_{0}.png", optionIconName);
		  string iconImagePath = string.Format (@"amenity_icons/small/{0}_{1}.png", _amenity.Identifier, optionIconName);
		  Image amenityImage = new Image { 
			  Source = Icon.GetIconImageSource (iconImagePath, iconPlaceholderPath),
			  WidthRequest = amenityIconSize,
			  HeightRequest = amenityIconSize,
		  };

		  amenityLayout.Children.Add (amenityImage, Constraint.RelativeToParent ((parent) =>
			  {
				  return 0;
			  }), Constraint.RelativeToParent ((parent) =>
			  {
				  return 0;
			  }));
      
  		// The default tile width is one icon. AmenitiesView reads this width request when it packs
  		// tiles into rows.
  		amenityLayout.WidthRequest = amenityIconSize;
  		
      if (_amenity.Options.Count > 3 && _option.Specificity >= 2 && ! _option.IsNoOption)
      {
        // add icon slide out
        var optionName = _option.LocalizedName;
        // Option names of up to 6 characters get one extra 54-wide column, and longer names get
        // two. For example, a 4-letter name gives a tile width of 108, and an 8-letter name gives
        // 162.
        var numColumnsOffset = optionName.Length <= 6 ? 1 : 2;
        var slideOutWidth = amenityIconSize * (numColumnsOffset + 1);
        
        amenityLayout.WidthRequest = slideOutWidth;
        
        string slideOutPlaceholderPath = string.Format(@"amenity_slideout_{0}x.png", numColumnsOffset);
        var slideOutPath = Path.Combine("icons", "amenity", slideOutPlaceholderPath);
        
        string slideOutIconPath = string.Format (@"amenity_icons/small/{0}", slideOutPlaceholderPath);
        Image slideOutImage = new Image { 
          Source = Icon.GetIconImageSource (slideOutIconPath, slideOutPath),
          WidthRequest = slideOutWidth,
          HeightRequest = amenityIconSize,
        };

        var labelMaxHeight = 30;
        Label label = new Label {
          Text = optionName.ToUpper(),
          HorizontalTextAlignment = TextAlignment.Center,
          VerticalTextAlignment = TextAlignment.Center,
          WidthRequest = amenityIconSize * numColumnsOffset - 10,
          HeightRequest = labelMaxHeight,
          TextColor = Color.White,
          FontAttributes = FontAttributes.Bold,
          FontSize = 12
        };

        amenityLayout.Children.Add(slideOutImage, Constraint.Constant(0), Constraint.Constant(0));
        // The label starts just right of the first icon column (x = 54) and is centred vertically
        // using integer math: 54/2 - 30/2 = 12.
        amenityLayout.Children.Add(label, Constraint.Constant(amenityIconSize), Constraint.Constant(amenityIconSize/2 - labelMaxHeight/2));
      }

      Content = amenityLayout;
      
      // The recognizer is on the whole view, so a tap on the icon or on the slide-out both open
      // the alert.
      var amenityTapped = new TapGestureRecognizer{Command = new Command (OnAmenityTapped)};
      GestureRecognizers.Add(amenityTapped);
    }
    
    protected void OnAmenityTapped()
    {
      _parentPage.DisplayAlert(_amenity.Name, _option.Description, "OK");
    }
  }
}
