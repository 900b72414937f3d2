/*
 * Pushes the location page, whose text and GPS mode depend on whether the user said they are at
 * the place. The chosen location goes to the wizard before the next step starts.
 */
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
	/// <summary>
	/// Gives the user a chance to select the location for the place they want to create.
	/// </summary>
	public class SelectLocationStep : CreatePlaceWizardStep
	{
		protected bool _atPlaceNow;

        public SelectLocationStep(CreatePlaceWizard wizard, int index)
        : base(wizard, index)
        {
        }
      
		/// <summary>
		/// StartFirstStep calls this before any step begins, so the flag is set before
		/// BeginThisStep reads it.
		/// </summary>
		public void SetAtPlaceNow(bool atPlaceNow)
		{
			_atPlaceNow = atPlaceNow;
		}

		#region CreatePlaceWizardStep

		public override void BeginThisStep()
		{		   
			string desc;
			if(_atPlaceNow)
                desc = "Please wait for a GPS lock (the coordinates will turn green) or tap to manually set the location.";
            else
                desc = "Tap to edit the GPS coordinates.";

			var page = new SelectLocationPage(desc, OnPlaceLocationSelected, _atPlaceNow);
            ParentPage.Navigation.PushAsync(page);
		}

		#endregion

		protected void OnPlaceLocationSelected(ILocation location)
		{		    
			// The wizard must hold the location before the category step, because
			// PlaceCategorySelected copies it into the new place.
			wizard.PlaceLocationSelected(location);
			NextStep();
		}
	}
}
