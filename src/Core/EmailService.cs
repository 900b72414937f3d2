/*
 * Sends an e-mail through an Android share chooser, with optional file attachments, after first
 * asking for storage permission. SharePlaceOnEmail and SendEmail each await RequestStorageAccess
 * and then hand off to SendEmailAndroid. SendEmailAndroid copies each attachment into the external
 * storage root and passes file URIs in the intent. Both async entry points catch any exception and
 * log it as a warning, so callers never see a failure.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Text;
using Java.IO;
using Java.Lang;
using zalraRen.Core;
using zalraRen.forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Flurry.Analytics.Portable;
using Permission = Plugin.Permissions.Abstractions.Permission;
using System;
using System.Linq;
using System.IO;


namespace zalraRen.Core
{
	public class EmailAttachment
	{
		public string SourceFilePath;
		public string AttachName;
		public string ContentType;
	}

	public static class EmailService
	{
		public static bool CanSend()
		{
			return true;
		}


		/// <summary>
		/// Checks the storage permission and requests it only when it is not already granted.
		/// Returns true only if the final status is Granted, so a denied or restricted result gives
		/// false.
		/// </summary>
		public static async Task<bool> RequestStorageAccess(string reason)
		{
			var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
			if (permissionStatus != PermissionStatus.Granted)
			{
				// The rationale alert is awaited before the request, so the user dismisses the
				// explanation before the system permission dialog appears.
				if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
				{
					await HomePage.theHomePage.DisplayAlert("", reason, "OK");
				}

				var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
				permissionStatus = results[Permission.Storage];
			}

			if (permissionStatus == PermissionStatus.Granted)
			{
				return true;
			}
			else
			{
				return false;
			}
		}


		public static async void SharePlaceOnEmail(IPlace place)
		{
			try
			{
				var permissionResult = await RequestStorageAccess("We need permission to access your storage in order to attach images to the e-mail.");
				if (permissionResult)
				{
					var subject = place.Name;
					var body = place.GetShareHTML();
					var attachments = new List<EmailAttachment>();

					// attachments
					var checkins = place.LocalCheckIns;
					if (checkins.Count() > 0)
					{
						// Only the most recent local check-in supplies images.
						var checkin = checkins.Last();
						int imageno = 1;

						foreach (var image in checkin.Images)
						{
							if (FileUtil.FileExists(image.ImageFilePath))
							{
								var attach = new EmailAttachment();
								attach.SourceFilePath = image.ImageFilePath;
								attach.AttachName = string.Format("Image_{0}.png", imageno);
								attach.ContentType = "image/jpg";
								attachments.Add(attach);
							}
							// The counter advances even for images whose file is missing, so names
							// follow list position: if image 2 is absent, the attachments are
							// Image_1.png and Image_3.png.
							++imageno;
						}
					}

					// A null recipient leaves the To field empty in the composed mail.
					SendEmailAndroid(null, subject, body, true, attachments);
				}
			}
			catch (System.Exception e)
			{
				ErrorUtil.LogWarn(e, "Failed to SharePlaceOnEmail");
			}
		}


		static public void SendEmailIOS(string toEmail, string subject, string body, bool html, IEnumerable<EmailAttachment> attachments)
		{
		}

		/// <summary>
		/// Uses ActionSendMultiple, so ExtraStream is always a list, even with zero or one
		/// attachment.
		/// </summary>
		static public void SendEmailAndroid(string toEmail, string subject, string body, bool html, IEnumerable<EmailAttachment> attachments)
		{
			// Fields used for constructing the e-mail.
			List<IParcelable> uris = new List<IParcelable>();
			//The intent to send the e-mail
			var email = new Intent(Android.Content.Intent.ActionSendMultiple);

			if (toEmail != null && toEmail.Length > 0)
			{
				//Set to, subject and body of email
				email.PutExtra(Android.Content.Intent.ExtraEmail, new[] { toEmail });
			}

			email.PutExtra(Android.Content.Intent.ExtraSubject, subject);

			if (body != null)
			{
				if (html)
				{
					// Html.FromHtml turns the HTML body into styled text for mail apps that render
					// it.
					email.PutExtra(Android.Content.Intent.ExtraText, Android.Text.Html.FromHtml(body));
				}
				else
				{
					email.PutExtra(Android.Content.Intent.ExtraText, body);
				}
			}

			if (html)
			{
				email.SetType("text/html");
			}
			else
			{
				email.SetType("plain/text");
			}


			// Attachment logic
			if (attachments != null)
			{
				string externalStorageDir = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;

				foreach (EmailAttachment attachment in attachments)
				{
					var fileName = attachment.AttachName;
					string newFilePath = Path.Combine(externalStorageDir, fileName);
					// Deleting first lets File.Copy succeed when a copy with the same name exists
					// from an earlier send. Two attachments sharing an AttachName end up as one
					// file holding the later source.
					FileUtil.Delete(newFilePath);

					System.IO.File.Copy(attachment.SourceFilePath, newFilePath);
					Java.IO.File file = new Java.IO.File(newFilePath);
					var uri = global::Android.Net.Uri.Parse("file:///" + newFilePath);
					// ownerOnly is false, so the copy is readable by every app, including the mail
					// app that receives the URI.
					file.SetReadable(true, false);
					uris.Add(uri);
				}
			}

			// set these attachments listed above across email
			email.PutParcelableArrayListExtra(Android.Content.Intent.ExtraStream, uris);

			// The chooser lets the user pick which app sends the mail, and it is started from the
			// Forms context.
			Forms.Context.StartActivity(Intent.CreateChooser(email, "Send mail..."));
		}


		public static async void SendEmail(string toEmail, string subject, string body, bool html, IEnumerable<EmailAttachment> attachments)
		{
			try
			{
				if (await RequestStorageAccess(
						"We need permission to access your storage in order to attach data to the e-mail."))
				{
					SendEmailAndroid(toEmail, subject, body, html, attachments);
				}
			}
			catch (System.Exception e)
			{
				ErrorUtil.LogWarn(e, "Failed to SendEmail");
			}
		}
	}
}
