/*
 * Edit page for a place being created. It adds the GPS fix to the save and validate steps, and
 * saves a check-in carrying the images and rating next to the new place. Backing out stores the
 * draft through CreatePlaceWizard, and a successful save clears that draft and returns to the root
 * page with a thank-you alert.
 */
using System;
using Xamarin.Forms;
using System.Timers;
using System.Runtime.CompilerServices;
using zalraRen.Core;
using System.Collections.Generic;
using System.Threading.Tasks;
using Flurry.Analytics;

namespace zalraRen.forms
{
  public class CreatePlacePage : EditPlacePage
  {
		protected List<LocalImage> _images;
    protected RatingView _ratingView;
    protected float _rating;
    
		public CreatePlacePage (LocalPlace place, List<LocalImage> images, float rating)
      : base(place)
		{
      _images = images;
      _rating = rating;
		}
    
    public override string ScreenTitle
    {
      get
      {
        return "Create Place";
      }
    }
    
    public override string SaveSectionTitle
    {
      get
      {
        return "Ready?";
      }
    }

    public override string SaveButtonTitle
    {
      get
      {
        return "Save";
      }
    }
    
#region EditTemplatePage
    
    /// <summary>
    /// Flags the verified-date editor in red when automatic location updating is off.
    /// </summary>
    protected override void CreatedEditorForProperty(PropertyDef propDef, View editor)
    {
      base.CreatedEditorForProperty (propDef, editor);
      
      if (propDef.Identifier == "date_verified" && !ServiceLocator.theLocator.AutoUpdateLocation)
      {
        editor.BackgroundColor = Color.Red;
      }
    }
    
    protected override View AddImagesSection()
    {
      return new ImagesView (this, _images, FileUtil.GetNewPlaceTempPath());
    }
    
    /// <summary>
    /// This is the only place _ratingView is assigned, and SavePlace reads it, so this section must
    /// be built before a save.
    /// </summary>
    protected override View RatingSection ()
    {
      _ratingView = new RatingView (_rating);
      return _ratingView;
    }
    
    /// <summary>
    /// Runs the base property save first, then copies position and accuracy from the GPS view onto
    /// the place.
    /// </summary>
    protected override void SaveProperties ()
	  {
			base.SaveProperties ();
      
      Location loc = _gpsView.Location;
      _place.Latitude = loc.Latitude;
      _place.Longitude = loc.Longitude;
      _place.Altitude = loc.Altitude;
      _place.HorizontalAccuracy = loc.HorizontalAccuracy;
      _place.VerticalAccuracy = loc.VerticalAccuracy;
    }
    
    /// <summary>
    /// The GPS position is checked only when the base validation has passed, so a failing base
    /// check skips the position check.
    /// </summary>
    protected override async Task<bool> ValidatePlace ()
    {
      bool valid = await base.ValidatePlace ();
      if (valid)
      {
        if (! await _gpsView.ValidatePosition())
        {
          valid = false;
        }
      }
      return valid;
    }
    
    /// <summary>
    /// The place is stored as unsynchronized first, then a check-in is built from the GPS fix,
    /// description, images, verified date and rounded rating, and stored the same way.
    /// </summary>
    protected override void SavePlace ()
    {
      base.SavePlace ();

      _place.SaveAsUnsynchronized();
      
      LocalCheckIn checkIn = new LocalCheckIn(_gpsView.Location, _place.Description, _place, _images, _place.DateVerified,
        _ratingView.ValueRounded);
      checkIn.SaveAsUnsynchronized();
    }

    /// <summary>
    /// Captures the current field values into the place and stores it as the wizard's saved new
    /// place, so the entry can be resumed.
    /// </summary>
    protected override bool OnBackButtonPressed ()
    {
      bool result = base.OnBackButtonPressed ();
      SaveProperties();
      CreatePlaceWizard.SaveNewPlace(_place);
      
      return result;
    }
    
    protected async void PopToRootAndShowMessage()
    {
      await Navigation.PopToRootAsync();
      await HomePage.theHomePage.DisplayAlert("Thank You!", "Thanks for sharing this place!  Please note: it may take up to 2 weeks before this place is available on other devices.", "OK");
   }
    
    /// <summary>
    /// Drops the stored draft before navigating, since the place has now been saved.
    /// </summary>
    protected override void OnPlaceSaved ()
    {
      base.OnPlaceSaved();
      CreatePlaceWizard.NukeSavedPlace();
      
      PopToRootAndShowMessage();
    }
    
#endregion
    
	}
}
