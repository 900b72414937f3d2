using Xamarin.Forms;
using zalraRen.Core;
using Newtonsoft.Json.Linq;

namespace zalraRen.forms
{
	/// <summary>
	/// EnterPropertyStep is a general form for creating steps that prompt the user for input for PropertyDefs.
    /// It can prompt for strings and numbers as defined in the property defs.
	/// </summary>
	public class EnterPropertyStep : CreatePlaceWizardStep
	{
		protected PropertyDef propDef;
		public PropertyDef PropertyDef { get { return propDef; } }

		public EnterPropertyStep(PropertyDef propDef, CreatePlaceWizard wizard, int index)
		: base(wizard, index)
		{
			// One step per shown def; the def decides the input page type.
			this.propDef = propDef;
		}

		#region CreatePlaceWizardStep

		public override void BeginThisStep()
		{
			// A single page type handles every input kind, chosen inside the page by the def's
			// Input.
			CreatePlaceWizardPage page = new CreatePlaceWizardPagePropertyDef(this);
            page.LoadPage();

			ParentPage.Navigation.PushAsync(page);
		}

		#endregion

	}
}
