/*
 * Shows statistics for the local SQLite database: file size, MD5, bytes of image data and how many
 * images are synchronized. It also lets the user email the database file, compact it by deleting
 * synchronized images and vacuuming, and reset it on a simulator. The field _imagesSize links the
 * text and the Compact button. GetDatabaseInfoString sets it as a side effect, and the button's
 * enabled state reads it, so the text must be computed before the button state.
 */
using System;

using Xamarin.Forms;
using zalraRen.Core;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace zalraRen.forms
{
	public class DatabaseInfoPage : OLContentPage
	{
        /// <summary>
        /// Image bytes in the database or in image files, whichever is larger; written only by
        /// GetDatabaseInfoString.
        /// </summary>
        protected int _imagesSize;
        protected Label _databaseInfo;
        protected Button _compactDBButton;

		public DatabaseInfoPage()
		{
            Title = "Database Info";

            _databaseInfo = new Label { 
                Text=GetDatabaseInfoString(),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _databaseInfo.FontSize = Device.GetNamedSize(NamedSize.Small, _databaseInfo);

            // IsEnabled reads _imagesSize, which the label initializer just set through
            // GetDatabaseInfoString; building the button first would see 0 and disable it.
            _compactDBButton = new Button {
                Text = "Compact Database",
                Command = new Command(CompactDatabase),
                IsEnabled = (_imagesSize > 0)
            };

            StackLayout sl = new StackLayout();
            sl.Children.Add(new Frame() {
                Padding = 5,
                Content = _databaseInfo
            });
            sl.Children.Add(new Button() { Text="Export Database",Command=new Command(ExportDatabase) });
            sl.Children.Add(_compactDBButton);

			Content = sl;

            // If we're running in a Simulator, add a Reset database button
            if (DeviceUtil.IsSimulator)
            {
                ((StackLayout)Content).Children.Add(new Button() { Text = "Reset", Command = new Command(ResetDatabase)});
            }			
		}


        public string GetDatabaseInfoString()
        {
            // Integer division truncates, so a 1,536,500-byte file shows as 1500 kb.
            int dbsizekb = FileUtil.FileSize(LocalModelDBConnection.DBConnection.FilePath) / 1024;
            string md5string = FileUtil.MD5Short(LocalModelDBConnection.DBConnection.FilePath);

            int localImageCount = LocalModelDBConnection.DBConnection.Count<LocalImage>();
            int imagesSize = 0;
            int imageDataSize = FileUtil.GetImagesSize();

            // The blob-size query runs only when image rows exist; if it throws, the warning is
            // logged and imagesSize stays 0.
            if (localImageCount > 0)
            {
                try
                {
                    imagesSize = LocalModelDBConnection.DBConnection.QueryScalar<int>("SELECT SUM(LENGTH(image_data)) FROM local_image_datas");
                    _imagesSize = imagesSize;
                } catch (Exception e) {
                    ErrorUtil.LogWarn(e, "Caught exception querying local image data size");
                }
            }
            // For example, 3,145,728 bytes of blobs and 1,048,576 bytes of image files give
            // 3,145,728, which shows below as 3.0 megabytes.
            _imagesSize = Math.Max(imagesSize, imageDataSize);

            double imagessizemb = _imagesSize / (1024.0 * 1024.0);

            int totalimages = LocalModelDBConnection.DBConnection.Count<LocalImage>();
            int payloadimages = LocalModelDBConnection.DBConnection.SynchronizedCount<LocalImage>();

            // The N0 and N1 formats add culture-specific group separators, for example 12,345.
            string databaseString = "Local Database:\n\tSize " + dbsizekb.ToString("N0") + " kb\n\tMd5: " + md5string + "\n\t" + imagessizemb.ToString("N1") + " megabytes in images\n\t" + payloadimages.ToString("N0") + "/" + totalimages.ToString("N0") + " images synchronized\n\n";

            return databaseString;

        }
        public void RefreshDatabaseInfoElement()
        {
            _databaseInfo.Text = GetDatabaseInfoString();
            // GetDatabaseInfoString has just recomputed _imagesSize, so the button state matches
            // the new text.
            _compactDBButton.IsEnabled = _imagesSize > 0;
        }

        /// <summary>
        /// Counts the synchronized images and sums the blob bytes linked to them, then asks the
        /// user to confirm. Only on OK does it delete each image, vacuum the database and refresh
        /// the display; Cancel changes nothing.
        /// </summary>
        public async void CompactDatabase() {
            List<LocalImage> synchronizedImages = LocalModelDBConnection.DBConnection.GetSynchronizedObjects<LocalImage>();
            int count = synchronizedImages.Count;
            int totalsizebytes = 0;
            if (count > 0)
            {
                // The join keeps only image-data rows referenced by images flagged as synchronized
                // to the server, so unsynchronized data is not counted.
                totalsizebytes = LocalModelDBConnection.DBConnection.QueryScalar<int>("SELECT SUM(LENGTH(image_data)) FROM local_images, local_image_datas WHERE local_images.synchronized_to_server AND local_images.image_data_id = local_image_datas.id");
            }

            double sizemb = totalsizebytes / (1024.0 * 1024.0);

            string text = "This will delete " + count + " images that are taking up " + sizemb.ToString("N1") + " megabytes of space.  This may take a couple minutes, during which you shouldn't exit the application.  Continue?";
            bool doit = await DisplayAlert("", text, "OK", "Cancel");
            if (doit)
            {
                foreach (LocalImage i in synchronizedImages)
                {
                    i.Delete();
                }
                // Vacuum runs after all deletions so the freed pages are returned and the file
                // size shown by the refresh drops.
                LocalModelDBConnection.DBConnection.Vacuum();
                RefreshDatabaseInfoElement();

            }

        }

        protected void ResetDatabase() {
            LocalModelDBConnection.DBConnection.ResetDatabase();
        }

        /// <summary>
        /// Attaches the live database file under a fixed name as a generic binary type; no
        /// recipient is passed to the email service.
        /// </summary>
        protected void ExportDatabase()
        {
            EmailAttachment attachment = new EmailAttachment
            {
                AttachName = "zalraren_local.sqlite3",
                SourceFilePath = LocalModelDBConnection.DBConnection.FilePath,
                ContentType = "application/octet-stream"
            };

            EmailService.SendEmail(
                toEmail: null,
                subject: "zalraRen Database",
                body: "Attached is my zalraRen local database",
                html: false,
                attachments: new[] { attachment }
            );
        }
    }
}
