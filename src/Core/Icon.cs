/*
 * Maps rows of the icons table to image bytes and hands them out as streams or Xamarin.Forms image
 * sources. Lookups go by Identifier through the icons database connection. When no row matches,
 * they fall back to an asset path given by the caller or to one shared default icon loaded once
 * from the bundled assets. Dispose clears Data except on that shared icon, so disposing it does
 * not empty the cache.
 */
using System;
using System.IO;
using System.Linq;
using SQLite;
using Xamarin.Forms;


namespace zalraRen.Core
{
    [Table("icons")]
    public class Icon : ServerModel, IDisposable
    {
        protected static Icon _fallbackIcon;

        protected static Icon FallbackIcon
        {
            get
            {
                if (_fallbackIcon == null)
                {
                    _fallbackIcon = new Icon();
                    var fileName = Path.Combine("icons", "place_category", "medium", "other.png");
                    using (var assetStream = FileUtil.GetAssetStream(fileName))
                    {
                        _fallbackIcon.Data = assetStream.ReadFully();
                    }
                }
                return _fallbackIcon;
            }
        }

        protected static Icon GetFallbackIcon(string fallbackIconPath)
        {
            Icon fallbackIcon = null;
            // A caller-given path yields a new Icon on every call, which Dispose can clear;
            // without one the shared fallback is returned.
            if (fallbackIconPath != null)
            {
                fallbackIcon = new Icon();
                using (var assetStream = FileUtil.GetAssetStream(fallbackIconPath))
                {
                    fallbackIcon.Data = assetStream.ReadFully();
                }
            }
            if (fallbackIcon == null)
            {
                fallbackIcon = FallbackIcon;
            }
            return fallbackIcon;
        }

        public static Icon GetIconWithIdentifier(string identifier, string fallbackIconPath = null)
        {
            Icon icon = null;
            try
            {
                // First throws when no row matches; that is logged and the fallback is used
                // instead.
                icon = IconsDBConnection.DBConnection.Where<Icon>(v => (v.Identifier).Equals(identifier)).First();
            }
            catch (Exception e)
            {
                ErrorUtil.LogWarn(e, "Couldn't find icon with identifier: {0}", identifier);
            }
            if (icon == null) {  icon = GetFallbackIcon(fallbackIconPath); }
            return icon;
        }

        /// <summary>
        /// CALLER MUST DISPOSE OF STREAM
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public static Stream GetIconStream(string identifier, string fallbackIconPath = null)
        {
            using (var icon = GetIconWithIdentifier(identifier, fallbackIconPath))
            {
                // ImageStream wraps the byte array before Dispose nulls Data, so the returned
                // stream still holds the bytes.
                return icon.ImageStream;
            }
        }

        public static ImageSource GetIconImageSource(string identifier, string fallbackIconPath = null)
        {
            // The factory runs each time the image source asks for a stream, so every load queries
            // the database again.
            return ImageSource.FromStream(
                () =>
                {
                    using (var icon = GetIconWithIdentifier(identifier, fallbackIconPath))
                    {
                        return icon.ImageStream;
                    }
                });
        }

        [Column("identifier")]
        public string Identifier { get; set; }

        [Column("data")]
        public byte[] Data { get; set; }

        /// <summary>
        /// Reference comparison with the cached default; [Ignore] keeps this out of the table
        /// columns.
        /// </summary>
        [Ignore]
        public bool IsFallbackIcon { get { return this == _fallbackIcon; } }

        public Icon(){}

        public Stream ImageStream => new MemoryStream(Data);

        public void Dispose()
        {
            if (!IsFallbackIcon)
            {
                Data = null;
            }
        }
    }
}
