/*
 * Builds a login form with a status label, e-mail and password entries, a button that switches
 * between Login and Logout, and buttons for forgotten passwords and registration. A login tap
 * checks the input, sets an in-flight flag and calls Network.theNetwork.Login with OnUserLoggedIn
 * as the callback. Each network callback moves onto the main thread, clears the flag and refreshes
 * the status. The flag blocks further login and reset taps while a request is pending.
 * _pageActive, kept by OnAppearing and OnDisappearing, stops a late login reply from popping or
 * alerting a page that is no longer shown.
 */
using System;
using Xamarin.Forms;

using zalraRen.Core;

namespace zalraRen.forms
{
	public class LoginPage : OLContentPage
	{
		private Label 	_statusLabel;
		private Entry 	_emailEntry;
		private Entry 	_passwordEntry;
		private Button	_loginButton;

		/// <summary>
		/// Set just before Login or ResetPasswordForUser is called and cleared only in their
		/// callbacks. While it is set, OnLoginTapped and OnForgotPasswordTapped return at once, so
		/// a repeated tap cannot start a second request.
		/// </summary>
		private bool	_networkRequestInFlight = false;
		/// <summary>
		/// True only between OnAppearing and OnDisappearing; OnUserLoggedIn reads it to decide
		/// whether to act on the reply.
		/// </summary>
		private bool	_pageActive = false;
		
