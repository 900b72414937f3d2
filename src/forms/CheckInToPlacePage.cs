/*
 * A Xamarin.Forms page that either creates a check-in for a place or edits an existing
 * LocalCheckIn, depending on which constructor ran. Whether _checkIn is null picks the mode, and
 * LoadContent, OnAppearing, OnDisappearing and the buttons all branch on it. LoadContent builds a
 * scrolling form with a GPS view, the place, a comment editor, a date picker, a rating, images and
 * action buttons. OnAppearing starts location listening and OnDisappearing stops it. In edit mode,
 * leaving the page also saves when the comment passes the 40 check.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

using zalraRen.Core;

namespace zalraRen.forms
{
	public class CheckInToPlacePage : OLContentPage
	{
		/// <summary>
		/// Null means new-check-in mode; only the LocalCheckIn constructor sets it.
		/// </summary>
		protected LocalCheckIn _checkIn;
		protected IPlace _place;
		/// <summary>
		/// In edit mode this holds whatever c.Images returns; in new mode it starts empty.
		/// ImagesView receives this list.
		/// </summary>
		protected List<LocalImage> _images;
		protected Editor _commentEditor;
		protected RatingView _ratingView;
		protected GPSView _gpsView;
		/// <summary>
		/// Replaced by OnDateSelected and written to the check-in on save.
		/// </summary>
		protected DateTime _dateVisited;

		public CheckInToPlacePage(IPlace place, DateTime dateVisited)
		{
			Title = "Check-In";
			_place = place;
			_images = new List<LocalImage>(8);
			_dateVisited = dateVisited;
			LoadContent();
		}

		/// <summary>
		/// Uses the current time as the visit date.
		/// </summary>
		public CheckInToPlacePage(IPlace place) : this(place, DateTime.Now)
		{
		}

		/// <summary>
		/// Edit mode: the date, place and images come from the stored check-in.
		/// </summary>
		public CheckInToPlacePage(LocalCheckIn c)
		{
			Title = "Check-In";
			_checkIn = c;
			_dateVisited = _checkIn.When;
			_place = c.Place;
			_images = c.Images;
			LoadContent();
		}

        public void LoadContent()
        {
			StackLayout bodyStack = new StackLayout() {
				Padding = 5 
			};

			if (_checkIn != null)
			{
				_gpsView = new GPSView(this, OnLocationChanged, _checkIn);
			}
			else
			{
				_gpsView = new GPSView(this, OnLocationChanged);
			}
			bodyStack.Children.Add(_gpsView);

			StackLayout placeStack = null;
			// An existing check-in shows the place as a button that opens PlacePage; a new one
			// shows a plain blue label.
			if (_checkIn != null)
			{
				placeStack = new StackLayout
				{
					Children =
					{
						new Label {Text = "You checked-in to:"},
						new Button {Text = _place.Name, Command = new Command(OnPlaceTapped)}
					}
				};
			}
			else
			{
				placeStack =new StackLayout
				{
					Children =
					{
						new Label {Text = "You are checking-in to:"},
						new Label {Text = _place.Name, TextColor = Color.Blue}
					}
				};
			}
			bodyStack.Children.Add(placeStack);

			string commentStr = "";
			if (_checkIn != null)
			{
				commentStr = _checkIn.Comment;
			}
			_commentEditor = new OLEditor(commentStr);

            bodyStack.Children.Add(new Label {Text = "Enter a description of this place:"});
			bodyStack.Children.Add(new Frame {Padding = 5, Content = _commentEditor});

			OLDatePicker datePicker = new OLDatePicker(_dateVisited);
			datePicker.DateSelected += OnDateSelected;
			bodyStack.Children.Add(new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					new Label { Text = "Date Visited:", VerticalTextAlignment = TextAlignment.Center},
					datePicker
				}
			});

			// A new check-in starts at LocalCheckIn.DEFAULT_RATING; an existing one keeps its
			// stored rating.
			float ratingValue = LocalCheckIn.DEFAULT_RATING;
			if (_checkIn != null) ratingValue = _checkIn.Rating;
			_ratingView = new RatingView(ratingValue);

			bodyStack.Children.Add(new Label { Text = "Rating:"});
			bodyStack.Children.Add(_ratingView);

            bodyStack.Children.Add(new ImagesView(this, _images, FileUtil.GetTempPathClean()));

			// Edit mode gets Share and Save; new mode gets Check-In only.
			if (_checkIn != null)
			{
				bodyStack.Children.Add(new Button { Text = "Share", Command = new Command(OnShareTapped)});
				bodyStack.Children.Add(new Button { Text = "Save", Command = new Command(SaveTapped )});
			}
			else
			{
				bodyStack.Children.Add(new Button {Text = "Check-In", Command = new Command(CheckInTapped) });
			}

			Content = new ScrollView
			{
				Content = bodyStack
			};

        }

		protected override void OnAppearing()
		{	
			base.OnAppearing();
			// Focus only goes to the editor for a new check-in whose comment is still empty.
			if (_checkIn == null)
			{
				if (_commentEditor.Text == null || _commentEditor.Text.Length == 0)
				{
					_commentEditor.Focus();
				}
			}
			if (_gpsView != null)
			{
				_gpsView.StartListeningToLocation();
			}
		}

		protected void OnLocationChanged(ILocation newLocation)
		{
		}

		/// <summary>
		/// Dereferences _checkIn, so callers reach it only in edit mode. It copies location,
		/// comment, date and rounded rating onto the check-in, then saves it as unsynchronized.
		/// </summary>
		protected void SaveCheckIn ()
		{
			_checkIn.SetFromLocation(_gpsView.Location);
			_checkIn.Comment = _commentEditor.Text;
			_checkIn.When = _dateVisited;
			_checkIn.UserRating = _ratingView.ValueRounded;
			_checkIn.SaveAsUnsynchronized();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Leaving an edited check-in saves it automatically, but only if the comment passes
			// the 40 check; otherwise its fields are not written.
			if (_checkIn != null && StringUtil.IsValidString(_commentEditor.Text, 40))
			{
				SaveCheckIn();
			}          
			if (_gpsView != null)
			{
				_gpsView.StopListeningToLocation();
			}
		}

		/// <summary>
		/// On a failed check, an error is shown against the editor and the page stays open; on
		/// success it saves and pops.
		/// </summary>
		protected void SaveTapped ()
		{
			if (!StringUtil.IsValidString(_commentEditor.Text, 40))
			{
				string msg = string.Format("Please enter a comment with at least {0} characters", 40);
				ContentPageHelpers.ShowValidationErrorForView(this, msg, _commentEditor);
				return;
			}

			SaveCheckIn();
			Navigation.PopAsync();
		}

		protected void OnDateSelected(object sender, DateChangedEventArgs e)
		{
			_dateVisited = e.NewDate;
		}

		protected async void CheckInTapped()
		{
			string comment = _commentEditor.Text;
			if (!StringUtil.IsValidString(comment, 40))
			{
				string msg = string.Format("Please enter a comment with at least {0} characters", 40);
				ContentPageHelpers.ShowValidationErrorForView(this, msg, _commentEditor);
			}
			else if (await _gpsView.ValidatePosition())
			{
				// Runs only when the comment passes and ValidatePosition returns true; if the
				// position fails, the page stays as it is.
				LocalCheckIn checkIn = new LocalCheckIn(_gpsView.Location, comment, _place, _images, _dateVisited, _ratingView.ValueRounded);
				checkIn.SaveAsUnsynchronized();

				if (!_place.IsLocal)
				{
					//They checked-in to an offical place, prompt for place corrections
					if (checkIn.When.Date == DateTime.Today)
					{
                        PlaceCorrectionsPage correctionsPage = PlaceCorrectionsPage.Create(_place, checkIn);
						await Navigation.PopToRootAsync();
						await HomePage.theHomePage.Navigation.PushAsync(correctionsPage);
						HomePage.theHomePage.DisplayAlert("", "Help us improve our place database!  Check that the place is up to date!", "OK").Forget();
					}
					else
					{

						// A past-dated check-in to a non-local place gets a thank-you alert
						// instead.
						await Navigation.PopToRootAsync();
						await HomePage.theHomePage.DisplayAlert("Thank You!", "Thanks for sharing checking in!  Please note: it may take up to 2 weeks before your check-in shows up on other devices.", "OK");
					}
				}
				else
				{
					// For local places the pop to root is not awaited.
					Navigation.PopToRootAsync().Forget();
				}
			}
		}

		protected void OnPlaceTapped()
		{
			Navigation.PushAsync(new PlacePage(_place));
		}

		protected void OnShareTapped()
		{
			EmailService.SharePlaceOnEmail(_place);
		}
	}
}
