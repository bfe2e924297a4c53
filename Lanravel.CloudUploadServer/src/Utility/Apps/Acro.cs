/*
 * Drives Acrobat through COM to turn a PDF into a PNG file. The constructor starts the application
 * object. PrintToPng opens the PDF as a separate document object and asks that document's
 * JavaScript object to save it in PNG form. DestroyApplication, called directly or from the
 * finalizer, closes all documents and exits. PrintToPng and CreateApplication report failure as
 * false instead of throwing.
 */
using Acrobat;
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices.Expando;

namespace Lanravel.CloudUploadServer.Utility.Apps
{
    public class Acro
    {
        Acrobat.CAcroApp AcroApp;

        #region ===== Constructor / Destructor =====

        public Acro()
        {
            AcroApp = null;

            CreateApplication();
        }

        ~Acro()
        {
            DestroyApplication();
        }

        #endregion

        public bool CreateApplication()
        {
            // Repeated calls reuse the existing instance, so Acrobat is started only once.
            if (AcroApp != null) return true;

            try
            {
                Type type = Type.GetTypeFromCLSID(new Guid("85DE1C45-2C66-101B-B02E-04021C009402"));
                AcroApp = (Acrobat.AcroApp)Activator.CreateInstance(type);
            }
            catch (System.Exception)
            {
                // Clears any partly created state so that AcroApp stays null and PrintToPng keeps
                // returning false.
                DestroyApplication();
                return false;
            }
            return true;
        }

        public void DestroyApplication()
        {
            if (AcroApp == null) return;

            try
            {
                AcroApp.CloseAllDocs();
                AcroApp.Exit();
            }
            finally
            {
                // Set to null in finally, so the wrapper counts as closed even if CloseAllDocs or
                // Exit throws; that exception still propagates to the caller.
                AcroApp = null;
            }
        }

        public bool PrintToPng(string pdf_file_path, string png_file_path)
        {
            // Returns false without touching any file when the constructor could not start
            // Acrobat.
            if (AcroApp == null) return false;

            try
            {
                Type type = Type.GetTypeFromCLSID(new Guid("FF76CB60-2E68-101B-B02E-04021C009402"));
                Acrobat.CAcroPDDoc AcroDoc = (Acrobat.AcroPDDoc)Activator.CreateInstance(type);

                AcroDoc.Open(pdf_file_path);

                // JSObject は IDisposable ではないので COM オブジェクトとして解放する
                dynamic JSObject = AcroDoc.GetJSObject();
                JSObject.SaveAs(png_file_path, "com.adobe.acrobat.png");
                Marshal.ReleaseComObject(JSObject);

                AcroDoc.Close();
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }
    }
}
