/*
 * Opens the place wizard with an intro page that shows the entry criteria and a single Help
 * action. The Next button added by the base page's LoadPage advances the wizard through this
 * step's NextStep. Help pushes the criteria page on top without advancing, so going back returns
 * to this intro.
 */
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
    /// <summary>
    /// Introduces the user to the first step and gives them some links to required reading. This step can be skipped
    /// quickly by tapping the next button 
    /// </summary>
    public class InitialStep : CreatePlaceWizardStep
    {
        
        public InitialStep(CreatePlaceWizard wizard, int index)
        : base(wizard, index)
        {
        }

        #region CreatePlaceWizardStep

        public override void BeginThisStep()
        {
            var s = "Before you add a new place make sure that it meets our criteria for entry. If you " +
                    "aren't sure, click the 'help' button. All new places are moderated and if your " +
                    "place fails to meet the criteria it will be deleted without further notice. Do not " +
                    "add illegal camp sites, or places that would not be of interest to the majority of " +
                    "overlanders. zalraRen is a free app run by volunteers, please help save our time and data " +
                    "transfer fees by keeping our database clean.";

            var page = new DisplayActionsPage(this,
                s,
                new[] { "Help" },
                OnAction);

            page.Title = "Add Place";
            page.Description = "Add new place";

            page.LoadPage();

            ParentPage.Navigation.PushAsync(page);
        }

        #endregion

        /// <summary>
        /// Compares the action against the button labels given to DisplayActionsPage; any other
        /// label does nothing.
        /// </summary>
        protected void OnAction(string action)
        {
            if (action == "Help")
            {
                ParentPage.Navigation.PushAsync(new NewPlaceCriteriaPage());
            }
        }
    }
}
