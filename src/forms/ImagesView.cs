/*
 * Shows a strip of image thumbnails with buttons to add a photo from the media library or the
 * camera. Images and the children of _imagesLayout are kept in the same order, so a child's index
 * is also its index in Images. Each add path checks permissions and gets a MediaFile from
 * CrossMedia. AddMediaFile then scales the file into _newImagesPath on a background task, appends
 * a LocalImage and adds its thumbnail. Tapping a thumbnail offers to delete the image unless it is
 * already synchronized to the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using zalraRen.Core;

namespace zalraRen.forms
{
    public class ImagesView : OLContentView
    {
        /// <summary>
        /// Built from the constructing thread's synchronization context.
        /// TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException when
        /// there is none, so the view must be constructed on a thread that has one.
        /// </summary>
        readonly TaskScheduler _scheduler;

        /// <summary>
        /// Entry i is the image shown by child i of _imagesLayout, and OnImageTapped relies on
        /// that.
        /// </summary>
        public List<LocalImage> Images;
        protected StackLayout _imagesLayout;
        protected string _newImagesPath;
		protected ContentPageWeakRef _parentPage;

		public ImagesView(ContentPage parentPage, List<LocalImage> images, string newImagesPath)
        {
            _scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            _parentPage = new ContentPageWeakRef(parentPage);
            _newImagesPath = newImagesPath;
            _imagesLayout = new StackLayout { };

            this.Images = images;
            foreach (var img in this.Images)
            {
                AddImageView(img);
            }
            // Create layout for images
            var mainLayout = new StackLayout { };
            mainLayout.Children.Add(_imagesLayout);
            mainLayout.Children.Add(new Button 
            { 
                Text = "Add Photo From Media Library", 
                Command = new Command(AddPhotoFromMediaLibraryTapped)
            }); 
            mainLayout.Children.Add(new Button { Text = "Take Photo", Command = new Command(TakePhotoTapped)}); 
            Content = mainLayout;
        }

        /// <summary>
        /// Gives the per-side factor that brings the pixel area to desiredPixelCount, capped at
        /// 1.0. For example, 2000 by 1000 with 500,000 desired gives sqrt(0.25), which is 0.5.
        /// </summary>
        protected double ComputeScaleFactor(System.Drawing.SizeF size, double desiredPixelCount)
        {
            double scale = 1024 / Math.Max(size.Width, size.Height);

            scale = Math.Sqrt(desiredPixelCount / (size.Width * size.Height));

            if (scale > 1.0)
            {
                scale = 1.0;
            }

            return scale;
        }

        /// <summary>
        /// Gives a per-side factor whose square is desiredSize / currentSize. A 1,048,576-byte file
        /// with a 262,144 target has a ratio of 4, a square root of 2 and a factor of 0.5. Sizes at
        /// or under the target give 1.0, so images are never enlarged.
        /// </summary>
        protected double ComputeScaleFactorWithTargetSize(double currentSize, double desiredSize) 
        { 
            double scale = 1.0;

            if (currentSize > desiredSize)
            {
                scale = 1.0 / Math.Sqrt(currentSize / desiredSize);
            }

            return scale;
        }

        protected async void AddTestImage()
        {
            await System.Threading.Tasks.Task.Delay(3000);
        }

        protected async System.Threading.Tasks.Task AddMediaFile(MediaFile mediaFile, bool deleteFileWhenDone)
		{
            // The file name starts one past the image count, and the loop below steps upward until
            // no file of that name exists. With two images and image_3.jpg already present, the
            // result is image_4.jpg.
            int index = Images.Count + 1;

			var filePath = mediaFile.Path;
			var fileSize = FileUtil.FileSize(filePath);
            // A quarter of 1024 * 1024, which is 262,144 bytes, is the size the file size is
            // compared against.
            var desiredFileSize = 1024 * 1024 / 4;
            float scaleFactor = (float) ComputeScaleFactorWithTargetSize(fileSize, desiredFileSize);

			Console.WriteLine(filePath);

			var scaledImagePath = Path.Combine(_newImagesPath, $"image_{index}.jpg");

            while (File.Exists(scaledImagePath))
            {
                index++;
                scaledImagePath = Path.Combine(_newImagesPath, $"image_{index}.jpg");
            }


            // The spinner is appended after every thumbnail and removed before the new thumbnail
            // is added. Earlier children therefore keep indices that match Images while the resize
            // runs.
            ActivityIndicator activityIndicator = new ActivityIndicator { IsRunning = true, Color = Color.Blue };
            _imagesLayout.Children.Add(activityIndicator);

            LocalImage img = null;
			// The resize and delete run off the UI thread. img is read only after the await, on
			// the continuation; if they fail, img stays null and only the spinner goes.
			await Task.Factory.StartNew(() =>
			{
                try
                {
                    DeviceImage.ResizeImage(filePath, scaleFactor, scaledImagePath);

                    if (deleteFileWhenDone)
                    {
                        FileUtil.Delete(filePath);
                    }

                    img = new LocalImage(scaledImagePath);
                }
                catch (Exception e)
                {
                    ErrorUtil.LogError(e, "Error adding image {0}", filePath);
                }
            });

			// On a simulator the spinner stays visible for an extra 3 seconds.
			if (DeviceUtil.IsSimulator) {
				await System.Threading.Tasks.Task.Delay(3000);
			}

            _imagesLayout.Children.Remove(activityIndicator);

            if (img != null) { 
                this.Images.Add(img);
                AddImageView(img);
            }
        }

        /// <summary>
        /// Callers also add the image to Images, keeping both collections aligned. The tap command
        /// receives the Image itself so OnImageTapped can find its position.
        /// </summary>
        public void AddImageView(LocalImage localImage)
        {
            var image = new Image { Aspect = Aspect.AspectFit, Source = localImage.ThumbnailImageSource, HeightRequest = 96 };
            image.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnImageTapped), CommandParameter = image });
            _imagesLayout.Children.Add(image);


        }

		/// <summary>
		/// If storage permission is not granted, this shows a rationale alert when the platform
		/// asks for one, then requests the permission. Only a final Granted status returns true;
		/// any other status gives false.
		/// </summary>
		protected async System.Threading.Tasks.Task<bool> RequestStorageAccess()
		{
			PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage); 
			if (status != PermissionStatus.Granted)
			{
				if(await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
				{
					await _parentPage.DisplayAlert("", "We need permission to access your photo library in order to add photos.", "OK");
				}

				var permissionResults = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
				status = permissionResults[Permission.Storage]; 
			}

			if (status == PermissionStatus.Granted)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Uses the same check, explain and request sequence for the Photos permission.
		/// </summary>
		protected async System.Threading.Tasks.Task<bool> RequestPhotosAccess()
		{
			PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos); 
			if (status != PermissionStatus.Granted)
			{
				if(await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos))
				{
					await _parentPage.DisplayAlert("", "We need permission to access your photo library in order to add photos.", "OK");
				}

				var permissionResults = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
				status = permissionResults[Permission.Photos]; 
			}

			if (status == PermissionStatus.Granted)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

        /// <summary>
        /// Requests Photos and then Storage one after the other, and needs both. The picked file
        /// goes to AddMediaFile with deleteFileWhenDone false, so the library file is kept, and a
        /// null file adds nothing. Exceptions are logged, since an async void method has no caller
        /// to receive them.
        /// </summary>
        public async void PickPhoto()
		{
			bool photosAccess = await this.RequestPhotosAccess();
			bool storageAccess = await this.RequestStorageAccess();

			if (photosAccess && storageAccess)
			{
				try
				{	
					var options = new PickMediaOptions { 
						CompressionQuality = 90,
						PhotoSize = PhotoSize.Medium
					};

					Task<Plugin.Media.Abstractions.MediaFile> tpick = CrossMedia.Current.PickPhotoAsync(options);
					var file = await tpick;

                    if (tpick.Exception != null)
                    {
                        ErrorUtil.LogWarn(tpick.Exception, "SelectPhotoAsync ended in exception");
                    }

                    if (file != null)
					{
						await this.AddMediaFile(file, false);
					}
				}
				catch (Exception ex)
				{
                    ErrorUtil.LogWarn(ex, "PickPhoto ended in exception");
                }
			}
			else
			{
				await _parentPage.DisplayAlert("", "We can't add photos with permission to your photo library.  You can grant permission through the Settings App.", "OK");

			}
		}

		/// <summary>
		/// Returns a medium-size photo from the rear camera. It returns null when permission is not
		/// granted or the capture task is faulted or cancelled. The Settings alert is skipped when
		/// the status is Unknown.
		/// </summary>
		private async Task<MediaFile> TakePicture()
		{
			PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera); 
			if (status != PermissionStatus.Granted)
			{
				if(await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
				{
					await _parentPage.DisplayAlert("", "We need permission to access your camera in order to take photos", "OK");
				}

				var permissionResults = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
				status = permissionResults[Permission.Camera]; 
			}

			if (status == PermissionStatus.Granted)
			{  
                var mediaOptions = new StoreCameraMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 90,
                    DefaultCamera = CameraDevice.Rear
                };

                Task<Plugin.Media.Abstractions.MediaFile> tpick = CrossMedia.Current.TakePhotoAsync(mediaOptions);
				var file = await tpick;

				if (tpick.IsFaulted)
				{
					Console.WriteLine("Error taking photo");
				}
				else if (tpick.IsCanceled)
				{
					Console.WriteLine("Photo cancelled");
				}
				else {
					return file;
				}

                return null;
            }
			else if (status != PermissionStatus.Unknown)
			{
				await _parentPage.DisplayAlert("", "We can't take photos with permission to your camera.  You can grant permission through the Settings App!", "OK");
			}


            return null;

        }

        /// <summary>
        /// The capture goes to AddMediaFile with deleteFileWhenDone true, so the camera's file is
        /// deleted once its scaled copy is written.
        /// </summary>
        public async void TakePhoto()
		{
			try
			{
                if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                {
                    var file = await TakePicture();
                    if (file != null)
                    {
                        await AddMediaFile(file, true);
                    }
                }
			} catch (Exception ex)
            {
                ErrorUtil.LogWarn(ex, "TakePhoto ended in exception");
            }
		}

        /// <summary>
        /// When picking is unsupported, this runs AddTestImage, which only waits 3 seconds, instead
        /// of picking.
        /// </summary>
        public void AddPhotoFromMediaLibraryTapped()
		{
			if (!CrossMedia.Current.IsPickPhotoSupported)
			{
				AddTestImage();
				return;
			}

			this.PickPhoto();
        }

        /// <summary>
        /// Uses the same fallback when the camera is unavailable or capture is unsupported.
        /// </summary>
        public void TakePhotoTapped()
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                AddTestImage();
                return;
            }

            this.TakePhoto();
        }

        /// <summary>
        /// The tapped Image's position in _imagesLayout is its index into Images; a view no longer
        /// in the layout gives -1 and is ignored. Only images not synchronized to the server can be
        /// deleted. On YES, the view, the list entry and the stored image are removed at the same
        /// index.
        /// </summary>
        public async void OnImageTapped(object image)
        {
            int index = _imagesLayout.Children.IndexOf((View)image);
            if (index >= 0)
            {
                var localImage = this.Images[index];

                if (!localImage.SynchronizedToServer)
                {
                    if (await this._parentPage.DisplayAlert("", "Would you like to delete this image?", "YES", "NO"))
                    {
                        _imagesLayout.Children.RemoveAt(index);
                        this.Images.RemoveAt(index);
                        localImage.Delete();
                    }
                }
            }
        }

    }
}
