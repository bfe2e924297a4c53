/*
 * Reads and copies Exif metadata stored as GDI+ property items on a Bitmap. GetExifOrientation
 * looks up the Orientation tag through GetExifTagValue, which turns a property's raw bytes into a
 * number according to its Exif value type. When the tag is missing or has an unhandled type,
 * GetExifOrientation falls back to TopLeft. CopyExif replaces all metadata on one bitmap with the
 * metadata of another.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

namespace Lanravel.CloudUploadServer.Utility.Files
{
    public static class JpgFile
    {
        #region ===== Bitmap Exif 関数 =====

        /// <summary>
        /// Values 1 through 8 in Exif order; Default is another name for TopLeft, value 1.
        /// </summary>
        public enum ExifOrientation : int
        {
            TopLeft = 1, TopRight, BottomRight, BottomLeft, LeftTop, RightTop, RightBottom, LeftBottom, Default = TopLeft
        }

        enum ExifValueType : int
        {
            BYTE = 1, ASCII = 2, SHORT = 3, LONG = 4, RATIONAL = 5, UNDEFINED = 7, SLONG = 9, SRATIONAL = 10
        }

        public const int EXIF_TAG_ORIENTATION = 274;   // Exif Tag ID for Orientation

        public static void CopyExif(Bitmap source, Bitmap destination)
        {
            if ((source == null) || (destination == null)) return;

            // PropertyIdList is fetched again on each pass, so the loop ends once the destination
            // holds no items.
            while (destination.PropertyIdList.Count() != 0)
            {
                destination.RemovePropertyItem(destination.PropertyIdList[0]);
            }
            for (int i = 0, n = source.PropertyIdList.Count(); i < n; ++i)
            {
                destination.SetPropertyItem(source.GetPropertyItem(source.PropertyIdList[i]));
            }
        }

        public static ExifOrientation GetExifOrientation(Bitmap bitmap)
        {
            object result = GetExifTagValue(bitmap, EXIF_TAG_ORIENTATION);
            // Unboxes the value as UInt16, the SHORT type Exif uses for Orientation. A missing or
            // unhandled tag yields TopLeft, for example on an image with no Exif data.
            return ((result != null) ? (ExifOrientation)(UInt16)result : ExifOrientation.TopLeft);
        }

        // Exif Tag から値を取得
        private static object GetExifTagValue(Bitmap bitmap, int tag_id)
        {
            if (bitmap == null) return null;

            var property_item = bitmap.PropertyItems.FirstOrDefault(item => item.Id == tag_id);
            if (property_item != null)
            {
                // Only the first value is decoded, read from offset 0; ASCII, rational and any
                // other types give null.
                switch ((ExifValueType)property_item.Type)
                {
                    case ExifValueType.ASCII:                                   // Ascii Type
                        break;
                    case ExifValueType.BYTE:                                    // Byte Type
                        return property_item.Value[0];
                    case ExifValueType.SHORT:                                   // Short Type
                        return BitConverter.ToUInt16(property_item.Value, 0);
                    case ExifValueType.LONG:                                    // Long Type
                        return BitConverter.ToUInt32(property_item.Value, 0);
                    case ExifValueType.SLONG:                                   // Signed Long Type
                        return BitConverter.ToInt32(property_item.Value, 0);
                }
            }
            return null;
        }

        #endregion
    }
}
