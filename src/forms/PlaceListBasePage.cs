/*
 * A base page listing places near the current location, with a GPSView as the list header that
 * reports location changes. On a real move, PopulateTable fills _places and Reload rebinds the
 * list, showing a single no-places row when it is empty. Subclasses fill the table and handle taps
 * through OnPlaceTapped. The constructor sets no Content, so LoadContent must be called to build
 * the page. Location listening runs only between OnAppearing and OnDisappearing.
 */
using System.Collections.Generic;

using Xamarin.Forms;

using zalraRen.Core;

namespace zalraRen.forms
{
    /// <summary>
    /// This placeholder row has only Name, so a PlaceListCell fills just its name label. It is not
    /// an IPlace, so selecting it does nothing.
    /// </summary>
    public class PlaceListNoPlacesFoundItem
    {
        public PlaceListNoPlacesFoundItem() { }
        public string Name { get { return "No Places Found"; } }
    }

    /// <summary>
    /// Lays out a category icon beside the name, with distance and bearing below the name, all
    /// filled by bindings to the row item's property paths.
    /// </summary>
    public class PlaceListCell : ViewCell
    {

        public PlaceListCell()
        {
            // Create layout
            var stackLayout = new StackLayout();
            stackLayout.Orientation = StackOrientation.Horizontal;

            // Create views
            var nameLabel = new Label { TextColor = ColorScheme.ListViewItemTextColor, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation, VerticalTextAlignment = TextAlignment.End };
            var distanceLabel = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Start };
            var categoryImage = new Image { };

            nameLabel.FontSize = Device.GetNamedSize(NamedSize.Large, nameLabel);
            distanceLabel.FontSize = Device.GetNamedSize(NamedSize.Small, distanceLabel);

            // Layout
            nameLabel.SetBinding(Label.TextProperty, "Name");
            nameLabel.TextColor = ColorScheme.ListViewItemTextColor;
            distanceLabel.SetBinding(Label.TextProperty, "DistanceAndBearingFromCurrentLocationString");

            categoryImage.SetBinding(Image.SourceProperty, "PlaceCategory.IconImageSource");

            var labelContainerStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0 };
            labelContainerStackLayout.Orientation = StackOrientation.Vertical;
            labelContainerStackLayout.Children.Add(nameLabel);
            labelContainerStackLayout.Children.Add(distanceLabel);

            stackLayout.Children.Add(categoryImage);
            stackLayout.Children.Add(labelContainerStackLayout);

            View = stackLayout;
        }
    }


    public class PlaceListBasePage : OLContentPage
    {
        protected ListView _listView;
        protected Location _location;
        protected GPSView _gpsView;
        protected List<IPlace> _places;
        protected List<PlaceListNoPlacesFoundItem> _noPlacesFoundSource;
        protected Label _filterPromptLabel;

        public PlaceListBasePage()
        {
            _places = new List<IPlace>(10);
            _noPlacesFoundSource = new List<PlaceListNoPlacesFoundItem> { new PlaceListNoPlacesFoundItem() };

            _listView = new ListView();
            _listView.ItemSelected += OnSelectedItemChanged;

            ServiceLocator.theLocator.AutoUpdateLocation = true;
            _gpsView = new GPSView(this, OnLocationChanged);


            _listView.ItemTemplate = new DataTemplate(typeof(PlaceListCell));
            _listView.RowHeight = 50;

            _listView.Header = _gpsView;
        }

        public void Reload()
        {

            // Clearing ItemsSource first makes the list take the new source even when it is the
            // same _places instance, so changed contents are shown.
            _listView.ItemsSource = null;
            if (_places.Count > 0)
            {
                _listView.ItemsSource = _places;
            } else
            {
                _listView.ItemsSource = _noPlacesFoundSource;
            }
        }

        public void LoadContent()
        {
            // Binds _places directly, so an empty first result shows no rows; only Reload uses the
            // placeholder.
            PopulateTable();
            _listView.ItemsSource = _places;

            // Hidden by default and input-transparent, so when shown it overlays the list without
            // blocking taps.
            _filterPromptLabel = new Label { Text = "PLACE FILTER APPLIED", HorizontalTextAlignment = TextAlignment.Center, FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.Red, Opacity = 0.33f, InputTransparent = true };
            _filterPromptLabel.IsVisible = false;

            RelativeLayout relativeLayout = new RelativeLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            relativeLayout.Children.Add(_listView,
                            xConstraint: Constraint.RelativeToParent((RelativeLayout parent) => { return 0; }),
                            yConstraint: Constraint.RelativeToParent((RelativeLayout parent) => { return 0; }),
                            widthConstraint: Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Width; }),
                            heightConstraint: Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Height; }));
            // Placed 45 units above the parent's bottom with a height of 30, leaving 15 units
            // below it.
            relativeLayout.Children.Add(_filterPromptLabel,
                            xConstraint: Constraint.RelativeToParent((RelativeLayout parent) => { return 0; }),
                            yConstraint: Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Height - 45; }),
                            widthConstraint: Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Width; }),
                            heightConstraint: Constraint.RelativeToParent((RelativeLayout parent) => { return 30; }));

            this.Content = relativeLayout;
        }

        public virtual void OnPlaceTapped(IPlace place)
        {
            
        }

        /// <summary>
        /// The base version records the GPS location the table was built for. An override that
        /// skips the base call leaves _location null, so every location change repopulates.
        /// </summary>
        public virtual void PopulateTable()
        {
            _location = _gpsView.Location;
        }

		protected void RepopulateTableIfLocationChanged()
		{
			// Starting at float.MaxValue makes a missing current or previous location count as
			// moved, forcing a repopulate. Otherwise only a distance above 0.25 rebuilds the
			// table; equal locations give 0 and nothing happens.
			double metersChanged = float.MaxValue;
			if (_gpsView.Location != null && this._location != null)
			{
				metersChanged = Location.DistanceBetween(_gpsView.Location, _location);
			}

			if (metersChanged > 0.25)
			{
				PopulateTable();
				Reload();
			}
		}
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_gpsView != null)
            {
                _gpsView.StartListeningToLocation();
            }


        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_gpsView != null)
            {
                _gpsView.StopListeningToLocation();
            }


        }

        protected void OnLocationChanged(ILocation newLocation)
        { 
            RepopulateTableIfLocationChanged();
        }

        public void OnSelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return; //ItemSelected is called on deselection, which results in SelectedItem being set to null
            }

            var place = e.SelectedItem as IPlace;
            // Clearing the selection raises ItemSelected again with null, which the check above
            // returns from. It also lets the same row be tapped again.
            _listView.SelectedItem = null;

            if( place != null)
            {
                OnPlaceTapped(place);
            }

        }

    }
}
