/*
 * Shows a registration form for e-mail, a blog or username, a password and a password
 * confirmation, with the e-mail filled in from the device preferences. A Register tap validates
 * the input locally and then calls RegisterUser. A successful registration starts a login with the
 * credentials typed on the page at once. A successful login pops back to the root page, and a
 * failed one pops only this page. A single in-flight flag covers both requests.
 */
using Xamarin.Forms;

using zalraRen.Core;

namespace zalraRen.forms
{
	public class RegisterPage : OLContentPage
	{
		protected Entry 	_emailEntry;
		protected Entry 	_blogEntry;
		protected Entry 	_passwordEntry;
		protected Entry 	_passwordConfirmEntry;
		
		/// <summary>
		/// Set before RegisterUser is called and kept set through the automatic login. It is
		/// cleared when registration fails or when the login reply arrives.
		/// </summary>
		protected bool 		_networkRequestInFlight = false;
		
		public RegisterPage()
		{			
			Title = "Register";
			
			DevicePreferences prefs = DevicePreferences.thePreferences;
			
			_emailEntry = new Entry { 	
				Placeholder = "joe@example.com", 
				Keyboard = Keyboard.Email, 
				Text = prefs.Email,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			
			_blogEntry = new Entry { 	
				Placeholder = "myblog.example", 
				Keyboard = Keyboard.Url, 
				Text = "",
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			
			_passwordEntry = new Entry() {
				IsPassword = true,
				Keyboard = Keyboard.Default,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			_passwordConfirmEntry = new Entry() {
				IsPassword = true,
				Keyboard = Keyboard.Default,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			Label why = new Label()
			{
				Text = "?",
				TextColor = Color.Blue
			};
			// A Label has no command of its own, so this tap recognizer makes the "?" open the
			// explanation.
			TapGestureRecognizer whyTapped = new TapGestureRecognizer()
			{
				Command = new Command(OnWhyTapped)
			};
			why.GestureRecognizers.Add(whyTapped);
			
			var frame = new Frame {
				HasShadow = false, 
				Padding = 5,
				Content = new StackLayout 
				{ 
					Children = { 
						new Label { Text = "E-mail:" },
						_emailEntry,
						
						new StackLayout { 
							Orientation = StackOrientation.Horizontal, 
							Children = { 
								new Label { Text = "Blog/Username (visible to everyone):" },
								why 
							} 
						},
						
						_blogEntry,
						new Label { Text = "Password:" },
						_passwordEntry,
						new Label { Text = "Confirm Password:" },
						_passwordConfirmEntry,
						
						new Button {
							Text = "Register",
							Command = new Command(OnRegisterTapped)
						}
					} 
				}
			};
			
			Content = frame;
		}
		
		public void OnWhyTapped()
		{
			string strExplain = "We need your blog (or a facebook page) so that we can give you credit for all of the places and pictures that you add.  If you leave this blank, we'll create a place-holder blog for you.  You can always change this later.";
			DisplayAlert("", strExplain, "OK");
		}
		
		/// <summary>
		/// Applies the checks in order, and only the first failure shows a message. For example, a
		/// 7-character password that passes IsValidPassword fails the length check, and the match
		/// with the confirmation is never compared.
		/// </summary>
		protected bool Validate(string email, string blogUrl, string password, string passwordConf)
		{
			bool valid = false;
			if(!StringUtil.IsValidEmail(email))
			{
				ContentPageHelpers.ShowValidationErrorForView(this, "Please enter a valid e-mail address.", _emailEntry);
			}
			else if (!StringUtil.IsValidPassword(password))
			{
				ContentPageHelpers.ShowValidationErrorForView(this, "Please enter a password", _passwordEntry);
			}
			else if (password.Length < 8)
			{
				ContentPageHelpers.ShowValidationErrorForView(this, "Your password must be at least 8 characters in length", _passwordEntry);
			}
			else if(password != passwordConf)
			{
				ContentPageHelpers.ShowValidationErrorForView(this, "The passwords you entered don't match; please double check and try again", _passwordEntry);
			}
			else
			{
				valid = true;
			}
			
			return valid;
		}
		
		public void OnRegisterTapped()
		{
			if(_networkRequestInFlight)
				return;
			
			string email = _emailEntry.Text;
			string password = _passwordEntry.Text;
			string passwordConf = _passwordConfirmEntry.Text;
			string blogUrl = _blogEntry.Text;
			
			if(Validate(email, blogUrl, password, passwordConf))
			{
				// The flag is set only after validation passes, so a rejected form can be
				// resubmitted at once.
				_networkRequestInFlight = true;
				Network.theNetwork.RegisterUser(email, password, blogUrl, OnRegisterResponse);
			}
		}
		
		protected void OnRegisterResponse(JsonHttpResponse response)
		{	
			Device.BeginInvokeOnMainThread(() => { 
			if(response.success)
			{	
				// The credentials are read again from the entries when the response arrives, not
				// taken from the values that were validated.
				string email = _emailEntry.Text;
				string password = _passwordEntry.Text;
				
				Network.theNetwork.Login(email, password, OnUserLoggedIn);
			}
			else
			{
				// The flag is cleared here only on failure; on success it stays set until
				// OnUserLoggedIn runs.
				_networkRequestInFlight = false;
				string strError = "Unknown Error";
				if(response.error != null)
					strError = response.error.ToString();
				
				string error = string.Format("Registration Error: {0}", strError);
				DisplayAlert("Error", error, "OK");
			}
			});
		}
		
		/// <summary>
		/// On success, PopToRootAsync removes this page and any pages beneath it, such as a
		/// LoginPage. On failure, only this page is popped, returning to the page that pushed it.
		/// </summary>
		protected void OnUserLoggedIn(LoginResponse response)
		{
			Device.BeginInvokeOnMainThread(() => { 
				_networkRequestInFlight = false;
				
				if(response.success)
				{
					Navigation.PopToRootAsync();
				}
				else
				{
					Navigation.PopAsync();
				}
			});
		}
	}
}
