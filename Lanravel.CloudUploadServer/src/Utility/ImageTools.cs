/*
 * Converts image, XPS, Word, Excel and PDF files into JPEG or PNG streams that fit inside a given
 * width and height. Raster files go through GDI+. Word and Excel documents are printed by their
 * COM wrappers to a temporary XPS file on an installed XPS printer. PDF files are saved by Acrobat
 * to a temporary PNG. In each case the XPS or PNG path then rescales the result. The wrappers and
 * the chosen printer are static, created on first use and shared by later calls. Each public
 * converter returns null for a missing file or a non-positive size.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using System.IO.Packaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using Microsoft.Win32;
using Lanravel.CloudUploadServer.Utility.Apps;
using Lanravel.CloudUploadServer.Utility.Files;

namespace Lanravel.CloudUploadServer.Utility
{
    public static class ImageTools
    {
        #region ===== アプリケーション =====

        /// <summary>
        /// Each is created lazily by its matching converter and reused across calls;
        /// QuitApplication sets them to null so the next call starts a new instance.
        /// </summary>
        static Utility.Apps.Word Word = null;
        static Utility.Apps.Excel Excel = null;
        static Utility.Apps.Acro Acro = null;

        // 仮想XPSプリンタ
        private static string XpsPrinter = null;

        #endregion

        #region ===== GDI =====
        /// <summary>
        /// copy_exif chooses between keeping the source metadata as it is and baking the Exif
        /// orientation into the pixels instead.
        /// </summary>
        public static MemoryStream ImageFileToJpgStream(string file_path, int new_width, int new_height, int new_quality, bool copy_exif)
        {
            if (!File.Exists(file_path) || (new_width <= 0) || (new_height <= 0)) return null;

            Bitmap src_bitmap;
            try
            {
                src_bitmap = new Bitmap(file_path);
            }
            catch (ArgumentException)
            {
                return null;
            }
            if (copy_exif == false)
            {
                // Rotation runs before the fit check, so a 90 or 270 degree turn swaps width and
                // height first and the fit is computed on the displayed shape.
                Rotate(src_bitmap, JpgFile.GetExifOrientation(src_bitmap));

                // 画素を回転させたので Orientation は外す（ビューアで再び回転させない）
                if (src_bitmap.PropertyIdList.Contains(JpgFile.EXIF_TAG_ORIENTATION)) src_bitmap.RemovePropertyItem(JpgFile.EXIF_TAG_ORIENTATION);
            }

            Bitmap dst_bitmap;
            // Images are only shrunk, never enlarged, and using the smaller ratio keeps the
            // aspect. For example, 4000x3000 into 800x800 gives zoom = min(0.2, 0.267) = 0.2,
            // producing 800x600.
            if ((src_bitmap.Width > new_width) || (src_bitmap.Height > new_height))
            {
                double zoom = Math.Min((double)new_width / src_bitmap.Width, (double)new_height / src_bitmap.Height);
                dst_bitmap = new Bitmap(src_bitmap, (int)(src_bitmap.Width * zoom), (int)(src_bitmap.Height * zoom));
            }
            else
            {
                // No copy is made when the image already fits, so src and dst are the same object
                // from here on and must be disposed only once.
                dst_bitmap = src_bitmap;
            }

            // Metadata is copied only onto a newly scaled bitmap, since a shared object already
            // carries it.
            if ((copy_exif) && !ReferenceEquals(dst_bitmap, src_bitmap)) JpgFile.CopyExif(src_bitmap, dst_bitmap);

            EncoderParameters enc_parameters = new EncoderParameters(1);
            // Quality is clamped to 0..100, so 150 encodes at 100 and -5 at 0.
            enc_parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Math.Min(Math.Max(0, new_quality), 100));

            MemoryStream result = new MemoryStream();
            dst_bitmap.Save(result, GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg), enc_parameters);

            // ファイルのロックを解除する
            if (!ReferenceEquals(dst_bitmap, src_bitmap)) dst_bitmap.Dispose();
            src_bitmap.Dispose();

            return result;
        }

        /// <summary>
        /// Uses the same fit-inside rule as the JPEG path, but with no orientation or metadata
        /// handling and a PNG encoder.
        /// </summary>
        public static MemoryStream ImageFileToPngStream(string file_path, int new_width, int new_height)
        {
            if (!File.Exists(file_path) || (new_width <= 0) || (new_height <= 0)) return null;

            Bitmap src_bitmap;
            try
            {
                src_bitmap = new Bitmap(file_path);
            }
            catch (ArgumentException)
            {
                return null;
            }

            Bitmap dst_bitmap;
            if ((src_bitmap.Width > new_width) || (src_bitmap.Height > new_height))
            {
                double zoom = Math.Min((double)new_width / src_bitmap.Width, (double)new_height / src_bitmap.Height);
                dst_bitmap = new Bitmap(src_bitmap, (int)(src_bitmap.Width * zoom), (int)(src_bitmap.Height * zoom));
            }
            else
            {
                dst_bitmap = src_bitmap;
            }

            MemoryStream result = new MemoryStream();
            dst_bitmap.Save(result, System.Drawing.Imaging.ImageFormat.Png);

            // ファイルのロックを解除する
            if (!ReferenceEquals(dst_bitmap, src_bitmap)) dst_bitmap.Dispose();
            src_bitmap.Dispose();

            return result;
        }
        #endregion

        #region ===== XPS =====

        /// <summary>
        /// Renders the first page of an XPS file at 96 DPI, so one pixel equals one
        /// device-independent unit of page size, then scales it down to fit.
        /// </summary>
        public static MemoryStream XpsFileToPngStream(string file_path, int new_width, int new_height)
        {
            if (!File.Exists(file_path) || (new_width <= 0) || (new_height <= 0)) return null;

            XpsDocument xps_document;
            DocumentPage page = XpsFile.GetTopPage(file_path, out xps_document);
            if (page == null) return null;

            // RenderTargetBitmap オブジェクトを作成し、ページをレンダリングしてから文書を閉じる
            RenderTargetBitmap render_target_bitmap = new RenderTargetBitmap((int)page.Size.Width, (int)page.Size.Height, 96.0, 96.0, PixelFormats.Pbgra32);
            using (xps_document) render_target_bitmap.Render(page.Visual);

            BitmapSource source_bitmap;

            // Width and Height are doubles here, so the ratio is computed in floating point. For
            // example, an 816x1056 page into 400x400 gives zoom = min(0.49, 0.379) ≈ 0.379, about
            // 309x400.
            if ((render_target_bitmap.Width > new_width) || (render_target_bitmap.Height > new_height))
            {
                double zoom = Math.Min(new_width / render_target_bitmap.Width, new_height / render_target_bitmap.Height);
                source_bitmap = new TransformedBitmap(render_target_bitmap, new ScaleTransform(zoom, zoom));
            }
            else
            {
                source_bitmap = render_target_bitmap;
            }

            // PngBitmapEncoder オブジェクトを作成し
            PngBitmapEncoder png_bitmap_encoder = new PngBitmapEncoder();

            // RenderTargetBitmap に基づいて新しいビットマップ フレームを作成し、エンコーダに追加する
            png_bitmap_encoder.Frames.Add(BitmapFrame.Create(source_bitmap));

            // png 画像をストリームに保存する
            MemoryStream result = new MemoryStream();
            png_bitmap_encoder.Save(result);
            return result;
        }
        #endregion

        #region ===== Word =====

        /// <summary>
        /// Requires an XPS printer. Word prints the document to a temporary .xps file, which
        /// XpsFileToPngStream renders before the file is deleted.
        /// </summary>
        public static MemoryStream WordFileToPngStream(string file_path, int new_width, int new_height)
        {
            if (!File.Exists(file_path) || (new_width <= 0) || (new_height <= 0)) return null;

            if (!GetXPSPrinter()) return null;

            if (Word == null)
            {
                // The printer is switched only when the wrapper is first created; later calls
                // reuse Word with that printer still active.
                Word = new Utility.Apps.Word();

                Word.SetPrinter(XpsPrinter);
            }

            // GetTempFileName creates an empty .tmp file. Renaming it with an .xps suffix keeps
            // the unique name and leaves only the renamed file to delete.
            FileInfo temp_file_info = new FileInfo(Path.GetTempFileName());
            temp_file_info.MoveTo(temp_file_info.FullName + ".xps");

            Word.Print(file_path, temp_file_info.FullName);

            MemoryStream result = XpsFileToPngStream(temp_file_info.FullName, new_width, new_height);

            // Deleted only after conversion, by which time the XPS document has been closed either
            // by GetTopPage or by the using block in XpsFileToPngStream.
            temp_file_info.Delete();

            return result;
        }
        #endregion
        
        #region ===== Excel =====

        /// <summary>
        /// Follows the same temporary-XPS route as Word, but Excel receives the printer name on
        /// every Print call instead of having it set once.
        /// </summary>
        public static MemoryStream ExcelFileToPngStream(string file_path, int new_width, int new_height)
        {
            if (!File.Exists(file_path) || (new_width <= 0) || (new_height <= 0)) return null;

            if (!GetXPSPrinter()) return null;

            if (Excel == null)
            {
                Excel = new Utility.Apps.Excel();
            }

            FileInfo temp_file_info = new FileInfo(Path.GetTempFileName());
            temp_file_info.MoveTo(temp_file_info.FullName + ".xps");

            Excel.Print(file_path, XpsPrinter, temp_file_info.FullName);

            MemoryStream result = XpsFileToPngStream(temp_file_info.FullName, new_width, new_height);

            temp_file_info.Delete();

            return result;
        }
        #endregion

        #region ===== Pdf =====

        /// <summary>
        /// No printer is needed: Acrobat saves the PDF straight to a temporary PNG, which
        /// ImageFileToPngStream then scales.
        /// </summary>
        public static MemoryStream PdfFileToPngStream(string file_path, int new_width, int new_height)
        {
            if (!File.Exists(file_path) || (new_width <= 0) || (new_height <= 0)) return null;

            if (Acro == null)
            {
                Acro = new Utility.Apps.Acro();
            }

            FileInfo temp_file_info = new FileInfo(Path.GetTempFileName());
            temp_file_info.MoveTo(temp_file_info.FullName + ".png");

            Acro.PrintToPng(file_path, temp_file_info.FullName);

            MemoryStream result = ImageFileToPngStream(temp_file_info.FullName, new_width, new_height);

            temp_file_info.Delete();

            return result;
        }
        #endregion


        //-----------------------------------------------------------------------
        // アプリケーションを終了する
        //  (引数)
        //    - 無し
        //  (戻り値)
        //    - 無し
        //-----------------------------------------------------------------------
        public static void QuitApplication()
        {
            // Each wrapper quits its application and is set to null so the next conversion call
            // recreates it; the chosen XPS printer stays cached.
            if (Word != null)
            {
                Word.DestroyApplication();
                Word = null;
            }
            if (Excel != null)
            {
                Excel.DestroyApplication();
                Excel = null;
            }
            if (Acro != null)
            {
                Acro.DestroyApplication();
                Acro = null;
            }
        }
        //-----------------------------------------------------------------------


        #region ===== Rotate =====


        // Orientation 値から画像を回転させる
        private static void Rotate(Bitmap bitmap, JpgFile.ExifOrientation orientation)
        {
            // Applies the RotateFlip that turns a stored image upright for each Exif orientation;
            // for example, RightTop (6) is rotated 90 degrees clockwise. Default shares value 1
            // with TopLeft, and values outside 1..8 leave the bitmap unchanged.
            switch (orientation)
            {
                case JpgFile.ExifOrientation.Default:
                    break;
                case JpgFile.ExifOrientation.TopRight:
                    bitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
                    break;
                case JpgFile.ExifOrientation.BottomRight:
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case JpgFile.ExifOrientation.BottomLeft:
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                    break;
                case JpgFile.ExifOrientation.LeftTop:
                    bitmap.RotateFlip(RotateFlipType.Rotate90FlipX);
                    break;
                case JpgFile.ExifOrientation.RightTop:
                    bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case JpgFile.ExifOrientation.RightBottom:
                    bitmap.RotateFlip(RotateFlipType.Rotate270FlipX);
                    break;
                case JpgFile.ExifOrientation.LeftBottom:
                    bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
            }
        }
        #endregion

        #region ImageCodecInfo取得関数
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // A linear search that matches each codec's FormatID against the format's Guid;
            // returns null when no encoder is installed for that format.
            foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageEncoders())
            {
                if (encoder.FormatID == format.Guid)
                {
                    return encoder;
                }
            }
            return null;
        }
        #endregion

        #region ===== プリンタ関連 =====
        private static bool GetXPSPrinter()
        {
            // XpsPrinter is null before the first lookup and an empty string after a lookup that
            // found nothing, so the installed-printer list is read at most once per process.
            if (XpsPrinter == null)
            {
                string[] printers = new string[PrinterSettings.InstalledPrinters.Count];
                PrinterSettings.InstalledPrinters.CopyTo(printers, 0);

                // An exact name match is preferred. Otherwise the first printer whose name
                // contains XPS in any letter case is taken, for example a name with "xps" in
                // lowercase.
                XpsPrinter = printers.FirstOrDefault(item => item == "Microsoft XPS Document Writer");
                if (XpsPrinter == null)
                {
                    XpsPrinter = printers.FirstOrDefault(item => item.ToUpper().Contains("XPS"));
                    if (XpsPrinter == null)
                    {
                        XpsPrinter = "";
                    }
                }
            }
            return (XpsPrinter != "");
        }
        #endregion

    }
}
