/*
 * Lets the user report a place as a duplicate of a nearby one. The page gathers places within a
 * radius of 100 around the reported place, drops the place itself and sorts the rest nearest
 * first. Each remaining place is wrapped in a row model that pairs it with the reported place, so
 * the list can show a name plus distance and bearing. Choosing a row asks for confirmation, files
 * the duplicate issue and returns to the parent page.
 */
using System;
using Xamarin.Forms;
using zalraRen.Core;
using System.Collections.Generic;
using System.Linq;

namespace zalraRen.forms
{

    /// <summary>
    /// Read-only row model: both places are fixed at construction, and WhereString is computed anew
    /// on each read.
    /// </summary>
    public class DuplicatePlaceModelView
    {
        protected IPlace _referencePlace;
        protected IPlace _duplicatePlace;
        public DuplicatePlaceModelView(IPlace refPlace, IPlace dupPlace)
        {
            this._referencePlace = refPlace;
            this._duplicatePlace = dupPlace;
        }

        public string Name
        {
            get { return this._duplicatePlace.Name; }
        }

        public string WhereString
        {
            // Gives the distance text, then the bearing text, joined by one space, both measured
            // from the reference place to the candidate.
            get { return Location.DistanceBetweenLocationsString(this._referencePlace, this._duplicatePlace) + " " + Location.BearingStringBetweenLocations(this._referencePlace, this._duplicatePlace); }
        }

        public IPlace DuplicatePlace
        {
            get { return this._duplicatePlace; }
        }

        public IPlace ReferencePlace
        {
            get { return this._referencePlace; }
        }

    }


    public class ReportProblemDuplicatePage : OLContentPage
    {
        protected OLContentPage _parentPage;
        protected IPlace _place = null;
        protected List<DuplicatePlaceModelView> _nearbyPlaces;
        protected ListView _listView;


        public ReportProblemDuplicatePage(OLContentPage parentPage, IPlace place)
        {
            this.Title = "Duplicate Place";
            this._parentPage = parentPage;
            this._place = place;


            IEnumerable<IPlace> places = PlaceHelper.thePlaceHelper.GetPlacesInRadius(this._place.Latitude, place.Longitude, 100);
            // Removing the reported place stops it being offered as its own duplicate. ToList
            // materializes each step, so the query is not re-run against the helper.
            places = places.Where(p => !p.IsEqualToPlace(place)).ToList();
            places = places.OrderBy(p => Location.DistanceBetween(this._place,p)).ToList();

            this._nearbyPlaces = places.Select(i => new DuplicatePlaceModelView(place, i)).ToList();


            this._listView = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)) };
            // The bindings use the property names on DuplicatePlaceModelView, so renaming those
            // properties would leave the cells blank without any error.
            this._listView.ItemTemplate.SetBinding(TextCell.TextProperty, "Name");
            this._listView.ItemTemplate.SetBinding(TextCell.DetailProperty, "WhereString");
            this._listView.ItemTemplate.SetValue(TextCell.TextColorProperty, ColorScheme.ListViewItemTextColor);

            this._listView.ItemSelected += OnItemSelected;
            this._listView.ItemsSource = this._nearbyPlaces;


            this._listView.Header = new StackLayout { Children = { new Label { Text = "Select the place that '" + place.Name + "' is a duplicate of:", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, FontSize = 20, FontAttributes = FontAttributes.Bold } } };
            this.Content = new StackLayout { Children = { this._listView } };
          }


        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises ItemSelected again with null, which this guard
            // ignores. Clearing it also lets the same row be tapped again.
            if (e.SelectedItem == null)
                return;
            this._listView.SelectedItem = null;
            var item = e.SelectedItem as DuplicatePlaceModelView;
            this.ConfirmPlace(item.DuplicatePlace);
        }


        protected async void ConfirmPlace(IPlace duplicate)
        {
            var prompt = "Report '" + this._place.Name + "' as a duplicate of '" + duplicate.Name + "'?";
            var response = await this.DisplayAlert("", prompt, "OK", "CANCEL");

            if (response)
            {
                this.ReportPlaceDuplicate(duplicate);
                this.Finish();
            }

        }


        protected void ReportPlaceDuplicate( IPlace duplicate)
        {
            LocalIssue.CreateNewPlaceDuplicateIssue(this._place, duplicate);
        }

        protected void Finish()
        {
            ReportProblemMainPage.Finish(this, this._parentPage);
        }


    }

}
