// Stand-in for the Microsoft Excel interop types (Microsoft.Office.Interop.Excel), which are not served here:
// only the members that Utility/Apps/Excel.cs calls. Excel itself is a host program that these machines lack,
// so the COM object is never created here and nothing implements these.
namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        bool Visible { get; set; }
        bool DisplayAlerts { get; set; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    public interface Application : _Application
    {
    }

    public interface Workbooks
    {
        _Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad);
    }

    public interface _Workbook
    {
        dynamic ActiveSheet { get; }
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }
}
