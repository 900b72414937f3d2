// Stand-in for Plugin.Media (Android): the phone has a camera and a photo library; taking or picking a
// photo asks the device's user (prompt kind "photo"), who answers with the path of a picture file or
// "Cancel". As the plugin does, the photo is stored as a JPEG of the asked size and quality in the
// app's pictures folder on the phone's storage.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
	public enum PhotoSize { Small, Medium, Large, Full }

	public enum CameraDevice { Rear, Front }

	public class PickMediaOptions
	{
		public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
		public int CompressionQuality { get; set; } = 100;
	}

	public class StoreCameraMediaOptions
	{
		public string Directory { get; set; }
		public string Name { get; set; }
		public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
		public int CompressionQuality { get; set; } = 100;
		/// <summary>
		/// Ignored in this stub, where the user's answer stands for the photo whichever camera is
		/// asked for, unlike the plugin, which passes it on to the camera app.
		/// </summary>
		public CameraDevice DefaultCamera { get; set; }
	}

	public class MediaFile : IDisposable
	{
		public MediaFile(string path) { Path = path; }
		public string Path { get; private set; }
		public Stream GetStream() { return File.OpenRead(Path); }
		public void Dispose() { }
	}

	public interface IMedia
	{
		bool IsCameraAvailable { get; }
		bool IsTakePhotoSupported { get; }
		bool IsPickPhotoSupported { get; }
		Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
		Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
	}
}

namespace Plugin.Media
{
	public static class CrossMedia
	{
		public static IMedia Current { get; } = new MediaImplementation();
	}

	public class MediaImplementation : IMedia
	{
		/// <summary>
		/// Always true in this stub, unlike the plugin, which checks that the device has a camera.
		/// </summary>
		public bool IsCameraAvailable { get { return true; } }
		public bool IsTakePhotoSupported { get { return true; } }
		public bool IsPickPhotoSupported { get { return true; } }

		public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
		{
			var path = await AndroidHost.Phone.Ask("photo", "Camera", "The photo taken: the path of a picture file", "Cancel");
			return Store(path, options.Directory, options.Name, options.PhotoSize, options.CompressionQuality);
		}

		public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
		{
			options = options ?? new PickMediaOptions();
			var path = await AndroidHost.Phone.Ask("photo", "Photos", "The photo picked: the path of a picture file", "Cancel");
			return Store(path, null, null, options.PhotoSize, options.CompressionQuality);
		}

		static MediaFile Store(string source, string directory, string name, PhotoSize size, int quality)
		{
			if (string.IsNullOrEmpty(source) || source == "Cancel") return null;
			var pictures = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Android", "data",
				Android.Content.PM.PackageManager.Manifest.PackageName, "files", "Pictures", directory ?? "");
			Directory.CreateDirectory(pictures);
			var target = System.IO.Path.Combine(pictures, name ?? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
			using (var original = BitmapFactory.DecodeFile(source, null)) {
				if (original == null) throw new IOException("Not a picture: " + source);
				double scale = size == PhotoSize.Small ? 0.25 : size == PhotoSize.Medium ? 0.5 : size == PhotoSize.Large ? 0.75 : 1;
				using (var scaled = Bitmap.CreateScaledBitmap(original, Math.Max(1, (int)(original.Width * scale)), Math.Max(1, (int)(original.Height * scale)), true))
				using (var file = File.Create(target))
					scaled.Compress(Bitmap.CompressFormat.Jpeg, quality, file);
			}
			return new MediaFile(target);
		}
	}
}
