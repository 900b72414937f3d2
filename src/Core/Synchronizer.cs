/*
 * Runs background synchronization on a repeating timer that fires every 20 seconds on a device and
 * every 5 seconds otherwise. Each tick runs a pass only if none is in progress, enough time has
 * passed since the last finished pass, auto-synchronize is on, and the server is reachable. A pass
 * pushes local objects through ObjectSynchronizer and then checks for and downloads a new place
 * database through PlaceDatabaseSynchronizer. The working flag and last-sync time are settled in
 * the place database callback. App sleep and resume stop and restart the timer, and an object sync
 * that reports not logged in prompts the user once on the main thread.
 */
using zalraRen.forms;
using System;
using Xamarin.Forms;
using System.Timers;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Flurry.Analytics;

namespace zalraRen.Core
{
	public class Synchronizer
    {
        protected static Synchronizer _theSynchronizer;

        protected Timer timer;
        protected bool timerRunning;
        protected int backgroundContext;            // Incremented each time we background the app (so we can ignore prior delayed synchronize attempts)
        /// <summary>
        /// Starts at MinValue, so the elapsed-time test in AutoSynchronizeCheck passes on the first
        /// check.
        /// </summary>
        protected DateTime dateOfLastSynchronize;

        protected PlaceDatabaseSynchronizer placeDBSynchronizer;
        protected ObjectSynchronizer objectSynchronizer;


        /// <summary>
        /// Blocks overlapping passes; AutoSynchronizeCheck sets it and clears it on each branch.
        /// </summary>
        protected bool working;
        protected bool naggedUserToLogIn;    // so we don't repeatedly nag

        protected static bool PromptingToLogin;              // true if we're prompting the user to login (so we don't prompt more than once)

        /// <summary>
        /// Created on first access. The constructor subscribes to App.theApp events and starts the
        /// timer, so the App must already exist.
        /// </summary>
        public static Synchronizer theSynchronizer
        {
            get
            {
                if (_theSynchronizer == null)
                {
                    _theSynchronizer = new Synchronizer();
                }

                return _theSynchronizer;
            }
        }

        public Synchronizer()
		{
            App.theApp.AppResume += (sender, e) =>
            {
                OnAppResume();
            };

            App.theApp.AppSleep += (sender, e) =>
            {
                OnAppSleep();
            };

            placeDBSynchronizer = PlaceDatabaseSynchronizer.theSynchronizer;
            objectSynchronizer = ObjectSynchronizer.theSynchronizer;

            working = false;

            double interval;

            if (DeviceUtil.IsDevice)
            {
                interval = 20 * 1000;       // 20 sec in production
            }
            else
            {
                interval = 5 * 1000;        // 5 sec for debugging
            }

            // A System.Timers.Timer raises Elapsed on a thread-pool thread, so synchronization
            // checks run off the UI thread.
            timer = new System.Timers.Timer(interval);
            timer.AutoReset = true;
            timer.Elapsed += OnAutoSynchronizeTimerElapsed;

            dateOfLastSynchronize = DateTime.MinValue;
            StartAutoSynchronizeTimer();
        }

        private void OnAppResume()
        {
            // Start the synchronize timer
            StartAutoSynchronizeTimer();
        }

        private void OnAppSleep()
        {
            // Stop the synchronize timer
            StopAutoSynchronizeTimer();
            // Invalidates any AutoSynchronizeCheckDelayed call that started before this sleep.
            backgroundContext++;
        }

        public void StartAutoSynchronizeTimer()
        {
            // The timerRunning guard makes repeated starts harmless; the Stop/Start pair restarts
            // the full interval.
            if (!timerRunning)
            {
                Console.WriteLine("zalraRen Synchronizer running...");

                timerRunning = true;
                timer.Stop();
                timer.Start();
            }
        }

        public void StopAutoSynchronizeTimer()
        {
            if (timerRunning)
            {
                Console.WriteLine("zalraRen Synchronizer stopping...");

                timerRunning = false;
                timer.Stop();
            }
        }

        protected double secondsSinceLastSynchronize
        {
            get
            {
                // Very large while dateOfLastSynchronize is still MinValue.
                return (DateTime.Now - dateOfLastSynchronize).TotalSeconds;
            }
        }

        protected bool IsNetworkAvailable
        {
            get
            {
                return Network.theNetwork.IsHostReachable;
            }
        }

