/*
 * Static helpers for files on the device: hashing, sizes, reading text, gzip compression, folders
 * in the app's storage, recursive deletion, and copying bundled Android assets out to files. The
 * folder getters create their folder when it is absent and return its path. Asset access goes
 * through the Assets of MainActivity.theMainActivity, so it only works once that activity is set.
 * Backup exclusion is requested in several places, but SetSkipBackup has no effect here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using System.IO.Compression;
using Java.Net;

using files = Android.OS.Environment;

using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.App;

using zalraRen.forms.Droid;


namespace zalraRen.Core
{
	public class FileUtil
	{
		public FileUtil ()
		{
		}
        /// <summary>
        /// Returns the hash of the file's bytes as 32 lowercase hex characters: BitConverter gives
        /// pairs such as AB-01, then the dashes are removed and the text is lowered.
        /// </summary>
        public static string MD5(string filePath) 
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
                }
            }
        }

        /// <summary>
        /// Keeps the first 10 of those 32 characters, a shorter fingerprint that collides more
        /// readily than the full hash.
        /// </summary>
        public static string MD5Short(string filePath) 
        {
            var result = MD5(filePath);
            if (result != null && result.Length > 10) 
            {
                result = result.Substring(0, 10);
            }
            return result;
        }

        public static bool FileExists(string filePath) 
        {
            return File.Exists(filePath);
        }

        public static void Delete(string filePath) 
        {
            if (FileExists(filePath)) 
            {
                File.Delete(filePath);
            }
        }

        public static void Move(string sourcePath, string targetPath) 
        {
            File.Move(sourcePath, targetPath);
        }

	    public static string Basename(string filePath) 
        {
			return Path.GetFileName(filePath);
		}

        /// <summary>
        /// Returns -1 when the file is missing, so callers can tell a missing file from an empty
        /// one of size 0.
        /// </summary>
        public static int FileSize(string filePath) 
        {
            var result = -1;
            if (FileExists(filePath))
            {
                FileInfo info = new FileInfo(filePath);
                result = (int) info.Length;
            }
            return result;
        }

        public static string ReadTextFile(string filePath) 
        {
            string result = null;
            using (var reader = File.OpenText(filePath))
            {
                result = reader.ReadToEnd();
            }
            return result;
        }

        /// <summary>
        /// Writes the gzip copy next to the original as name.gz and keeps the original; hidden
        /// files and files already ending in .gz are skipped, and an existing .gz target is
        /// overwritten by File.Create.
        /// </summary>
        public static void Compress(string filePath) 
        {
            FileInfo fileToCompress = new FileInfo(filePath);
            using (FileStream originalFileStream = fileToCompress.OpenRead())
            {
                // Uses the non-short-circuit &, so both tests are evaluated, with the same result
                // as &&.
                if ((File.GetAttributes(fileToCompress.FullName) & FileAttributes.Hidden) != FileAttributes.Hidden & fileToCompress.Extension != ".gz")
                {
                    using (FileStream compressedFileStream = File.Create(fileToCompress.FullName + ".gz"))
                    {
                        using (GZipStream compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                        {
                            originalFileStream.CopyTo(compressionStream);
                            Console.WriteLine("Compressed {0} from {1} to {2} bytes.", fileToCompress.Name, fileToCompress.Length.ToString(), compressedFileStream.Length.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decompresses a gzip file into destFilePath, creating or overwriting it, and leaves the
        /// source file in place.
        /// </summary>
        public static void Decompress(string filePath, string destFilePath)
		{
            FileInfo fileToDecompress = new FileInfo(filePath);
            using (FileStream originalFileStream = fileToDecompress.OpenRead()) 
            {
                using (FileStream decompressedFileStream = File.Create(destFilePath))
                {
                    using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                    {
                        decompressionStream.CopyTo(decompressedFileStream);
                        Console.WriteLine("Decompressed: {0}", fileToDecompress.Name);
                    }
                }
            }
		}

        /// <summary>
        /// The same gzip decoding done in memory: the output stream is rewound and copied into an
        /// array sized to its exact length.
        /// </summary>
        public static byte[] DecompressBytes(byte[] data)
        {
			byte[] decompressedData = null;
            using (var decompressedStream = new MemoryStream())
            using (var inputStream = new MemoryStream(data))
            using (var zipStream = new GZipStream(inputStream, CompressionMode.Decompress))
            {
				zipStream.CopyTo(decompressedStream);
				decompressedData = new byte[decompressedStream.Length];
				decompressedStream.Seek(0, SeekOrigin.Begin);
				decompressedStream.Read(decompressedData, 0, (int)decompressedStream.Length);
                return decompressedData;
            }
        }

        /// <summary>
        /// File.Copy without an overwrite flag throws if destPath already exists.
        /// </summary>
        public static void CopyNoBackup(string sourcePath, string destPath)
        {
            File.Copy(sourcePath, destPath);
            SetSkipBackup(destPath, true);
        }

        public static void SetSkipBackup(string sourcePath, bool value)
        {
            // This functionality is not currently available on Android.
        }

        public static string GetTempPath() 
        {
            // Returns documents/temp, creating it when absent.
            string documentsPath = Path.Combine(GetDocumentsPath(), "temp");
            if (!Directory.Exists(documentsPath))
            {
                Directory.CreateDirectory(documentsPath);
                SetSkipBackup(documentsPath, true);
            }

            // The throw and catch only build an exception for the warning log; the path is
            // returned whether or not the folder exists.
            if (!Directory.Exists(documentsPath)) 
            {
                try 
                {
                    throw new Exception($"could not create folder: {documentsPath}");
                }
                catch (Exception ex) 
                {
                    ErrorUtil.LogWarn(ex, "Error creating folder!");
                }
                
            }

            return documentsPath;
        }

        /// <summary>
        /// Empties temp by deleting the whole folder, then calls GetTempPath again so it is
        /// recreated empty.
        /// </summary>
        public static string GetTempPathClean() 
        {
            var tempFolder = GetTempPath();
            NukeFolder(tempFolder);
            return GetTempPath();
        }

        /// <summary>
        /// Deletes depth-first: files, then each subfolder by recursion, then the now-empty folder
        /// itself, since Directory.Delete without the recursive flag needs an empty directory. A
        /// missing folder is left alone.
        /// </summary>
        public static void NukeFolder(string destFolder)
        {
            if (Directory.Exists(destFolder)) 
            {
                var destDir = new DirectoryInfo(destFolder);
                foreach (var file in destDir.GetFiles())
                {
                    file.Delete(); 
                }
                foreach (var subDir in destDir.GetDirectories()) 
                {
                    NukeFolder(subDir.FullName);
                }
                Directory.Delete(destFolder);
            }
        }
        public static string GetDocumentsPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        public static void NukeNewPlaceTempPath() 
        {
            NukeFolder(GetNewPlaceTempPath());
        }

        /// <summary>
        /// Unlike the temp and images folders, this one sits under LocalApplicationData rather than
        /// the documents folder, and no skip-backup call is made for it.
        /// </summary>
        public static string GetNewPlaceTempPath() 
        {
            string newPlacePath = Path.Combine(GetLibraryPath(), "new_place_tmp");
            if (!Directory.Exists(newPlacePath)) 
            {
                Directory.CreateDirectory(newPlacePath);
            }
            if (!Directory.Exists(newPlacePath)) 
            {
                try
                {
                    throw new Exception($"could not create folder: {newPlacePath}");
                }
                catch (Exception ex)
                {
                    ErrorUtil.LogWarn(ex, "Error creating folder!");
                }
            }
            return newPlacePath;
        }

        public static string GetImagesPath()
        {
            string imagesPath = Path.Combine(GetDocumentsPath(), "images");
            if (!Directory.Exists(imagesPath))
            {
                Directory.CreateDirectory(imagesPath);
                SetSkipBackup(imagesPath, true);
            }
            return imagesPath;
        }

        /// <summary>
        /// Sums the bytes of files directly inside the images folder whose extension is exactly
        /// .jpg; the match is case-sensitive, so .JPG or .jpeg files and anything in subfolders are
        /// not counted.
        /// </summary>
        public static int GetImagesSize() 
        {
            var path = GetImagesPath();
            int imagesSize = 0;
            foreach (var imageFile in Directory.EnumerateFiles(path))
            {
                var fileExtension = Path.GetExtension(imageFile);
                if (fileExtension == ".jpg")
                {
                    imagesSize += FileUtil.FileSize(imageFile);
                }
            }
            return imagesSize;
        }

        public static string GetLibraryPath() 
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        /// <summary>
        /// Opens a file from the app's bundled assets by name and extension through the main
        /// activity's asset manager.
        /// </summary>
        public static Stream GetAssetStream(string filename, string extension) {
            return MainActivity.theMainActivity.Assets.Open(filename + "." + extension);
        }

        /// <summary>
        /// Splits at the last dot, so default_preferences.json gives the name default_preferences
        /// and the extension json. The name must have an extension, because Substring(1) on the
        /// empty result of GetExtension throws.
        /// </summary>
        public static Stream GetAssetStream(string filename) {
            string extension = Path.GetExtension(filename).Substring(1);
            string filenameNoExtension = filename.Substring(0, filename.Length - (extension.Length + 1));
            return GetAssetStream(filenameNoExtension, extension);
        }

        /// <summary>
        /// Lists only the root of the assets, so an asset inside a subfolder is reported as
        /// missing.
        /// </summary>
        public static bool AssetExists(string filename, string extension) {
            var fullname = filename + "." + extension;
            return MainActivity.theMainActivity.Assets.List("").Contains(fullname);
        }

        /// <summary>
        /// Copies in 4 KB chunks into destination, which FileMode.Create creates new or truncates.
        /// It returns false only for a null asset stream; failures while opening or copying surface
        /// as exceptions rather than false.
        /// </summary>
        public static bool CopyAssetTo(string assetName, string assetExtension, string destination) {
            bool success = false;
            Stream assetStream = GetAssetStream(assetName, assetExtension);
            if (assetStream != null) {
                FileStream fileStream = new FileStream(destination, FileMode.Create);
                byte[] buffer = new byte[4*1024];
                int length = 0;
                while((length = assetStream.Read(buffer, 0, 4*1024))>0)
                {
                    fileStream.Write(buffer, 0, length); }
                ;
                fileStream.Close();
                assetStream.Close();
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Runs the same copy, then makes the skip-backup call only when the copy reports success.
        /// </summary>
        public static bool CopyAssetNoBackup(string assetName, string assetExtension, string destination) {
            var success = CopyAssetTo(assetName, assetExtension, destination);
            if (success) {
                SetSkipBackup(destination, true);
            }
            return success;
        }
    }
}
