// Stand-in for Mono.Android's Android.Graphics: bitmaps decoded, scaled, drawn (with a colour matrix
// filter) and encoded for real through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SD = System.Drawing;

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		public enum CompressFormat { Jpeg, Png, Webp }
		public enum Config { Alpha8, Rgb565, Argb4444, Argb8888 }

		internal readonly SD.Bitmap Image;
		readonly Config config;

		internal Bitmap(SD.Bitmap image, Config config) { Image = image; this.config = config; }

		public int Width { get { return Image.Width; } }
		public int Height { get { return Image.Height; } }
		public Config GetConfig() { return config; }

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			// The pixels are always held as 32-bit ARGB whatever the config, which only comes back
			// from GetConfig, unlike Android, where Rgb565 or Alpha8 change how the pixels are
			// stored.
			return new Bitmap(new SD.Bitmap(width, height, PixelFormat.Format32bppArgb), config);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var image = new SD.Bitmap(dstWidth, dstHeight, PixelFormat.Format32bppArgb);
			using (var g = SD.Graphics.FromImage(image)) {
				g.InterpolationMode = filter ? SD.Drawing2D.InterpolationMode.HighQualityBicubic : SD.Drawing2D.InterpolationMode.NearestNeighbor;
				g.DrawImage(src.Image, 0, 0, dstWidth, dstHeight);
			}
			return new Bitmap(image, src.config);
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			// Webp falls to the PNG branch in this stub, so the stream gets a PNG and the quality
			// is dropped, unlike Android, which writes WebP at that quality.
			if (format == CompressFormat.Jpeg) {
				var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
				using (var parameters = new EncoderParameters(1)) {
					parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
					Image.Save(stream, codec, parameters);
				}
			}
			else
				Image.Save(stream, ImageFormat.Png);
			return true;
		}

		public override void Dispose() { Image.Dispose(); }
	}

	public class Rect : Java.Lang.Object
	{
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		public static Bitmap DecodeStream(Stream stream) { return DecodeStream(stream, null, null); }

		/// <summary>
		/// outPadding is ignored in this stub, unlike Android, which fills it with the padding of a
		/// nine-patch image.
		/// </summary>
		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			var copy = new MemoryStream();
			stream.CopyTo(copy);
			copy.Position = 0;
			return Decode(copy, opts);
		}

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			try {
				using (var file = File.OpenRead(pathName)) return DecodeStream(file, null, opts);
			}
			catch (IOException) { return null; }
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			return Decode(new MemoryStream(data, offset, length), opts);
		}

		/// <summary>As Android: null when undecodable; the sample size is rounded down to a power of 2.</summary>
		static Bitmap Decode(MemoryStream data, Options opts)
		{
			SD.Image image;
			try { image = SD.Image.FromStream(data); }
			catch (Exception) { return null; }
			using (image) {
				int sample = 1;
				while (opts != null && sample * 2 <= opts.InSampleSize) sample *= 2;
				int width = Math.Max(1, image.Width / sample), height = Math.Max(1, image.Height / sample);
				if (opts != null) {
					opts.OutWidth = opts.InJustDecodeBounds ? image.Width : width;
					opts.OutHeight = opts.InJustDecodeBounds ? image.Height : height;
					if (opts.InJustDecodeBounds) return null;
				}
				var bitmap = new SD.Bitmap(width, height, PixelFormat.Format32bppArgb);
				using (var g = SD.Graphics.FromImage(bitmap)) g.DrawImage(image, 0, 0, width, height);
				return new Bitmap(bitmap, Bitmap.Config.Argb8888);
			}
		}
	}

	public class ColorMatrix : Java.Lang.Object
	{
		// Android's 4x5 matrix, row by row: R' = m[0]*R + m[1]*G + m[2]*B + m[3]*A + m[4], and so on.
		internal readonly float[] M = { 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0 };

		/// <summary>0 makes grey (luminance), 1 leaves the colours as they are.</summary>
		public void SetSaturation(float sat)
		{
			float inv = 1 - sat, r = 0.213f * inv, g = 0.715f * inv, b = 0.072f * inv;
			float[] m = { r + sat, g, b, 0, 0, r, g + sat, b, 0, 0, r, g, b + sat, 0, 0, 0, 0, 0, 1, 0 };
			Array.Copy(m, M, m.Length);
		}
	}

	public class ColorFilter : Java.Lang.Object
	{
	}

	public class ColorMatrixColorFilter : ColorFilter
	{
		internal readonly SD.Imaging.ColorMatrix Matrix = new SD.Imaging.ColorMatrix();

		public ColorMatrixColorFilter(ColorMatrix matrix)
		{
			// System.Drawing multiplies a row vector (r g b a 1) and takes offsets in 0..1.
			for (int row = 0; row < 4; row++) {
				for (int col = 0; col < 4; col++) Matrix[col, row] = matrix.M[row * 5 + col];
				Matrix[4, row] = matrix.M[row * 5 + 4] / 255f;
			}
		}
	}

	public class Paint : Java.Lang.Object
	{
		internal ColorFilter Filter;

		public ColorFilter SetColorFilter(ColorFilter filter) { Filter = filter; return filter; }
	}

	public class Canvas : Java.Lang.Object
	{
		readonly Bitmap target;

		public Canvas(Bitmap bitmap) { target = bitmap; }

		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
		{
			using (var g = SD.Graphics.FromImage(target.Image))
			using (var attributes = new ImageAttributes()) {
				var filter = paint == null ? null : paint.Filter as ColorMatrixColorFilter;
				if (filter != null) attributes.SetColorMatrix(filter.Matrix);
				var at = new Rectangle((int)left, (int)top, bitmap.Width, bitmap.Height);
				g.DrawImage(bitmap.Image, at, 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attributes);
			}
		}
	}
}

namespace Android.Graphics.Drawables
{
	/// <summary>Only here so that the namespace exists (OLEditorRenderer.cs imports it).</summary>
	public abstract class Drawable : Java.Lang.Object
	{
	}
}
