/*
 * Keeps an image's data as files in the images directory named after `ClientGuid`: the full image
 * as `{guid}.jpg` and a thumbnail as `{guid}_thumbnail.jpg`. The database row itself carries no
 * bytes. A new instance remembers a source path. `Save` inserts the row, which produces the guid,
 * then copies the source file and writes the thumbnail, then forgets the source. Until then, bytes
 * and thumbnails are read straight from the source file.
 */
using SQLite;
using Xamarin.Forms;
using System.IO;
using System.Drawing;
using System;

namespace zalraRen.Core
{
    [Table("local_image_datas")]
    public class LocalImageData : LocalModel
    {
        protected string _sourceFilePath;

        /// <summary>
        /// The getter always returns null, so no bytes are written to the column. A non-null
        /// assigned value is written to the image file when that file is missing or has a different
        /// size.
        /// </summary>
        [Column("image_data")]
        public byte[] ImageData {
            get { return null; }
            set {
                if (value != null)
                {
                    string theFile = this.GetFilePath();
                    if (File.Exists(theFile) == false || value.Length != FileUtil.FileSize(theFile)){
                        File.WriteAllBytes(theFile, value);
                    }
                }
            }
        }

        public LocalImageData()
        {
        }

        public LocalImageData(string sourceFilePath)
        {
            _sourceFilePath = sourceFilePath;
        }

        public string GetImageFilePath()
        {
            return GetFilePath();
        }
        protected string GetFilePath()
        {
            string fileName = string.Format("{0}.jpg", ClientGuid);
            return Path.Combine(FileUtil.GetImagesPath(), fileName);
        }
        protected string GetThumbnailPath()
        {
            string fileName = string.Format("{0}_thumbnail.jpg", ClientGuid);
            return Path.Combine(FileUtil.GetImagesPath(), fileName);
        }

        /// <summary>
        /// Fits the longest side to 128 pixels without enlarging. For example, 4000x3000 gives
        /// 0.032 and 100x80 gives 1.28, capped to 1. A longest side of 0 gives infinity, which is
        /// also capped to 1.
        /// </summary>
        protected float GetThumbnailScaleFactor(string sourceFilePath)
        {
            System.Drawing.Size imageDimensions = DeviceImage.GetImageDimensions(sourceFilePath);
            int longest = Math.Max(imageDimensions.Width, imageDimensions.Height);
            float scale = (float)(128.0 / longest);
            if (scale > 1) { scale = 1; }
            return scale;
        }

        public override void Save()
        {
            // The base save runs first because inserting a new row generates the guid the file
            // names are built from.
            base.Save();
            if(_sourceFilePath != null){
                string dataDirectoryFilePath = GetFilePath();
                string dataDirectoryThumbnailPath = GetThumbnailPath();
                FileUtil.CopyNoBackup(_sourceFilePath, dataDirectoryFilePath);
                // The thumbnail is cut from the copied file, while the scale is measured on the
                // source. Clearing the source path afterwards switches reads to the stored files.
                DeviceImage.ResizeImage(dataDirectoryFilePath, GetThumbnailScaleFactor(_sourceFilePath), dataDirectoryThumbnailPath);
                _sourceFilePath = null;
            }
        }

        public override void Delete()
        {
            // For an image never saved, its source file itself is deleted.
            if (_sourceFilePath != null){
                FileUtil.Delete(_sourceFilePath);
            }
            // Stored files exist only once the row was saved, so they are removed only in that
            // case.
            if (this.ExistsInDatabase)
            {
                FileUtil.Delete(GetFilePath());
                FileUtil.Delete(GetThumbnailPath());
            }
            base.Delete();
        }

        public byte[] GetFullSizeImageBytes()
        {
            string filePath = null;
            if (_sourceFilePath != null) { filePath = _sourceFilePath; }
            else { filePath = GetFilePath(); }

            return File.ReadAllBytes(filePath);
        }

        public ImageSource GetThumbnail()
        {
            ImageSource src = null;
            if (_sourceFilePath != null)
            {
                // The path is taken now: Save clears the field, and the stream may be asked for later.
                string sourceFilePath = _sourceFilePath;
                src = ImageSource.FromStream(() => {
                    return new MemoryStream(DeviceImage.LoadImageScaled(sourceFilePath, GetThumbnailScaleFactor(sourceFilePath)));
                });
            }
            else
            {
                string thumbPath = GetThumbnailPath();
                // A missing thumbnail file is rebuilt from the full image before it is used.
                if (File.Exists(thumbPath) == false) { DeviceImage.ResizeImage(GetFilePath(), GetThumbnailScaleFactor(GetFilePath()), thumbPath); }
                src = ImageSource.FromFile(thumbPath);
            }
            return src;
        }
    }
}
