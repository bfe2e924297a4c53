using Lanravel.CloudUploadLibrary.Cloud;
using Lanravel.CloudUploadLibrary.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanravel.CloudUploadLibrary.Remote
{
    /// <summary>
    /// クライアントからサーバーへ渡すアップロードデータ
    /// </summary>
    [Serializable]
    public class TranceData
    {
        /// <summary>
        /// アップロード対象：ターゲット
        /// </summary>
        public UploadTarget Target { get; private set; }


        /// <summary>
        /// アップロード対象：ファイル
        /// </summary>
        public List<UploadFile> Files { get; private set; }


        /// <summary>
        /// アップロード後にファイルを削除する
        /// </summary>
        public bool IsUploadAndDelete { get; private set; }


        public TranceData(UploadLogin login, ApiRoom room, ApiBookArchive book, ApiBookContent folder, IEnumerable<UploadFile> files, bool is_upload_and_delete)
        {
            Target = new UploadTarget(login, room, book, folder);
            // The sequence is copied into a list, so later changes by the caller are not seen, and
            // a concrete list is sent over remoting.
            Files = files.ToList();
            IsUploadAndDelete = is_upload_and_delete;
        }
    }
}
