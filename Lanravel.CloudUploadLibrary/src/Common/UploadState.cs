namespace Lanravel.CloudUploadLibrary.Common
{
    public enum UploadState
    {
        /// <summary>
        /// StateText shows the error text for any value not listed here.
        /// </summary>
        Waiting,    // 待機中

        Creating,   // 作成中

        Uploading,  // アップロード中

        Succcess,   // 成功

        Cancel,     // キャンセル

        Error,      // エラー
    }
}
