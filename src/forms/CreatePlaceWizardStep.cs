/*
 * Base for one step of the place-creation wizard. Each step keeps its wizard and position, and
 * reads shared state such as the place, parent page and step count through the wizard.
 */
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
	public abstract class CreatePlaceWizardStep
	{
		protected CreatePlaceWizard wizard;
		protected int index;

		public abstract void BeginThisStep();

		public CreatePlaceWizard Wizard
		{
			get
			{
				return wizard;
			}
		}

		public CreatePlaceWizardStep(CreatePlaceWizard wizard, int index)
		{
			this.wizard = wizard;
			this.index = index;
		}

		public int StepIndex
		{
			get
			{
				return index;
			}
		}

		public int TotalSteps
		{
			get
			{
				return wizard.TotalSteps;
			}
		}

		public ContentPage ParentPage
		{
			get
			{
				return wizard.ParentPage;
			}
		}

		public LocalPlace Place
		{
			get
			{
				return wizard.Place;
			}
		}

		public void NextStep()
		{
			// The step passes itself, so the wizard can tell which step finished.
			wizard.StepFinished(this);
		}
	}
}