		public LoginPage ()
		{
			Title = "Login";

			DevicePreferences prefs = DevicePreferences.thePreferences;
			
			// The placeholder text is overwritten when the RefreshLoginStatus work queued below
			// runs.
			_statusLabel = new Label() { Text = "Status: XX" };
			
			_emailEntry = new Entry { 	
				               Placeholder = "joe@example.com", 
			                   Keyboard = Keyboard.Email, 
			                   Text = prefs.Email,
				               HorizontalOptions = LayoutOptions.FillAndExpand
			};

			_passwordEntry = new Entry() {
				IsPassword = true,
				Keyboard = Keyboard.Default,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			
			_loginButton = new Button() { 
				Text = "Login", 
				Command = new Command(OnLoginTapped),
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			
			// Comes after _statusLabel and _loginButton are created because the queued action
			// writes to both of them.
			RefreshLoginStatus();
			
			var stack = new StackLayout { 
				Children = {
					new Frame { 
						Padding = 5, 
						HasShadow = false, 
						Content = _statusLabel
					},
					new Frame { 
						Padding = 5, 
						HasShadow = false, 
						Content = new StackLayout { 
							Orientation = StackOrientation.Horizontal, 
							Children = { 
								new Label { 
									Text = "E-mail:", 
									VerticalOptions = LayoutOptions.FillAndExpand, 
									VerticalTextAlignment = TextAlignment.Center 
								},
								_emailEntry 
							} 
						}
					},
					new Frame { 
						Padding = 5, 
						HasShadow = false, 
						Content = new StackLayout { 
							Orientation = StackOrientation.Horizontal, 
							Children = { 
								new Label { 
									Text = "Password:", 
									VerticalOptions = LayoutOptions.FillAndExpand, 
									VerticalTextAlignment = TextAlignment.Center 
								},
								_passwordEntry 
							} 
						}
					},
					new StackLayout { 
						Padding = 10, 
						Orientation = StackOrientation.Horizontal,
						Children = { 
							new Button {
								Text = "Forgot Password?",
								Command =  new Command(OnForgotPasswordTapped),
								HorizontalOptions = LayoutOptions.CenterAndExpand
							},
							_loginButton
						}
					},
					new Button {
						Text = "Register",
						Command = new Command(OnRegisterTapped)
					},
				} 
			};

			Content = stack;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			_pageActive = true;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			_pageActive = false;
		}
		
		public void UpdateStatus(string status)
		{
			_statusLabel.Text = "Status: " + status;
		}
		
		/// <summary>
		/// The status label and the login button's caption both come from the same LoggedIn check,
		/// so the button reads Logout exactly when the status says LOGGED IN.
		/// </summary>
		public void RefreshLoginStatus()
		{
			Device.BeginInvokeOnMainThread(() => { 
				Network network = Network.theNetwork;
				if(network.LoggedIn) 
				{
					UpdateStatus("LOGGED IN");
					_loginButton.Text = "Logout";
				}
				else 
				{
					UpdateStatus("NOT LOGGED IN");
					_loginButton.Text = "Login";
				}
			});
		}
		
		/// <summary>
		/// One button serves both login and logout, and the current LoggedIn state chooses which.
		/// The logout branch calls Logout directly and never sets the in-flight flag.
		/// </summary>
		public void OnLoginTapped()
		{
			if(_networkRequestInFlight)
				return;
			
			if(!Network.theNetwork.LoggedIn)
			{
				string email = _emailEntry.Text;
				string password = _passwordEntry.Text;
				
				// The e-mail is checked before the password. A failure shows its message against
				// the offending entry and returns before the flag is set, so the user can correct
				// the input and tap again.
				if(!StringUtil.IsValidEmail(email))
				{
					ContentPageHelpers.ShowValidationErrorForView(this, "Please enter a valid e-mail address", _emailEntry);
					return;
				}
				
				if(!StringUtil.IsValidPassword(password))
				{
					ContentPageHelpers.ShowValidationErrorForView(this, "Please enter a password", _passwordEntry);
					return;
				}
				
				UpdateStatus("Logging In...");
				// The flag is set before Login is called, so a tap that arrives before the reply
				// is ignored.
				_networkRequestInFlight = true;
				Network.theNetwork.Login(email, password, OnUserLoggedIn);
			}
			else
			{
				Network.theNetwork.Logout();
				// Refreshing after Logout switches the label and the button back to the logged-out
				// state.
				RefreshLoginStatus();
			}
		}
		
		public void OnUserLoggedIn(LoginResponse loginResponse)
		{
			Device.BeginInvokeOnMainThread(() => { 
				// The in-flight flag is cleared even when the page has disappeared, so its buttons
				// work again when the user comes back.
				_networkRequestInFlight = false;
				// After an early return here the reply is dropped: the page neither pops nor shows
				// an alert.
				if (!_pageActive) {
					return;
				}

				RefreshLoginStatus();
				
				if(loginResponse.success == true)
				{
					// On success this page is popped, which returns the user to the page that
					// pushed it.
					Navigation.PopAsync();
				}
				else
				{
					string strError = "Unknown Error";
					if(loginResponse.error != null)
						strError = loginResponse.error.ToString();
					
					// This is an exact string comparison. Only this message leads to the
					// reset-password prompt; any other error, including "Unknown Error" when error
					// is null, goes to the generic alert.
					if(strError == "Could not find a user that belongs to this application using username and password")
					{
						DisplayResetPasswordAlert();
					}
					else
					{
						string errorString = string.Format("Error logging in: {0}", strError);
						DisplayAlert("Error", errorString, "OK");
					}
				}
			});
		}

		/// <summary>
		/// Awaits a two-choice alert. "Reset Password" returns true and runs the forgot-password
		/// flow with the e-mail currently entered; "Try Again" puts focus back in the password
		/// entry.
		/// </summary>
		public async void DisplayResetPasswordAlert()
		{
			string errorString = "Error logging in.  Did you forget your password?";
			var result = await DisplayAlert("Error", errorString, "Reset Password", "Try Again");
			
			if(result)
			{
				OnForgotPasswordTapped();
			}
			else
			{
				_passwordEntry.Focus();
			}
		}
		
		public async void OnForgotPasswordTapped()
		{
			if(_networkRequestInFlight)
				return;
			
			string email = _emailEntry.Text;
			
			if(StringUtil.IsValidEmail(email))
			{
				string strAlert = string.Format("Reset password for user {0}?", email);
				var result = await DisplayAlert("Reset Password", strAlert, "OK", "Cancel");
				
				if(result)
				{
					// The flag is set only after the user confirms, so choosing Cancel leaves the
					// page ready for new taps.
					_networkRequestInFlight = true;
					UpdateStatus("Resetting Password...");
					Network.theNetwork.ResetPasswordForUser(email, OnResetPasswordResponse);
				}
			}
			else
			{
				// The alert task is handed to TaskExtensions.Forget instead of being awaited, so
				// the method returns without waiting for the alert to close.
				TaskExtensions.Forget(DisplayAlert("", "Please enter a valid e-mail address!", "OK"));
			}
		}

		/// <summary>
		/// Runs as the ResetPasswordForUser callback. It clears the flag and refreshes the status,
		/// which replaces "Resetting Password...". Unlike OnUserLoggedIn, it does not check
		/// _pageActive.
		/// </summary>
		protected void OnResetPasswordResponse(JsonHttpResponse jsonResponse)
		{	
			Device.BeginInvokeOnMainThread(() => { 
			_networkRequestInFlight = false;
			RefreshLoginStatus();
			if(jsonResponse.success)
			{
				DisplayAlert("", "Your password has been reset; please check your e-mail", "OK");
			}
			else
			{
				string strError = "Error resetting password; please try again!";
				if(jsonResponse.error != null)
				{
					// When the response carries an error, its text is added on a new line after
					// the generic advice.
					strError = string.Format("Error resetting password; make sure the e-mail is correct and try again.\nDetails: {0}", jsonResponse.error.ToString());
				}
				
				DisplayAlert("Error", strError, "OK");
			}
			});
		}
		
		public void OnRegisterTapped()
		{
			Navigation.PushAsync(new RegisterPage());
		}
	}
}
