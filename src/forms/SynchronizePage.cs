/*
 * Shows the status of two synchronizers, one for the place database and one for the user's own
 * objects, along with an auto-synchronize switch stored in device preferences and a Refresh
 * button. OnAppearing subscribes to both singletons' StatusChanged events and OnDisappearing
 * unsubscribes, so status events reach the page only while it is shown. Each handler switches to
 * the main thread, may show a login, download or upload prompt, and then refreshes the labels.
 * Static flags keep a second prompt of the same kind from opening while one is waiting on any
 * instance. An instance flag limits the download prompt to once per page.
 */
using System;

using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
	public class SynchronizePage : OLContentPage
	{
        protected Switch _autoSynchSwitch;
        protected Label _placeDBStatus;
        protected Label _placeDBInfo;
        protected Label _objectStatus;
        protected Label _objectInfo;
    
        /// <summary>
        /// Set when the download prompt is first shown; only the constructor clears it, so each
        /// page instance asks about a new place database at most once.
        /// </summary>
        protected bool _promptedToDownloadDatabase;
        /// <summary>
        /// Static, so shared by every SynchronizePage instance; true only while the download dialog
        /// is awaiting an answer.
        /// </summary>
        protected static bool _promptingToDownloadNewDatabase;
        /// <summary>
        /// Static, like the download flag; true only while the upload dialog is open.
        /// </summary>
        protected static bool _promptingToSynchronizeObjects;

		public SynchronizePage()
		{
            Title = "Synchronize";
            _promptedToDownloadDatabase = false;

            DevicePreferences prefs = DevicePreferences.thePreferences;

            _autoSynchSwitch = new Switch {
                IsToggled = prefs.AutoSynchronize
            };
            _autoSynchSwitch.Toggled += OnAutoSynchronizeChanged;

            _placeDBStatus = new Label{
                Text = PlaceDatabaseSynchronizer.theSynchronizer.StatusString
            };
            _placeDBInfo = new Label {
                Text = PlaceDatabaseSynchronizer.theSynchronizer.GetDatabaseInfoString(),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The initial text is overwritten by RefreshStatus as soon as the page appears.
            _objectStatus = new Label {
                Text = PlaceDatabaseSynchronizer.theSynchronizer.StatusString
            };
            _objectInfo = new Label {
                Text = PlaceDatabaseSynchronizer.theSynchronizer.GetDatabaseInfoString(),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            
            _objectInfo.FontSize = Device.GetNamedSize(NamedSize.Small,_objectInfo);
            _placeDBInfo.FontSize = Device.GetNamedSize(NamedSize.Small, _objectInfo);
            
			ScrollView sv = new ScrollView ();
            StackLayout sl = new StackLayout();
            sl.Children.Add(new Frame() {
                Padding = 5,
                Content = new StackLayout() {
                    Orientation=StackOrientation.Horizontal,
                    Children = {
                        new Label{ Text=Localizer.GetString("prefs.autosync"),VerticalTextAlignment=TextAlignment.Center,VerticalOptions=LayoutOptions.CenterAndExpand },
                        _autoSynchSwitch,
                        new Button() {
                            Text = "Refresh",Command = new Command(RefreshButtonTapped),
                            HorizontalOptions = LayoutOptions.EndAndExpand
                        }
                    }
                }
            });

            sl.Children.Add(new Label {
                Text = "Place Database",
                BackgroundColor = ColorScheme.HeaderBackgroundColor,
            });

            sl.Children.Add(new Frame() {
                Padding = 5,
                Content = new StackLayout() {
                    Orientation=StackOrientation.Vertical,
                    Children = {
                        new StackLayout() {
                            Orientation=StackOrientation.Horizontal,
                            Children = {
                                new Label{ Text="Status:",VerticalTextAlignment=TextAlignment.Center,VerticalOptions=LayoutOptions.CenterAndExpand },
                                _placeDBStatus
                            }
                        },
                        _placeDBInfo
                    }
                }
            });

            sl.Children.Add(new Label {
                Text = "My Data",
                BackgroundColor = ColorScheme.HeaderBackgroundColor,
            });

            sl.Children.Add(new Frame() {
                Padding = 5,
                Content = new StackLayout() {
                    Orientation=StackOrientation.Vertical,
                    Children = {
                        new StackLayout() {
                            Orientation=StackOrientation.Horizontal,
                            Children = {
                                new Label{ Text="Status:",VerticalTextAlignment=TextAlignment.Center,VerticalOptions=LayoutOptions.CenterAndExpand },
                                _objectStatus
                            }
                        },
                        _objectInfo
                    }
                }
            });

            sv.Content = sl;

            Content = sv;
		}

        /// <summary>
        /// The preference is written right away; OnAppearing reads it back so the switch reflects
        /// changes made elsewhere.
        /// </summary>
        public void OnAutoSynchronizeChanged(object sender,ToggledEventArgs e) {
            DevicePreferences.thePreferences.AutoSynchronize = e.Value;
        }

        protected void RefreshStatus() {
            _placeDBStatus.Text = PlaceDatabaseSynchronizer.theSynchronizer.StatusString;
            _placeDBInfo.Text = PlaceDatabaseSynchronizer.theSynchronizer.GetDatabaseInfoString();

            _objectStatus.Text = ObjectSynchronizer.theSynchronizer.StatusString;
            _objectInfo.Text = ObjectSynchronizer.theSynchronizer.GetSynchronizeToServerInfoString();
        }

        /// <summary>
        /// Asks both synchronizers to check the server. RefreshStatus then shows whatever status
        /// they report at that moment, and later changes arrive through the StatusChanged handlers.
        /// </summary>
        protected void RefreshButtonTapped() {

            PlaceDatabaseSynchronizer.theSynchronizer.CheckForNewPlaceDatabase();
            ObjectSynchronizer.theSynchronizer.CheckForNewSynchronizeObjects();
            RefreshStatus();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each += adds another handler, so the matching -= in OnDisappearing is needed;
            // without it, every visit would add duplicates and each status change would prompt
            // several times.
            ObjectSynchronizer.theSynchronizer.StatusChanged += OnObjectSynchronizerStatusChanged;
            PlaceDatabaseSynchronizer.theSynchronizer.StatusChanged += OnPlaceDatabaseSynchronizerStatusChanged;
            RefreshStatus();

            _autoSynchSwitch.IsToggled = DevicePreferences.thePreferences.AutoSynchronize;

            // With auto-synchronize off, showing the page starts a manual check, whose status
            // events may then lead to prompts.
            if (!DevicePreferences.thePreferences.AutoSynchronize)
            {
                RefreshButtonTapped();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ObjectSynchronizer.theSynchronizer.StatusChanged -= OnObjectSynchronizerStatusChanged;
            PlaceDatabaseSynchronizer.theSynchronizer.StatusChanged -= OnPlaceDatabaseSynchronizerStatusChanged;
        }

        protected void OnObjectSynchronizerStatusChanged(object sender, ObjectSynchronizer theSynchronizer) {

            // The status is read on the raising thread before dispatch, so the UI reacts to the
            // value at event time even if the synchronizer moves on before the lambda runs.
            var status = theSynchronizer.theStatus;

            Device.BeginInvokeOnMainThread(() =>
            {
                switch (status)
                {
                    case ObjectSynchronizer.Status.ErrorNotLoggedIn:
                        Synchronizer.PromptToLogin(this);
                        break;
                    // Upload is offered only to a logged-in user; otherwise the login prompt is
                    // shown instead.
                    case ObjectSynchronizer.Status.SynchronizingNeeded:
                        if(!Network.theNetwork.LoggedIn) {
                            Synchronizer.PromptToLogin(this);
                        }
                        else {
                            PromptToSynchronizeObjects();
                        }
                        break;
                    // These cases and any unlisted status only update the labels through
                    // RefreshStatus below.
                    case ObjectSynchronizer.Status.None:
                    case ObjectSynchronizer.Status.ErrorNoInternetConnection:
                        break;
                }

                RefreshStatus();
            });
        }

        protected void OnPlaceDatabaseSynchronizerStatusChanged(object sender, PlaceDatabaseSynchronizer theSynchronizer)
        {
            var status = theSynchronizer.theStatus;

            Device.BeginInvokeOnMainThread(() =>
            {
                switch (status)
                {
                    // The alert is not awaited, so the labels refresh while the dialog is still
                    // open.
                    case PlaceDatabaseSynchronizer.Status.PlaceDatabaseDownloadFailedIntegrityCheck:
                        DisplayAlert("Error", "The downloaded file failed the integrity check.  Try again.", "OK");
                        break;
                    case PlaceDatabaseSynchronizer.Status.NewPlaceDatabaseAvailable:
                        {
                            // The size is read from the singleton rather than the event argument,
                            // then shown in megabytes in the prompt.
                            int sizebytes = PlaceDatabaseSynchronizer.theSynchronizer.GetServerDatabaseSize();
                            PromptToDownloadNewDatabase(sizebytes);
                        }

                        break;
                    case PlaceDatabaseSynchronizer.Status.None:
                    case PlaceDatabaseSynchronizer.Status.ErrorNoInternetConnection:
                    case PlaceDatabaseSynchronizer.Status.CheckingServerVersion:
                    case PlaceDatabaseSynchronizer.Status.ErrorContactingServer:
                        break;
                }

                RefreshStatus();
            });
        }

        /// <summary>
        /// Prompts only when no download dialog is open on any instance, auto-synchronize is off,
        /// and this page has not yet asked.
        /// </summary>
        protected async void PromptToDownloadNewDatabase(int sizebytes) {
            // If we haven't yet asked, and we are actively using the app, and we haven't already prompted about this database
            if (!_promptingToDownloadNewDatabase && 
                    !DevicePreferences.thePreferences.AutoSynchronize && 
                    !_promptedToDownloadDatabase)
            {
                // Both flags are set before the await, so status events that arrive while the
                // dialog is open skip the prompt.
                _promptedToDownloadDatabase = true;
                _promptingToDownloadNewDatabase = true;

                // For example, 5,242,880 bytes gives 5.0 MB in the prompt.
                double sizemb = sizebytes / (1024.0 * 1024.0);

                string text = "Updates are available for download.  Would you like to download them now (" + sizemb.ToString("N1") + " MB)?";
                bool doit = await DisplayAlert("", text, "OK", "Cancel");

                if(doit) {
                    PlaceDatabaseSynchronizer.theSynchronizer.DownloadNewPlaceDatabase();
                }
                // Cleared after either answer so a later event can prompt on another page
                // instance; this instance stays blocked by _promptedToDownloadDatabase.
                _promptingToDownloadNewDatabase = false;
            }
        }


        /// <summary>
        /// Guarded only by the static flag, so each SynchronizingNeeded event that arrives after
        /// the previous dialog closes can ask again.
        /// </summary>
        protected async void PromptToSynchronizeObjects()
        {
            if (!_promptingToSynchronizeObjects)
            {
                _promptingToSynchronizeObjects = true;

                // string.Format with no arguments returns the text unchanged.
                string text = string.Format("You need to upload your data to the server.  This will ensure that it is never lost.  Would you like to upload your data now?");
                bool doit = await DisplayAlert("", text, "OK", "Cancel");

                if (doit)
                {
                    ObjectSynchronizer.theSynchronizer.SynchronizeToServer();
                }

                _promptingToSynchronizeObjects = false;
            }
        }

        protected void PromptDatabaseUpToDate() {
            DisplayAlert("", "Your place database is completely up to date.", "OK");
        }
    }
}
