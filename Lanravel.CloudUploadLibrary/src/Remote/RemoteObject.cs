using System;

namespace Lanravel.CloudUploadLibrary.Remote
{
    /// <summary>
    /// サーバー側で公開するリモートオブジェクト
    /// </summary>
    public class RemoteObject : MarshalByRefObject
    {
        /// <summary>
        /// データ受信イベントハンドラ
        /// </summary>
        public event EventHandler<TranceData> OnTranceData;


        /// <summary>
        /// クライアントからデータを受け取る
        /// </summary>
        /// <param name="data">アップロードデータ</param>
        public void TranceData(TranceData data)
        {
            if (OnTranceData != null)
                OnTranceData(this, data);
        }


        /// <summary>
        /// リースを無期限にする
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // A null lease keeps the published object alive for the life of the process, instead
            // of expiring after the default lease time.
            return null;
        }
    }
}
