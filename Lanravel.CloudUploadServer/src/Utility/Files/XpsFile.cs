/*
 * Opens an XPS package read-only and returns its first page, handing the open document back to the
 * caller through the out parameter. An empty sequence or a malformed package yields null, and in
 * that case no document is left open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using System.IO;
using System.IO.Packaging;

namespace Lanravel.CloudUploadServer.Utility.Files
{
    public static class XpsFile
    {
        // ページのリソースは文書から読むので、ページを返したときは描画を終えてから呼び出し元が文書を閉じる
        public static DocumentPage GetTopPage(string file_path, out XpsDocument xps_document)
        {
            DocumentPage result = null;
            xps_document = null;
            try
            {
                xps_document = new XpsDocument(file_path, FileAccess.Read);
                FixedDocumentSequence fixed_document_sequence = xps_document.GetFixedDocumentSequence();
                // A sequence with zero pages leaves result null, which triggers the close below.
                if ((fixed_document_sequence != null) && (fixed_document_sequence.DocumentPaginator.PageCount > 0))
                {
                    result = fixed_document_sequence.DocumentPaginator.GetPage(0);
                }
            }
            catch (System.IO.FileFormatException) { }

            if ((result == null) && (xps_document != null)) xps_document.Close();
            return result;
        }
    }
}
