// Stand-in for the Adobe Acrobat interop types (Acrobat), which are not served here:
// only the members that Utility/Apps/Acro.cs calls. Acrobat itself is a host program that these machines lack,
// so the COM object is never created here and nothing implements these.
namespace Acrobat
{
    public interface CAcroApp
    {
        void CloseAllDocs();
        void Exit();
    }

    public interface AcroApp : CAcroApp
    {
    }

    public interface CAcroPDDoc
    {
        void Open(string szFullPath);
        object GetJSObject();
        void Close();
    }

    public interface AcroPDDoc : CAcroPDDoc
    {
    }
}
