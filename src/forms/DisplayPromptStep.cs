using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
    /// <summary>
    /// DisplayPromptStep can be added to the wizard by category templates to display a message to the user (like a warning about
    /// making a specific kind of place
    /// </summary>
    public class DisplayPromptStep : CreatePlaceWizardStep
    {
		protected string _message;
		public string Message { get { return _message; } }

		public DisplayPromptStep(CreatePlaceWizard wizard, int index, string message)
		: base(wizard, index)
		{
			_message = message;
		}

		#region CreatePlaceWizardStep

		public override void BeginThisStep()
		{
			// Uses the step's message; Title and Description must be set before LoadPage reads
			// them.
			var page = new DisplayPromptPage(this);

            page.Title = "Attention!";
            page.Description = "Attention";
			page.LoadPage();

			ParentPage.Navigation.PushAsync(page);
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Handles the Continue action.
		/// </summary>
		protected void OnContinue()
		{
			// Same as the base Next; the page's Next button moves on through SaveData instead.
			NextStep();
		}

		#endregion
}
}
