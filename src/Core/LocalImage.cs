/*
 * Links one image to a check-in and keeps the image bytes in a separate `LocalImageData` row
 * referenced by `ImageDataId`. Built from a file path, it holds an unsaved `LocalImageData`.
 * `Save` stores that first so its client id can be recorded here, then saves this row. Bytes, file
 * path, thumbnail and deletion are all delegated to the data object.
 */
using System;
using Newtonsoft.Json.Linq;
using SQLite;

namespace zalraRen.Core
{
    [Table("local_images")]
    public class LocalImage : LocalModel
    {
        protected LocalImageData _imageData;
        /// <summary>
        /// The column is named `"guid"` but holds the owning check-in's guid; this image's own guid
        /// is `ClientGuid` in `client_guid`.
        /// </summary>
        [Indexed]
        [Column("guid")]
        public Guid CheckInGuid { get; set; }

        [Column("image_data_id")]
        public int ImageDataId { get; set; }
        [Column("image_size")]
        public int ImageSize { get; set; }

        /// <summary>
        /// Loaded by `ImageDataId` on first use, unless the path constructor already supplied an
        /// unsaved instance.
        /// </summary>
        [Ignore]
        protected LocalImageData ImageData
        {
            get
            {
                if (_imageData == null)
                {
                    _imageData = LocalModelDBConnection.DBConnection.GetModelWithClientId<LocalImageData>(this.ImageDataId);
                }
                return _imageData;
            }
        }

        public byte[] GetFullSizeImageBytes()
        {
            return ImageData.GetFullSizeImageBytes();
        }

        public LocalImage(){
        }

        public LocalImage(string filePath)
        {
            _imageData = new LocalImageData(filePath);
            // Measured from the source file when the image is created; later saves do not update
            // it.
            ImageSize = FileUtil.FileSize(filePath);
        }

        protected override void SetSynchronizePayload(JObject payload)
        {
            base.SetSynchronizePayload(payload);
            payload["check_in_guid"] = CheckInGuid.ToString();
        }

        public override void Save()
        {
            // The data row must be inserted first, because its client id is only known after that
            // save and must be copied here before this row is written.
            ImageData.Save();
            this.ImageDataId = this.ImageData.ClientId;
            base.Save();
        }

        public override void Delete()
        {
            ImageData.Delete();
            base.Delete();
        }

        [Ignore]
        public string ImageFilePath { get { return this.ImageData.GetImageFilePath(); } }

        [Ignore]
        public Xamarin.Forms.ImageSource ThumbnailImageSource { get { return this.ImageData.GetThumbnail(); } }
    }
}
