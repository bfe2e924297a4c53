/*
 * Drives Excel through COM to print a workbook's active sheet to a file on a named printer. The
 * constructor starts a hidden Excel with alerts turned off, so no dialog blocks automation. Print
 * opens the workbook, prints page 1 of the active sheet as one collated copy to print_file_path,
 * and closes the workbook without saving. DestroyApplication quits Excel, either from a direct
 * call or from the finalizer. Print and CreateApplication report failures as false.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices.Expando;
using System.Reflection;

namespace Lanravel.CloudUploadServer.Utility.Apps
{
    public class Excel
    {
        #region ===== Static Parameters =====

        /// <summary>
        /// These are positional PrintOut arguments. From and To are both 1, which limits output to
        /// the first page. Print-to-file sends the output to the path passed with the call instead
        /// of to the device.
        /// </summary>
        const int PRINTOUT_FROM = 1;                // From
        const int PRINTOUT_TO = 1;                  // To
        const int PRINTOUT_COPIES = 1;              // Copies
        const bool PRINTOUT_PREVIEW = false;        // Preview
        const bool PRINTOUT_PRINT_TO_FILE = true;   // Print To File
        const bool PRINTOUT_COLLATE = true;         // Use Collate (Collated Copies)
        /// <summary>
        /// Passed to Workbook.Close so that any changes made while the workbook was open are
        /// discarded.
        /// </summary>
        const bool CLOSE_SAVE_CHANGES = false;

        #endregion

        Microsoft.Office.Interop.Excel._Application ExcelApp;

        #region ===== Constructor / Destructor =====

        public Excel()
        {
            ExcelApp = null;

            CreateApplication();
        }

        ~Excel()
        {
            DestroyApplication();
        }

        #endregion


        public bool CreateApplication()
        {
            if (ExcelApp != null) return true;

            try
            {
                Type type = Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
                ExcelApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(type);

                ExcelApp.Visible = false;
                ExcelApp.DisplayAlerts = false;
            }
            catch (System.Exception)
            {
                DestroyApplication();
                return false;
            }
            return true;
        }

        // Excelアプリケーションを終了する
        public void DestroyApplication()
        {
            if (ExcelApp == null) return;

            try
            {
                ExcelApp.Quit();
            }
            finally
            {
                // Set to null in finally, so a failing Quit still leaves the wrapper marked
                // closed; the exception itself propagates to the caller.
                ExcelApp = null;
            }
        }

        // ファイルを印刷をする
        public bool Print(string excel_file_path, string printer_name, string print_file_path)
        {
            if (ExcelApp == null) return false;

            try
            {
                // Only the file name is given; the fourteen remaining optional Open parameters are
                // filled with Type.Missing so that Excel uses its defaults.
                Microsoft.Office.Interop.Excel._Workbook ExcelBook = ExcelApp.Workbooks.Open(
                    excel_file_path, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                ExcelApp.Visible = false;

                ExcelBook.ActiveSheet.PrintOut(
                    PRINTOUT_FROM, PRINTOUT_TO, PRINTOUT_COPIES, PRINTOUT_PREVIEW,
                    printer_name, PRINTOUT_PRINT_TO_FILE, PRINTOUT_COLLATE, print_file_path);

                ExcelBook.Close(CLOSE_SAVE_CHANGES, Type.Missing, Type.Missing);
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }
    }
}
