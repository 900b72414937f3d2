using System;
using System.Json;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using zalraRen.Interfaces;
using Xamarin.Forms;
using System.Net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace zalraRen.Core
{
	public class NetworkDownloadInfo
	{
		public string url;
		public string destFilePath;
		public double progress;
		public object error;
		public bool cancelled;
		public string destFileMD5;
		public WebClient client;
		public Action<NetworkDownloadInfo> progressDelegate;
		public Action<NetworkDownloadInfo> responseDelegate;
	}

	// JsonHttpResponse returns a JObject of the response, lots of places where we want to parse the result.
	public class JsonHttpResponse
	{
		/// <summary>
		/// A bool field starts false, so only a parsed success response sets this to true.
		/// </summary>
		public bool success; // assume failure until proven otherwise
		public Object error;
		public Exception errorException;
		public JObject responseObject;
		public HttpResponseMessage response; // null if something bad happens http side request didn't receive a response...


		// there may be a http request exception
		public JsonHttpResponse (Exception requestException)
		{
			response = null;
			// Error is a boxed true here and not a message, so ErrorMessage shows "Error: True".
			error = true;
			errorException = requestException;
		}

		public JsonHttpResponse (HttpResponseMessage response)
		{
			this.response = response;

			// Blocks on .Result until the body has been read, so this must not run on a thread
			// that the read depends on.
			var contentString = response.Content.ReadAsStringAsync ().Result;
			// An empty body counts as failure even when the status code is a success.
			if (String.IsNullOrWhiteSpace (contentString) || !response.IsSuccessStatusCode) {
				success = false;
				try {
					// Non 200 response, what went wrong? does it contain a response string? 
					responseObject = JObject.Parse (contentString);
				} catch (Exception e) {
					ErrorUtil.LogWarn (e, "Error parsing http json response from non-200 result");
					errorException = e;
					if (response.ReasonPhrase != null) {
						error = response.ReasonPhrase;
					} else if (response.StatusCode != System.Net.HttpStatusCode.OK) {
						error = response.StatusCode;
					}
				}
				if (responseObject != null && responseObject ["error"] != null) {
					var err = (string)responseObject ["error"];
					// The server answers unknown_user when it no longer recognises this account,
					// so a signed-in user is signed out here.
					if (Network.theNetwork.LoggedIn && err == "unknown_user") {
						// the server is telling us that we are apparently no longer logged in properly (perhaps user got removed from the server)
						// forced log out
						System.Diagnostics.Debug.WriteLine ("LOGGING OUT FORCED");
						Network.theNetwork.Logout ();
					}
				}
			} else {
				try {
					responseObject = JObject.Parse (contentString);
					success = true;
				} catch (Exception e) {
					ErrorUtil.LogError (e, "Error parsing http json from response");
					success = false;
					errorException = e;
				}
			}

			// An empty object stands in for a missing reply so that reading keys never meets null.
			if (responseObject == null) {
				// if it's null, it'll crash the friggin reading thread
				responseObject = new JObject ();
			}

			// was there an error?
			if (!success && error == null && responseObject ["error"] != null) {
				error = (string)responseObject ["error"];
			}
		}

		// this is intended... for making a new subclass out of an existing one
		public JsonHttpResponse (JsonHttpResponse copy)
		{
			// errorException is not carried across to the copy.
			this.success = copy.success;
			this.error = copy.error;
			this.responseObject = copy.responseObject;
			this.response = copy.response;
		}

		public string ErrorMessage {
			get {
				string errorMessage = "";
				if (error != null) {
					errorMessage += String.Format ("Error: {0}", error.ToString ());
				}
				if (errorException != null) {
					if (error != null) {
						errorMessage += "\n";
					}
					errorMessage += String.Format ("Exception: {0}\n{1}", errorException.Message, errorException.StackTrace);
				}
				return errorMessage;
			}
		}
	}

	public class LoginResponse : JsonHttpResponse
	{
		public string accessToken;
		public string refreshToken;
		public string tokenType;
		public bool offlineMapsEnabled;

		public LoginResponse (JsonHttpResponse response) : base (response)
		{
			if (success) {
				// Explicit casts throw when offline_maps_enabled is missing or null, even on a
				// reply marked as success.
				offlineMapsEnabled = (bool)response.responseObject ["offline_maps_enabled"];
				accessToken = (string)response.responseObject ["access_token"];
				refreshToken = (string)response.responseObject ["refresh_token"];
				tokenType = "token"; // currently a constant... in the future could be Bearer
			}
		}
	}
}
