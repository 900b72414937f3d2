/*
 * Shows a place's amenities as icons packed into horizontal rows. If the place reports neither
 * included nor excluded amenities, it shows a single message instead. The constructor reads the
 * three amenity lists from the place, then passes the place's full amenity list to AddAmenities,
 * which wraps the icons onto new rows according to the page width.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
  public class AmenitiesView : OLContentView
  {
    protected ContentPageWeakRef _parentPage;
    protected IPlace _place;
    protected List<PropertyDef> _includedAmenities;
    protected List<PropertyDef> _excludedAmenities;
    protected List<PropertyDef> _unknownAmenities;
    
    public AmenitiesView (ContentPage parentPage, IPlace place) : base()
    {
      _parentPage = parentPage;
      _place = place;
      
      _includedAmenities = _place.AmenitiesIncluded();
      _excludedAmenities = _place.AmenitiesExcluded();
      _unknownAmenities = _place.AmenitiesUnknown();

      StackLayout stackLayout = new StackLayout ();
      // Unknown amenities are not counted, so a place with only unknown amenities still shows the
      // message.
      if (_includedAmenities.Count == 0 && _excludedAmenities.Count == 0)
      {
        stackLayout.Children.Add(new Label{Text = "We have no information about the amenities at this place."});
      }
      else
      {
        AddAmenities(stackLayout, _place.Amenities());
      }

      Content = stackLayout;
    }
    
    /// <summary>
    /// Greedy row wrapping: each icon's requested width is added to the running total, and once the
    /// total passes the page width, a new row starts at that icon's width. Example: with a page
    /// width of 200 and icons of 54, the totals run 54, 108, 162, then 216 &gt; 200, so the fourth
    /// icon opens a second row and the total resets to 54. An icon wider than the page gets a row
    /// to itself.
    /// </summary>
    protected void AddAmenities(StackLayout baseStackLayout, List<PropertyDef> amenities)
    {
      int cellWidth = (int)HomePage.theHomePage.PageWidth;
      int currColumnWidth = 0;
      StackLayout currRowLayout = null;
      foreach (PropertyDef amenity in amenities)
      {
        AmenityView amenityView = new AmenityView(_parentPage, _place, amenity);
        int amenityWidth = (int)amenityView.Content.WidthRequest;
        currColumnWidth += amenityWidth;

        if (currColumnWidth > cellWidth)
        {
          currRowLayout = null;
          currColumnWidth = amenityWidth;
        }

        if (currRowLayout == null)
        {
          currRowLayout = new StackLayout{
            Orientation = StackOrientation.Horizontal,
            Spacing = 0
          };
          baseStackLayout.Children.Add(currRowLayout);
        }
        
        currRowLayout.Children.Add(amenityView);
      }
    }
  }
}
