using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
    /// <summary>
    /// RatePlaceStep provides the UI for the user to rate new place using the RatingView.
    /// </summary>
    public class RatePlaceStep : CreatePlaceWizardStep
    {

        public RatePlaceStep(CreatePlaceWizard wizard, int index)
           : base(wizard, index)
        {
        }

        #region CreatePlaceWizardStep

        public override void BeginThisStep()
        {
            var page = new CreatePlaceWizardPageRatePlace(this);
            page.LoadPage();

            ParentPage.Navigation.PushAsync(page);
        }

        #endregion
    }
}
