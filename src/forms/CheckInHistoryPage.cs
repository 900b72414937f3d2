/*
 * Shows the locally stored check-ins in a list that is read 20 at a time, with a footer that
 * offers Load More, reports an empty list, or asks to pull missing check-ins from the server.
 * CheckInHistoryPage builds a CheckInCellModelView for each LocalCheckIn, and each row model
 * refers back to the page so that a CheckInCell's Delete action can call DeleteElementTapped. The
 * read position is kept in _queryOffset: Load More raises it, each delete lowers it and a reload
 * resets it. A server sync shows a dimmed overlay with a spinner, and on success the list is
 * rebuilt from the start on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using zalraRen.Core;

namespace zalraRen.forms
{

	public class CheckInCell : TextCell
	{

        public CheckInCell() : base()
        {
 
        }

        /// <summary>
        /// A cell's binding context can change, so its actions are set again each time. Synced
        /// check-ins lose all context actions, and unsynced ones get a single Delete item.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var cellModel = BindingContext as CheckInCellModelView;
            if (cellModel != null)
            {
                var checkIn = cellModel.CheckIn;
                if (checkIn != null)
                {
                    if (checkIn.SynchronizedToServer )
                    {
                        if (ContextActions != null)
                        {
                            this.ContextActions.Clear();
                        }
                    }
                    else 
                    {
                        // The item is added only when there are no actions yet, so a rebinding
                        // does not add a second Delete item.
                        if (ContextActions == null || ContextActions.Count == 0)
                        {
                            var deleteAction = new MenuItem { Text = "Delete", IsDestructive = true };
                            // Binding "." makes the command parameter the cell's current binding
                            // context. The handler then acts on the row the cell shows when it is
                            // clicked, not on the row it showed when the item was made.
                            deleteAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                            deleteAction.Clicked += (sender, e) =>
                            {
                                var menuItem = ((MenuItem)sender);
                                var itemView = menuItem.CommandParameter as CheckInCellModelView;
                                Console.WriteLine("Delete Context Action clicked: " + (menuItem.CommandParameter));
                                // The confirmation and the deletion are left to the page that
                                // created the row model.
                                itemView.ParentPage.DeleteElementTapped(itemView);
                            };
                            this.ContextActions.Add(deleteAction);
                        }
                    }
                }
            }
        
        }
	}

    public class CheckInCellModelView
    {

        /// <summary>
        /// Holds the creating page through ContentPageWeakRef; the constructor assigns the
        /// CheckInHistoryPage to it directly.
        /// </summary>
        protected ContentPageWeakRef _parentPage;
        protected LocalCheckIn _checkIn;

        public 
        CheckInCellModelView(CheckInHistoryPage parentPage, LocalCheckIn checkIn)
        {
            _parentPage = parentPage;
            _checkIn = checkIn;
        }

        /// <summary>
        /// Null when the check-in has no place; the pages drop such rows.
        /// </summary>
        public string Name
        {
            get
            {
                if (_checkIn.Place == null)
                {
                    return null;
                }
                return _checkIn.Place.Name;
            }
        }

        public string WhenString
        {
            get
            {
                return _checkIn.WhenString;
            }
        }

        public CheckInHistoryPage ParentPage
        {
            get
            {
                // The as cast gives null if the referenced page is not a CheckInHistoryPage.
                return _parentPage.Page as CheckInHistoryPage;
            }
        }

        public LocalCheckIn CheckIn
        {
            get
            {
                return _checkIn;
            }
        }
    }

	public class CheckInHistoryPage : OLContentPage
	{
        /// <summary>
        /// The number of stored rows read at a time. It is also the step of _queryOffset and the
        /// count that decides whether Load More appears.
        /// </summary>
        private const int PAGE_COUNT = 20;


        protected ListView _listView;

        protected ObservableCollection<CheckInCellModelView> _checkIns;
        public ObservableCollection<CheckInCellModelView> CheckIns
        {
            get
            {
                return _checkIns;
            }
        }

        /// <summary>
        /// The number of stored check-ins to skip on the next read. After two Load More taps it is
        /// 40, and each delete takes one off.
        /// </summary>
        protected int _queryOffset;

        /// <summary>
        /// Set while a server sync runs, so confirming again does not start a second one.
        /// </summary>
        protected bool _synchronizingCheckIns;

        protected ActivityIndicator _activityIndicator;
        protected StackLayout _activityLayout;

        public CheckInHistoryPage()
        {
            Title = "Check-In History";

            _queryOffset = 0;


            // Pages leave out rows with no place name, so fewer than 20 rows may show; Load More
            // still appears when the page read was full.
            _checkIns = new ObservableCollection<CheckInCellModelView>(GetNextPage());

            _listView = new ListView();

            // Each row shows Name as its text and WhenString as its detail, with the text color
            // taken from ColorScheme.
            _listView.ItemTemplate = new DataTemplate(typeof(CheckInCell));
            _listView.ItemTemplate.SetBinding(TextCell.TextProperty, "Name");
            _listView.ItemTemplate.SetValue(TextCell.TextColorProperty, ColorScheme.ListViewItemTextColor);
            _listView.ItemTemplate.SetBinding(TextCell.DetailProperty, "WhenString");

            _listView.ItemSelected += OnItemSelected;
            _listView.ItemsSource = _checkIns;

            // Runs after _checkIns is filled, because the footer choice checks whether the list is
            // empty.
            SetupListViewFooter();


            _activityIndicator = new ActivityIndicator { 
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                IsRunning = false,
            };

            // The AbsoluteLayout stacks the overlay on top of the list. Both children get
            // proportional bounds (0,0,1,1), so each fills the page.
            AbsoluteLayout holder = new AbsoluteLayout();
            var listLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                        _listView,
                    }
                };
            AbsoluteLayout.SetLayoutFlags(listLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(listLayout, new Rectangle(0, 0, 1, 1));

            // The half-transparent black background dims the list while the spinner runs.
            _activityLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    _activityIndicator,


                },
                BackgroundColor=Color.FromRgba(0,0,0,0.5),
            };

            _activityLayout.IsVisible = false;
            
            AbsoluteLayout.SetLayoutFlags(_activityLayout,AbsoluteLayoutFlags.All);

           
            AbsoluteLayout.SetLayoutBounds(_activityLayout, new Rectangle(0,0,1,1));
            
            
            holder.Children.Add(listLayout);
            // Added after the list so it is drawn on top of it.
            holder.Children.Add(_activityLayout);

            this.Content = holder;


        }

        /// <summary>
        /// The footer is chosen by a fresh read at the current offset. A full read of 20 raw rows,
        /// counted before nameless rows are left out, shows Load More and the sync button.
        /// Otherwise an empty list shows "No Check-Ins Found" with the button, and any other case
        /// shows the button alone.
        /// </summary>
        protected void SetupListViewFooter()
        {
            var missingCheckinsButton = new Button
            {
                Text = "Missing Check-Ins?",
                Command = new Command(OnMissingCheckInsTapped)
            };
            if (LocalCheckIn.GetLocalCheckInPage(PAGE_COUNT, _queryOffset).Count() == PAGE_COUNT)
            {
                this._listView.Footer = new StackLayout
                {
                    Children = {
                        new Button
                        {
                            Text = "Load More",
                            Command = new Command(OnLoadMoreTapped)
                        },

                    missingCheckinsButton
                    }
                };
            }
            else if (_checkIns.Count == 0)
            {
                this._listView.Footer = new StackLayout
                {
                    Children = {
                        new Label {
                            Text = "No Check-Ins Found",
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = 24,
                            FontAttributes = FontAttributes.Bold

                        },

                    missingCheckinsButton
                    }
                };

            }
            else
            {
                this._listView.Footer = missingCheckinsButton;
            }

 
        }

        /// <summary>
        /// A sync starts only after the user confirms and only when none is already running.
        /// </summary>
        protected async void OnMissingCheckInsTapped()
        {
            var result = await DisplayAlert("Missing Check-Ins?", "If you are missing some check-ins, we can try to synchronize them from the server.  Would you like to continue?",
                               "OK", "Cancel");
            if (result)
            {
                if (!_synchronizingCheckIns)
                {
                    SyncCheckinsButtonTapped();
                }
            }
        }
        protected void SyncCheckinsButtonTapped()
        {

            // When not logged in, the page prompts for a login and returns before any busy state
            // is shown.
            if (!Network.theNetwork.LoggedIn)
            {
                Synchronizer.PromptToLogin(this);
                return;
            }
        
            _synchronizingCheckIns = true;
            _activityLayout.IsVisible = true;
            
            _activityIndicator.IsVisible = true;
            _activityIndicator.IsRunning = true;
            
            // All flag and UI updates in the callback are marshalled to the main thread with
            // Device.BeginInvokeOnMainThread.
            ObjectSynchronizer.theSynchronizer.SynchronizeCheckInsFromServer((JsonHttpResponse obj) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The flag and the overlay are cleared before the result is checked, so
                    // another sync can start after either outcome.
                    _synchronizingCheckIns = false;
                    _activityLayout.IsVisible = false;
                    
                    _activityIndicator.IsVisible = false;
                    _activityIndicator.IsRunning = false;
                    
                    if (obj.success)
                    {
                        DisplayAlert("", "We have finished synchronizing your check-ins from the server", "OK");
                        // After a successful sync the list is rebuilt from offset zero so new rows
                        // appear in order. Like the first load, this leaves out rows with no name.
                        ReloadCheckIns();

                    }
                    else
                    {
                        DisplayAlert("", "There was an error synchronizing your check-ins from the server.  Make sure you are connected to the internet and try again.", "OK");

                    }

                });

            });

        }

        /// <summary>
        /// Resets to the first page and replaces the rows. It then chooses the footer again,
        /// because the number of stored rows may have changed.
        /// </summary>
        protected void ReloadCheckIns()
        {
            _queryOffset = 0;
            _checkIns.Clear();

            foreach (var cellModel in GetNextPage())
            {
                _checkIns.Add(cellModel);
            }

            SetupListViewFooter();

        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            // Setting SelectedItem to null below raises ItemSelected again with a null item; this
            // return ignores that second event.
            if (e.SelectedItem == null)
            {
                return;
            }

            // Clearing the selection lets the same row be tapped again and still fire the event.
            _listView.SelectedItem = null;

            var cellModel = e.SelectedItem as CheckInCellModelView;

            Navigation.PushAsync(new CheckInToPlacePage(cellModel.CheckIn)); 
        }

        /// <summary>
        /// The store is read when this is called, using the current _queryOffset. The projection
        /// and the name filter run as the caller enumerates the result.
        /// </summary>
        protected IEnumerable<CheckInCellModelView> GetNextPage()
        {
         
            // Check-ins whose place can't be found have no name and are left out.
            return LocalCheckIn.GetLocalCheckInPage(PAGE_COUNT, _queryOffset).Select(i => new CheckInCellModelView(this, i)).Where(c => c.Name != null);

        }

        protected void OnLoadMoreTapped()
        {
            // For example, an offset of 0 becomes 20, and the rows read from position 20 are
            // appended below the ones already shown.
            _queryOffset += PAGE_COUNT;

            IEnumerable<CheckInCellModelView> newPage = GetNextPage();


            foreach (var cellModel in newPage)
            {
                _checkIns.Add(cellModel); 
            }


        }

        /// <summary>
        /// Only unsynced check-ins are deleted, and only after confirmation. The sync state is
        /// checked again after the await, because the alert waits on the user.
        /// </summary>
        public async void DeleteElementTapped(CheckInCellModelView item)
        {
            if (item.CheckIn.SynchronizedToServer == false)
            {
         
                var messageString = string.Format("Are you sure you want to delete the check-in to '{0}'?",  item.Name);
                var result = await DisplayAlert("", messageString, "OK", "CANCEL");
                if (result)
                {
                    if (item.CheckIn.SynchronizedToServer == false)
                    {
                        // With rows 0–39 shown and an offset of 20, a delete makes the offset 19.
                        // The next Load More then reads from 39, which is the row that was at 40.
                        item.CheckIn.Delete();
                        // The rows after it move up one, and so does the offset of the next page.
                        _queryOffset--;
                        _checkIns.Remove(item);
                    }
                }

            }
        }

    }
}
