/*
 * Shows the place-category selection page under the title Categories, passing null to its base
 * constructor.
 */
namespace zalraRen.forms
{
	public class CategoryLegendPage : SelectPlaceCategoryPage
	{
		#region Constructors
		public CategoryLegendPage() : base( null )
		{
			Title = "Categories";
		}
		#endregion Constructors
	}
}
