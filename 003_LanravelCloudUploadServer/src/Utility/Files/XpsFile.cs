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
        public static DocumentPage GetTopPage(string file_path)
        {
            DocumentPage result = null;
            try
            {
                using (XpsDocument xps_document = new XpsDocument(file_path, FileAccess.Read))
                {
                    FixedDocumentSequence fixed_document_sequence = xps_document.GetFixedDocumentSequence();
                    if ((fixed_document_sequence != null) && (fixed_document_sequence.DocumentPaginator.PageCount > 0))
                    {
                        result = fixed_document_sequence.DocumentPaginator.GetPage(0);
                    }
                    xps_document.Close();
                }
            }
            catch (System.IO.FileFormatException) { }

            return result;
        }
    }
}
