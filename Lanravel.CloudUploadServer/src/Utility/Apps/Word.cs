/*
 * Drives Word through COM to print a document to a file. CreateApplication starts a hidden Word
 * and records its active printer. SetPrinter then switches the printer Word prints to, and
 * DestroyApplication puts the recorded printer back before quitting. Print opens the document,
 * prints one range of it with print-to-file on so the output goes to print_file_path, and closes
 * it without saving. The Word interop calls take every optional argument as ref object, which is
 * why there are so many Type.Missing locals.
 */
using Microsoft.Office.Interop.Word;
using System;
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
    public class Word
    {
        #region ===== Static Parameters =====

        /// <summary>
        /// Background off makes PrintOut wait until Word has finished printing, so the document can
        /// be closed right afterwards. Append off means an existing output file is overwritten
        /// rather than extended.
        /// </summary>
        const bool PRINTOUT_BACKGROUND = false;     // バックグラウンド印刷
        const bool PRINTOUT_APPEND = false;         // ファイルへ追加印刷
        const bool PRINTOUT_PRINT_TO_FILE = true;   // ファイルへ印刷
        /// <summary>
        /// Numbered from 1, so CurrentPage, the value Print uses, is passed as 2.
        /// </summary>
        enum PrintOutRange // 印刷範囲
        {
            AllDocument = 1, CurrentPage, FromTo, RangeOfPages, Selection
        }

        /// <summary>
        /// Print closes documents with DoNotSave (0), so changes made while the document was open
        /// are not written back.
        /// </summary>
        enum CloseSaveChanges // ファイルの保存
        {
            PromptToSave = -2, Save = -1, DoNotSave = 0
        }
        #endregion

        Microsoft.Office.Interop.Word._Application WordApp;

        /// <summary>
        /// The printer that was active when Word started. It stays empty until CreateApplication
        /// succeeds, and DestroyApplication restores it.
        /// </summary>
        private string DefaultPrinter;

        #region ===== Constructor / Destructor =====

        public Word()
        {
            WordApp = null;

            DefaultPrinter = "";

            CreateApplication();
        }

        ~Word()
        {
            DestroyApplication();
        }

        #endregion


        public bool CreateApplication()
        {
            if (WordApp != null) return true;

            try
            {
                Type type = Type.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046"));
                WordApp = (Microsoft.Office.Interop.Word.Application)Activator.CreateInstance(type);

                WordApp.Visible = false;

                // Recorded before any SetPrinter call, so DestroyApplication can undo the switch.
                DefaultPrinter = WordApp.ActivePrinter;
            }
            catch (System.Exception)
            {
                DestroyApplication();
                return false;
            }
            return true;
        }

        public void DestroyApplication()
        {
            if (WordApp == null) return;

            // Writes ActivePrinter only when it differs from the recorded printer.
            if (WordApp.ActivePrinter != DefaultPrinter)
            {
                WordApp.ActivePrinter = DefaultPrinter;
            }

            try
            {
                object missing1 = Type.Missing;
                object missing2 = Type.Missing;
                object missing3 = Type.Missing;
                WordApp.Quit(ref missing1, ref missing2, ref missing3);
            }
            finally
            {
                // Set to null in finally, so the wrapper counts as closed even when Quit throws;
                // the exception still reaches the caller.
                WordApp = null;
            }
        }

        /// <summary>
        /// Returns false only when Word never started. Any exception Word raises while
        /// ActivePrinter is being set reaches the caller.
        /// </summary>
        public bool SetPrinter(string printer_name)
        {
            if (WordApp == null) return false;

            WordApp.ActivePrinter = printer_name;
            return true;
        }

        public bool Print(string word_file_path, string print_file_path)
        {
            if (WordApp == null) return false;

            try
            {
                // Each ref argument needs its own variable. Only the file name is supplied; the
                // rest are Type.Missing so that Word applies its defaults.
                object oFileName = word_file_path;
                object missing1 = Type.Missing;
                object missing2 = Type.Missing;
                object missing3 = Type.Missing;
                object missing4 = Type.Missing;
                object missing5 = Type.Missing;
                object missing6 = Type.Missing;
                object missing7 = Type.Missing;
                object missing8 = Type.Missing;
                object missing9 = Type.Missing;
                object missing10 = Type.Missing;
                object missing11 = Type.Missing;
                object missing12 = Type.Missing;
                object missing13 = Type.Missing;
                object missing14 = Type.Missing;
                object missing15 = Type.Missing;
                Microsoft.Office.Interop.Word._Document WordDocument = WordApp.Documents.Open(
                    ref oFileName,
                    ref missing1, ref missing2, ref missing3, ref missing4,
                    ref missing5, ref missing6, ref missing7, ref missing8, ref missing9, ref missing10,
                    ref missing11, ref missing12, ref missing13, ref missing14, ref missing15);
                WordApp.Visible = false;

                object oBackground = PRINTOUT_BACKGROUND;  // バックグラウンド印刷
                object oAppend = PRINTOUT_APPEND;          // ファイルへ追加印刷

                // 印刷範囲
                object oRange = (int)PrintOutRange.CurrentPage;
                // The output path goes in as OutputFileName. With PrintToFile set further down,
                // Word writes there instead of sending the job to the device.
                object oOutputFileName = print_file_path;
                object oMissing1 = Type.Missing;
                object oMissing2 = Type.Missing;
                object oMissing3 = Type.Missing;
                object oMissing4 = Type.Missing;
                object oMissing5 = Type.Missing;
                object oMissing6 = Type.Missing;
                object oPrintToFile = PRINTOUT_PRINT_TO_FILE;  // ファイルへ印刷（出力先は oOutputFileName）
                object oMissing8 = Type.Missing;
                object oMissing9 = Type.Missing;
                object oMissing10 = Type.Missing;
                object oMissing11 = Type.Missing;
                object oMissing12 = Type.Missing;
                object oMissing13 = Type.Missing;
                object oMissing14 = Type.Missing;
                // No printer argument is passed here, so the document prints on whichever printer
                // was last chosen through SetPrinter.
                WordDocument.PrintOut(ref oBackground, ref oAppend, ref oRange, ref oOutputFileName,
                    ref oMissing1, ref oMissing2, ref oMissing3, ref oMissing4, ref oMissing5,
                    ref oMissing6, ref oPrintToFile, ref oMissing8, ref oMissing9, ref oMissing10,
                    ref oMissing11, ref oMissing12, ref oMissing13, ref oMissing14);

                object oSaveChanges = CloseSaveChanges.DoNotSave;
                object oMissing16 = Type.Missing;
                object oMissing17 = Type.Missing;
                WordDocument.Close(ref oSaveChanges, ref oMissing16, ref oMissing17);
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }
    }
}
