using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
    /// <summary>
    /// Edits a working LocalPlace copy and, for places known to the server, saves only the
    /// differences as a correction tied to the check-in.
    /// </summary>
    public class PlaceCorrectionsPage : EditPlacePage
    {
        protected IPlace _sourcePlace;
        protected LocalPlace _originalPlace;
        protected LocalCheckIn _sourceCheckIn;
        protected bool _madeCorrections;

        /// <summary>
        /// Always build through Create so LoadPage runs after the constructor and the overrides see
        /// fields that are already set.
        /// </summary>
        public static PlaceCorrectionsPage Create(IPlace place, LocalCheckIn checkIn)
        {
            PlaceCorrectionsPage placeCorrectionsPage = new PlaceCorrectionsPage(place, checkIn);

            // since this is virtual, load the page after the constructor is all done
            placeCorrectionsPage.LoadPage();

            return placeCorrectionsPage;
        }

        protected static bool PlaceIsLocalOnlyPlace(IPlace place)
        {
            bool isLocalOnlyPlace = false;
            // Only a local place that was never synced counts; the cast is safe because IsLocal is
            // checked first.
            if (place.IsLocal && !(place as LocalPlace).SynchronizedToServer)
            {
                isLocalOnlyPlace = true;
            }
            return isLocalOnlyPlace;
        }

        protected static LocalPlace LocalPlaceForIPlace(IPlace place)
        {
            LocalPlace localPlace = null;
            if (PlaceIsLocalOnlyPlace(place))
            {
                localPlace = place as LocalPlace;
            }
            else
            {
                // Places the server knows are edited on a copy so the source place is left
                // untouched.
                localPlace = new LocalPlace(place);
            }
            return localPlace;
        }
        
        protected PlaceCorrectionsPage(IPlace place, LocalCheckIn checkIn)  : base(LocalPlaceForIPlace(place))
        {
            Title = "Place Corrections";
            _sourcePlace = place;
            _sourceCheckIn = checkIn;

            // A separate snapshot of the place before editing, compared against _place when
            // saving.
            _originalPlace = new LocalPlace(place);
        }

        protected override bool ShouldCreateEditorForProperty(PropertyDef propDef)
        {
            // Since this is to correct a wrong entry, if verified date has any value keep it
            // This allows other overlanders to know the corrections we made are somewhat reliable and current
            if (!PlaceIsLocalOnlyPlace(_sourcePlace) && propDef.Identifier == "date_verified")
            {
                return false;
            }

            // If this place was created on this device, skip the description
            if (_sourcePlace.IsLocal && propDef.Identifier == "description")
            {
                return false;
            }

            return base.ShouldCreateEditorForProperty(propDef);
        }

        protected override void CreatedEditorForProperty(PropertyDef propDef, View editor)
        {
            base.CreatedEditorForProperty(propDef, editor);
        }
        // ==== EditPlacePage Overrides ====
        public override string ScreenTitle
        {
            get { return "Place Corrections"; }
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
                return "Save Corrections";
            }
        }

        protected override GPSView GPSSection()
        {
            return new GPSView(this, new GPSView.LocationChangedDelegate(OnLocationChanged), _place);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_gpsView != null)
            {
                _gpsView.StartListeningToLocation();
            }
        }

        protected override void OnDisappearing()
        {

            base.OnDisappearing();
            if (_gpsView != null)
            {
                _gpsView.StopListeningToLocation();
            }
        }

        protected override void SavePlace()
        {
            // The base save runs first so _place holds the edited values before they are compared.
            base.SavePlace();

            // this must be saved first, if this has been deleted we need to know it so we don't sync it to server
            if (PlaceIsLocalOnlyPlace(_sourcePlace))
            {
                _place.SaveAsUnsynchronized();
            }
            else
            {
                // Create correction...
                List<Change> changes = LocalPlaceCorrection.ComparePlaces(_originalPlace, _place);
                // No correction is stored when nothing changed, so _madeCorrections stays false
                // and no thank-you is shown.
                if (changes.Count > 0)
                {
                    LocalPlaceCorrection localPlaceCorrection = new LocalPlaceCorrection(changes);
                    localPlaceCorrection.LocalPlaceGuid = _sourcePlace.Guid;
                    localPlaceCorrection.ServerPlaceId = _sourcePlace.ServerModelId;
                    localPlaceCorrection.PlaceRevision = _sourcePlace.Revision;

                    // By adding the checkInGuid to the correction it will
                    // make it easy to delete (void) any corrections that also go away when deleting a checkin
                    localPlaceCorrection.CheckInGuid = _sourceCheckIn.ClientGuid;
                    localPlaceCorrection.SaveAsUnsynchronized();
                    _madeCorrections = true;
                }
            }
        }

        protected override async void OnPlaceSaved()
        {
            base.OnPlaceSaved();
            // The page is popped before the thank-you, which is why the alert is shown on the home
            // page.
            await Navigation.PopAsync();
            if (_madeCorrections)
            {
                await HomePage.theHomePage.DisplayAlert("Thank You!", "Thanks for correcting this place!  Please note: it may take up to 2 weeks before your corrections are available on other devices.", "OK");
            }
        }

        protected override void OnLocationChanged(ILocation newLocation)
        {
            // WARNING: You can't just assign a new place location because it might not be a local place!
            // For exmaple it might be a server place, and setting some read-only properties will crash!
            _place.Altitude = newLocation.Altitude;
            _place.Latitude = newLocation.Latitude;
            _place.Longitude = newLocation.Longitude;

            // These are always unknown when manually set
            _place.HorizontalAccuracy = -1;
            _place.VerticalAccuracy = -1;
        }
    }
}
