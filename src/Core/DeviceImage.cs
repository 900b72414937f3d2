/*
 * Decodes image bytes into an Android bitmap and re-encodes scaled copies as JPEG. Instances
 * decode once in the constructor, recording pixel size, and resize to exact dimensions at quality
 * 100. The static helpers read a file or stream, shrink it by a sampling factor derived from
 * scaleFactor and write JPEG at quality 80. The stream and file helpers catch and log decode or
 * write errors rather than throwing, so output may be empty on failure.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using System.Drawing;
using Bitmap = Android.Graphics.Bitmap;

namespace zalraRen.Core
{
    public class DeviceImage
    {
        public SizeF Size;
        public byte[] ImageData;
        protected Bitmap _image;

        public DeviceImage(byte[] imageData)
        {
            ImageData = imageData;
            ProcessImageData();
        }

        /// <summary>
        /// Both convenience constructors reduce to the byte-array one, so every instance is decoded
        /// immediately.
        /// </summary>
        public DeviceImage(Stream strm)
            : this(strm.ReadFully())
        { }

        public DeviceImage(string fileName)
            : this(File.ReadAllBytes(fileName)) { }

        protected void ProcessImageData(float scaleFactor = 1.0f)
        {
            var options = new BitmapFactory.Options();
            // InSampleSize is the truncated inverse of scaleFactor: 1.0 gives 1, 0.5 gives 2, 0.3
            // gives 3, and a factor above 1 gives 0.
            options.InSampleSize = (int)(1.0f / scaleFactor);
            _image = BitmapFactory.DecodeByteArray(ImageData, 0, ImageData.Length, options);
            Size = new SizeF(_image.Width, _image.Height);
        }

        public byte[] ResizeImage(float width, float height)
        {
            return ResizeImageAndroid(width, height);
        }

        public byte[] ResizeImageAndroid(float width, float height)
        {
            // Sizes are truncated to whole pixels, e.g. 99.9 becomes 99, and filtering is off.
            var bitmap = Bitmap.CreateScaledBitmap(_image, (int)width, (int)height, false);
            using (var ms = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray();
            }
        }

        public static System.Drawing.Size GetImageDimensions(string imagePath)
        {
            // Load the image headers but not the image itself to discover the image size
            var width = -1;
            int height = -1;
            var options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(imagePath, options);
            width = options.OutWidth;
            height = options.OutHeight;

            return new System.Drawing.Size(width, height);
        }

        public static byte[] LoadImageScaled(string inFilePath, float scaleFactor)
        {
            byte[] data = null;
            using (var outStream = new MemoryStream())
            {
                // If resizing fails it is only logged, so the returned array can be empty.
                ResizeImageToStream(inFilePath, scaleFactor, outStream);
                data = outStream.ToArray();
            }
            return data;
        }

        public static void ResizeImage(string inFilePath, float scaleFactor, string outFilePath)
        {
            // Factors within 0.05 of 1, e.g. 0.97, skip decoding and copy the file unchanged; 0.9
            // goes through resampling.
            if (Math.Abs(scaleFactor - 1.0f) > 0.05)
            {
                using (var outStream = new FileStream(outFilePath, FileMode.Create))
                {
                    ResizeImageToStream(inFilePath, scaleFactor, outStream);
                }
            }
            else
            {
                Console.WriteLine("ResizeImage - copying from {0} to {1}", inFilePath, outFilePath);
                try
                {
                    // File.Copy without overwrite throws if the output already exists; that and
                    // other copy errors are logged, not rethrown.
                    File.Copy(inFilePath, outFilePath);
                }
                catch (Exception e)
                {
                    ErrorUtil.LogWarn(e, "Error copying image for resize");
                    Console.WriteLine("Error copying file: {0}", e);
                }
            }
        }

        public static void ResizeImageToStream(string inFilePath, float scaleFactor, Stream outStream)
        {
            Console.WriteLine("ResizeImageToStream({0}, {1}, <strm>)", inFilePath, scaleFactor);
            // Errors from decoding or compressing are logged and swallowed here, leaving outStream
            // with whatever was written.
            try
            {
                ResizeImageAndroid(inFilePath, scaleFactor, outStream);
            }
            catch (Exception e)
            {
                ErrorUtil.LogWarn(e, "ResizeImageToStream error");
            }
        }

        public static void ResizeImageToStream(Stream inFileStream, float scaleFactor, Stream outStream)
        {
            try
            {
                ResizeImageAndroid(inFileStream, scaleFactor, outStream);
            }
            catch (Exception e)
            {
                ErrorUtil.LogWarn(e, "ResizeImageToStream error");
            }
        }

        public static void ResizeImageAndroid(string inFilePath, float scaleFactor, Stream outStrm)
        {
            var options = new BitmapFactory.Options();
            options.InSampleSize = (int)(1.0f / scaleFactor);
            // Decoding and encoding happen in one pass; the bitmap is disposed after compressing,
            // and quality 80 differs from the instance resize.
            using (var bitmap = BitmapFactory.DecodeFile(inFilePath, options))
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, outStrm);
            }
        }

        /// <summary>
        /// Same as the file overload but decodes from inFileStream.
        /// </summary>
        public static void ResizeImageAndroid(Stream inFileStream, float scaleFactor, Stream outStrm)
        {
            var options = new BitmapFactory.Options();
            options.InSampleSize = (int)(1.0f / scaleFactor);
            using (var bitmap = BitmapFactory.DecodeStream(inFileStream, null, options))
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, outStrm);
            }
        }
    }
}
