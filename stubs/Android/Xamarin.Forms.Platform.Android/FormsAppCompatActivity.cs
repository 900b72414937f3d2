// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts a Forms
// application, turning Android's lifecycle into Application.SendStart/SendSleep/SendResume (the real
// rules) and the back key into Forms' back navigation.
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		enum State { None, Create, Start, Resume, Pause, Stop, Restart, Destroy }

		State previous, current;
		Application application;

		protected FormsAppCompatActivity() { }

		protected void LoadApplication(Application application)
		{
			if (current != State.Create) throw new System.InvalidOperationException("Activity OnCreate was not called prior to loading the application. Did you forget a base.OnCreate call?");
			this.application = application;
			Application.SetCurrentApplication(application);
			AndroidHost.FormsScreen.Show(this, application);
		}

		protected override void OnCreate(global::Android.OS.Bundle savedInstanceState) { base.OnCreate(savedInstanceState); Move(State.Create); }
		protected override void OnStart() { base.OnStart(); Move(State.Start); }
		protected override void OnResume() { base.OnResume(); Move(State.Resume); }
		protected override void OnPause() { base.OnPause(); Move(State.Pause); }
		protected override void OnStop() { base.OnStop(); Move(State.Stop); }
		protected override void OnRestart() { base.OnRestart(); Move(State.Restart); }
		protected override void OnDestroy() { base.OnDestroy(); Move(State.Destroy); }

		void Move(State state)
		{
			previous = current;
			current = state;
			if (application == null) return;
			if (previous == State.Create && current == State.Start) application.SendStart();
			else if (previous == State.Restart && current == State.Start) application.SendResume();
			else if (previous == State.Pause && current == State.Stop) application.SendSleep();
		}

		// Forms pops its navigation stack (or the page handles the key) first; only when it doesn't is the activity finished.
		public override void OnBackPressed()
		{
			if (application != null && application.MainPage != null && application.MainPage.SendBackButtonPressed()) return;
			base.OnBackPressed();
		}
	}
}
