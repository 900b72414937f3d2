using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
    /// <summary>
    /// Gives the user a chance to select the category of place they want to create.
    /// </summary>
    public class SelectCategoryStep : CreatePlaceWizardStep
    {
        
        public SelectCategoryStep(CreatePlaceWizard wizard, int index)
        : base(wizard, index)
        {
        }

        #region CreatePlaceWizardStep

        public override void BeginThisStep()
        {
            //category
            var page = new SelectPlaceCategoryPage(OnPlaceCategorySelected);
            ParentPage.Navigation.PushAsync(page);
        }

        #endregion

        protected void OnPlaceCategorySelected(PlaceCategory category)
        {
            // Called first because this rebuilds the steps after this one; NextStep then enters
            // the new list.
            wizard.PlaceCategorySelected(category);
            NextStep();
        }
    }
}
