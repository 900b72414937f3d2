using Xamarin.Forms;
using zalraRen.Core;
using System.Collections.Generic;


namespace zalraRen.forms
{
	/// <summary>
	/// AddImagesStep provides the UI for the user to add images to a new place
	/// </summary>
	public class AddImagesStep : CreatePlaceWizardStep
	{
		/// <summary>
		/// The wizard's own list is passed on, not a copy, so the photo page edits it directly.
		/// </summary>
		public List<LocalImage> Images { get { return wizard.Images; } }
    

		public AddImagesStep(CreatePlaceWizard wizard, int index)
		: base(wizard, index)
		{
		}

		#region CreatePlaceWizardStep

		public override void BeginThisStep()
		{
            var page = new CreatePlaceWizardPageAddPhotos(this);
            page.LoadPage();

			ParentPage.Navigation.PushAsync(page);
		}

		#endregion
	}
}