        /// <summary>
        /// The static flag blocks a second alert while one is open. It resets after the alert
        /// closes, whatever the user chose, and the login page push is not awaited.
        /// </summary>
        public static async void PromptToLogin(ContentPage parentPage)
        {
            if (!PromptingToLogin)     // So we don't prompt multiple times
            {
                PromptingToLogin = true;

                String message = String.Format("You need to login so we can synchronize your data with the server.  Would you like to login now?");

                bool result = await parentPage.DisplayAlert("", message, "OK", "Cancel");

                if (result)
                {
                    parentPage.Navigation.PushAsync(new LoginPage()).Forget();
                }

                PromptingToLogin = false;
            }
        }

        /// <summary>
        /// Returns true only if a prompt was started. It returns false when a prompt is already
        /// open or the home page is not showing.
        /// </summary>
        protected bool DisplayNagPrompt()
        {
            bool result = false;

            if (!PromptingToLogin && zalraRen.forms.HomePage.theHomePage.IsDisplaying)
            {
                result = true;
                PromptToLogin(zalraRen.forms.HomePage.theHomePage);
            }

            return result;
        }

        /// <summary>
        /// The flag is set before dispatching to the main thread and reset only if no prompt could
        /// be shown, so a later tick can try again. Once a prompt has been shown, nothing here
        /// clears the flag.
        /// </summary>
        protected void NagUserToLogin()
        {
            if (!naggedUserToLogIn)
            {
                naggedUserToLogIn = true;

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (!DisplayNagPrompt())
                        naggedUserToLogIn = false;
                });
            }
        }

        /// <summary>
        /// Captures the background context before waiting, so a sleep during the delay makes the
        /// check below skip.
        /// </summary>
        protected async void AutoSynchronizeCheckDelayed()
        {
            int bgContext = backgroundContext;

            await Task.Delay(10 * 1000);        // Wait 10 seconds, because we can't seem to schedule timers when the app is backgrounded...

            if (timerRunning && bgContext == backgroundContext)
            {
                // If we're still running AND if we haven't backgrounded/foregrounded from when we first started, then do this
                AutoSynchronizeCheck();         // Then try checking
            }
        }

        /// <summary>
        /// Thresholds for the time since the last finished pass: 300 seconds on a device, 20
        /// otherwise.
        /// </summary>
        protected void AutoSynchronizeCheck()
        {
            double checkFrequency;

            if (DeviceUtil.IsDevice)
            {
                checkFrequency = 5 * 60;    //  Check only every 5 minutes in production
            }
            else
            {
                checkFrequency = 20; //  20 seconds for debugging
            }

            if (!working && (secondsSinceLastSynchronize > checkFrequency) && DevicePreferences.thePreferences.AutoSynchronize)
            {
                // Every branch below must clear this flag, or no later pass will run.
                working = true;  // Don't allow another try until we've completed this one...

                if (IsNetworkAvailable)
                {
                    if (objectSynchronizer.IsIdle)
                    {
                        objectSynchronizer.CheckForNewSynchronizeObjects();
                        objectSynchronizer.SynchronizeToServer();

                        // The status is read right after SynchronizeToServer returns.
                        if (objectSynchronizer.theStatus == ObjectSynchronizer.Status.ErrorNotLoggedIn)
                        {
                            NagUserToLogin();
                        }
                    }

                    // The last-sync time is updated only in this callback, and
                    // DownloadNewPlaceDatabase runs without inspecting the response. When the
                    // place database synchronizer is busy or the network is down, working is
                    // cleared without updating the time, so the next tick tries again.
                    if (placeDBSynchronizer.IsIdle)
                    {
                        placeDBSynchronizer.CheckForNewPlaceDatabase((response) =>
                        {
                            placeDBSynchronizer.DownloadNewPlaceDatabase();
                            dateOfLastSynchronize = DateTime.Now;
                            working = false;
                        });
                    }
                    else
                    {
                        working = false;
                    }
                }
                else
                {
                    working = false;
                }
            }
        }

        /// <summary>
        /// Runs on the timer's thread-pool thread.
        /// </summary>
        protected void OnAutoSynchronizeTimerElapsed(object sender, ElapsedEventArgs e)
        {
            AutoSynchronizeCheck();
        }
    }
}
