/*
 * Lets the user choose which place categories a place filter permits. It starts from the filter's
 * current choices and writes the new choice back when the page is left.
 */
using System;
using zalraRen.Core;
using System.Linq;

namespace zalraRen.forms
{
    public class FilterPlaceCategoryPage : SelectMultipleBasePage<PlaceCategory>
    {
        protected Action<PlaceFilter> _applyAction = null;
        protected PlaceFilter _filter = null;


        public FilterPlaceCategoryPage(Action<PlaceFilter> action, PlaceFilter filter) : base(PlaceCategory.PlaceCategories.ToList())
		{
            this.Title = "Category Filter";
            this._applyAction = action;
            this._filter = filter;
            // A null filter leaves every category unselected.
            foreach (var itemWrapper in WrappedItems)
            {
                if (this._filter != null && this._filter.IsPermittedCategory(itemWrapper.Item))
                {
                    itemWrapper.IsSelected = true;
                }
            }
		}



		protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This runs on any exit, including back navigation. The action still runs when the
            // filter is null and then receives null.
            var selectedItems = this.GetSelection();

            if (this._filter != null){
                this._filter.SetPermittedCategories(selectedItems);
            }
            if (this._applyAction != null){
                this._applyAction(this._filter);    
            }

        }
    }
}
