/*
 * Uploads one file to the book drive web API and reports its progress through events. Upload sets
 * the state and, unless the given login already matches the target's, posts a login request first.
 * The completion callback of that request runs ReduceFiles, which may shrink the image and build a
 * preview, holding the results in FileData and PreviewData. The file is then sent in blocks of at
 * most 1,048,576 bytes: each request's completion advances DataIndex and either sends the next
 * block or sends the closing request that carries the preview. Every transport error, negative
 * result code or exception, and the final success, goes through UploadedBookData, which sets State
 * and raises OnStoped.
 */
using Lanravel.CloudUploadLibrary.Cloud;
using Lanravel.CloudUploadLibrary.Common;
using Lanravel.CloudUploadLibrary.Utility;
using Lanravel.CloudUploadServer.Properties;
using Lanravel.CloudUploadServer.Utility;
using System;
using System.IO;

namespace Lanravel.CloudUploadServer.Common
{
    /// <summary>
    /// One instance handles one file; State moves from Waiting to Creating, then Uploading, and
    /// ends in Succcess or Error, or goes from Waiting to Cancel.
    /// </summary>
    public class UploadFileModel : WebApi
    {
        // 進捗表示の初期値に 1%加算
        const double PROGRESS_REDUCE_RATE = 0.01;

        // 進捗表示を 1%加増
        const double PROGRESS_PLUS = 1.01;


        /// <summary>
        /// アップロード対象：ターゲット
        /// </summary>
        public UploadTarget Target { get; private set; }


        /// <summary>
        /// アップロード対象：ファイル
        /// </summary>
        public UploadFile File { get; private set; }


        /// <summary>
        /// アップロード設定
        /// </summary>
        public UploadSetting Setting { get; private set; }


        /// <summary>
        /// 状態
        /// </summary>
        public UploadState State { get; private set; }


        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ErrorMessage { get; private set; }


        /// <summary>
        /// 状態
        /// </summary>
        public string StateText
        {
            get
            {
                // Any state other than the five listed, including Error, shows the error text.
                switch (State)
                {
                    case UploadState.Waiting: return Resources.STATE_Waiting;
                    case UploadState.Creating: return Resources.STATE_Creating;
                    case UploadState.Uploading: return Resources.STATE_Uploading;
                    case UploadState.Succcess: return Resources.STATE_Success;
                    case UploadState.Cancel: return Resources.STATE_Cancel;
                    default: return Resources.STATE_Error;
                }
            }
        }


        /// <summary>
        /// 開始イベントハンドラ
        /// </summary>
        public event EventHandler OnRunning;


        /// <summary>
        /// 進捗表示イベントハンドラ
        /// </summary>
        public event EventHandler<ProgressArgs> OnCountUp;


        /// <summary>
        /// 停止イベントハンドラ
        /// </summary>
        public event EventHandler<ProgressArgs> OnStoped;


        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="target">アップロード対象：ターゲット</param>
        /// <param name="file">アップロード対象：ファイル</param>
        /// <param name="setting">アップロード設定</param>
        public UploadFileModel(UploadTarget target, UploadFile file, UploadSetting setting)
        {
            Target = target;
            File = file;
            Setting = setting;
            State = UploadState.Waiting;
            ErrorMessage = "";

            // DataIndex is the offset of the next block to send. FileData and PreviewData stay
            // null until ReduceFiles fills them, and null means the bytes are later read from
            // disk.
            DataIndex = 0;
            FileData = null;
            PreviewData = null;
        }


        /// <summary>
        /// キャンセル可能
        /// </summary>
        /// <returns></returns>
        public bool CanCancel()
        {
            // Only a Waiting upload can be canceled; once Upload has moved it to Creating or
            // later, Cancel leaves the state as it is.
            return State == UploadState.Waiting;
        }


        /// <summary>
        /// キャンセル
        /// </summary>
        public void Cancel()
        {
            // 状態に応じてキャンセル
            if (CanCancel())
                State = UploadState.Cancel;
        }


        /// <summary>
        /// アップロード
        /// </summary>
        /// <param name="login">直近ログイン情報</param>
        /// <returns>ログイン情報</returns>
        public UploadLogin Upload(UploadLogin login)
        {
            // The state is set before OnRunning is raised, so a listener that reads StateText sees
            // Creating.
            State = UploadState.Creating;

            // 開始
            if (OnRunning != null)
                OnRunning(this, null);

            // ログイン済み
            if (login != null && login.Equals(Target.Login))
            {
                // When the caller's most recent login equals this target's, the login request is
                // skipped and the same login is handed back so it can be passed to the next file.
                ReduceFiles();
                return login;
            }

            // LoginAsync only starts the request and the upload continues from its completion
            // callback, so this returns Target.Login before the login has finished.
            LoginAsync();
            return Target.Login;
        }


        /// <summary>
        /// ログイン
        /// </summary>
        private void LoginAsync()
        {
            ApiLoginResult login_result;

            var client = new WebClientEx("application/json");
            // The server address is joined to the path by plain concatenation, so the path is only
            // well formed if the address ends with a slash.
            var uri = new Uri(Target.Login.Server.Address + "api/account/login/");
            var serializer = new JsonSerializerEx();
            var param = new ApiLoginParam()
            {
                Account = Target.Login.Account,
                Password = Target.Login.Password,
            };

            // The handler is attached before the request starts. Transport errors, negative result
            // codes and parse exceptions all end the upload through UploadedBookData; only a
            // non-negative result moves on to ReduceFiles.
            client.UploadStringCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    UploadedBookData(UploadState.Error, e.Error.Message);
                    return;
                }

                try
                {
                    login_result = serializer.ReadObject<ApiLoginResult>(e.Result);
                    if (login_result.Result < 0)
                        UploadedBookData(UploadState.Error, WebApi.GetErrorMessage(login_result.Result));
                    else
                        ReduceFiles();
                }
                catch (Exception ex)
                {
                    UploadedBookData(UploadState.Error, ex.Message);
                }
            };

            // Starts the asynchronous POST of the serialized credentials; the method returns right
            // away.
            client.UploadStringAsync(uri, serializer.WriteObject(param, "'"));
        }


        /// <summary>
        /// ファイルの縮小
        /// </summary>
        private void ReduceFiles()
        {
            // 圧縮
            FileData = ReduceFile(File.FullPath, Setting.ImageMode, Setting.ImageWidth, Setting.ImageHeight, Setting.ImageQuality);
            // File.Size is replaced by the reduced length, so the block loop and the sizes sent to
            // the server describe the reduced data rather than the file on disk.
            if (FileData != null)
                File.Size = FileData.Length;

            // プレビュー圧縮
            bool exist_preview = System.IO.File.Exists(File.PreviewPath);
            // A separate preview file is preferred as the source; without one, the preview is
            // rendered from the uploaded file itself.
            PreviewData = ReducePreview(exist_preview ? File.PreviewPath : File.FullPath, Setting.PreviewWidth, Setting.PreviewHeight, Setting.PreviewQuality);
            if (PreviewData != null)
                File.PreviewSize = PreviewData.Length;
            else if (!exist_preview)
            {
                // When no preview could be made and no preview file exists, a JPEG or PNG serves
                // as its own preview. The reduced bytes are used if reduction succeeded; otherwise
                // PreviewPath is pointed at the original file so GetPreviewData reads it from
                // disk. Other extensions are left with no preview data.
                switch (File.Ext.ToLower())
                {
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                        if (FileData != null)
                        {
                            PreviewData = FileData;
                            File.PreviewSize = PreviewData.Length;
                        }
                        else
                        {
                            File.PreviewPath = File.FullPath;
                            File.PreviewSize = File.Size;
                        }
                        break;
                }
            }

            // アップロード
            UploadBookContentAsync();
        }


        /// <summary>
        /// 書庫ファイルのアップロード
        /// </summary>
        private void UploadBookContentAsync()
        {
            // Resets the offset so the first block starts at byte 0. The first request goes out
            // with file ID -1 and date 0, the defaults of UploadBookData; later blocks use the ID
            // and date the server returns.
            DataIndex = 0;
            UploadBookData(new Uri(Target.Login.Server.Address + "api/bookdrive/uploadbookcontent"));
        }


        /// <summary>
        /// 書庫ファイルブロックのアップロード
        /// </summary>
        /// <param name="file_id">ファイルID</param>
        /// <param name="file_upd_date">ファイルの更新日時</param>
        private void UploadBookFileBlockAsync(long file_id, long file_upd_date)
        {
            // Called for every block after the first, carrying the file ID and update date from
            // the previous response.
            UploadBookData(new Uri(Target.Login.Server.Address + "api/bookdrive/uploadbookfileblock"), file_id, file_upd_date);
        }


        /// <summary>
        /// 書庫ファイルデータのアップロード
        /// </summary>
        private void UploadBookData(Uri uri, long file_id = -1, long file_upd_date = 0)
        {
            // Builds the request for the block at DataIndex and chains the next step from the
            // completion callback, so blocks are sent strictly one after another.
            ApiUploadResult upload_result;

            // 送信進捗を表示
            SendCountUp();

            var client = new WebClientEx("application/json");
            var serializer = new JsonSerializerEx();

            // アップロード対象の構築
            var param = CreateBookData(file_id, file_upd_date);
            // GetFileData takes up to 1,048,576 bytes starting at DataIndex, from FileData if it
            // is set, or else from the file on disk.
            param.DataBlock = GetFileData();

            client.UploadStringCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    UploadedBookData(UploadState.Error, e.Error.Message);
                    return;
                }

                try
                {
                    // 結果を受け取る
                    upload_result = serializer.ReadObject<ApiUploadResult>(e.Result);

                    if (upload_result.Result < 0)
                        UploadedBookData(UploadState.Error, WebApi.GetErrorMessage(upload_result.Result));
                    else
                    {
                        // 次のブロックデータ
                        DataIndex += upload_result.DataSize;
                        // The offset advances by the size the server reports, not by the size
                        // sent. Example: a 2,500,000-byte file, with the server acknowledging full
                        // blocks, is sent at offsets 0, 1,048,576 and 2,097,152, the last block
                        // holding 402,848 bytes; DataIndex then reaches 2,500,000 and the close
                        // request follows.
                        if (DataIndex < File.Size)
                            UploadBookFileBlockAsync(upload_result.FileID, upload_result.FileUpdDate);

                        // ファイル閉じる
                        else
                            CloseUploadBookData(upload_result.FileID, upload_result.FileUpdDate);
                    }
                }
                catch (Exception ex)
                {
                    UploadedBookData(UploadState.Error, ex.Message);
                }
            };

            client.UploadStringAsync(uri, serializer.WriteObject(param, "'"));
        }


        /// <summary>
        /// 書庫ファイルデータのアップロードの完了
        /// </summary>
        /// <param name="file_id">ファイルID</param>
        /// <param name="file_upd_date">ファイルの更新日時</param>
        private void CloseUploadBookData(long file_id, long file_upd_date)
        {
            // The close request carries the whole preview instead of a file block, and its
            // non-negative result is the only path that sets the Succcess state.
            ApiUploadResult upload_result;

            // 送信進捗を表示
            SendCountUp();

            var client = new WebClientEx("application/json");
            var uri = new Uri(Target.Login.Server.Address + "api/bookdrive/closeuploadbookcontentandfile");
            var serializer = new JsonSerializerEx();

            // アップロード対象の構築
            var param = CreateBookData(file_id, file_upd_date);
            // At this point DataIndex stands at the end of the file, and CreateBookData sends it
            // along with the file ID and date.
            param.PreviewData = GetPreviewData();

            client.UploadStringCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    UploadedBookData(UploadState.Error, e.Error.Message);
                    return;
                }

                try
                {
                    // 結果を受け取る
                    upload_result = serializer.ReadObject<ApiUploadResult>(e.Result);

                    if (upload_result.Result < 0)
                        UploadedBookData(UploadState.Error, WebApi.GetErrorMessage(upload_result.Result));
                    else
                        UploadedBookData(UploadState.Succcess);
                }
                catch (Exception ex)
                {
                    UploadedBookData(UploadState.Error, ex.Message);
                }
            };

            client.UploadStringAsync(uri, serializer.WriteObject(param, "'"));
        }


        /// <summary>
        /// 書庫ファイルデータのアップロードの完了
        /// </summary>
        /// <param name="state">状態</param>
        /// <param name="error_message">エラーメッセージ</param>
        private void UploadedBookData(UploadState state = UploadState.Succcess, string error_message = "")
        {
            // The progress maximum is computed the same way as in SendCountUp. On success the bar
            // ends full; on error, or any other state, the value drops to 0.
            State = state;
            ErrorMessage = error_message;
            if (OnStoped != null)
            {
                int ttl_val = (int)(CalcBlobPageSize(File.Size) + CalcBlobPageSize(File.PreviewSize));
                int max_val = (int)(ttl_val * PROGRESS_PLUS);
                OnStoped(this, new ProgressArgs(state == UploadState.Succcess ? max_val : 0, max_val));
            }
        }


        /// <summary>
        /// 送信進捗を表示
        /// </summary>
        private void SendCountUp()
        {
            // The state is set to Uploading and progress is reported before each block request and
            // before the close request is sent.
            State = UploadState.Uploading;
            if (OnCountUp != null)
            {
                int ttl_val = (int)(CalcBlobPageSize(File.Size) + CalcBlobPageSize(File.PreviewSize));
                // The reported value starts 1% of the total above the byte offset, and the maximum
                // is 101% of the total, so the bar shows some progress as soon as sending begins.
                // Example: if the two page sizes sum to 2,000,000, the first report is 20,000 of
                // 2,020,000.
                OnCountUp(this, new ProgressArgs(DataIndex + (int)(ttl_val * PROGRESS_REDUCE_RATE), (int)(ttl_val * PROGRESS_PLUS)));
            }
        }


        /// <summary>
        /// アップロード対象の構築（ファイルサイズ及びTypeId指定ミスなどのチェックは事前に実施すること）
        /// </summary>
        /// <param name="file_id">ファイルID</param>
        /// <param name="file_upd_date">ファイルの更新日時</param>
        /// <returns></returns>
        ApiUploadBookData CreateBookData(long file_id, long file_upd_date)
        {
            // Every request shares these fields; the callers fill in DataBlock or PreviewData
            // afterwards.
            var param = new ApiUploadBookData()
            {
                PersonID = Target.Login.PersonID,
                RoomID = Target.RoomID,
                BookID = Target.BookID,
                FolderID = Target.FolderID,
                FileID = file_id,
                FileUpdDate = file_upd_date,
                FileName = File.NameWithExt,
                FileSize = File.Size,
                PreviewSize = File.PreviewSize,
                DataIndex = DataIndex,
                DataBlock = null,
                PreviewData = null,
            };

            return param;
        }


        /// <summary>
        /// ファイル縮小
        /// </summary>
        /// <param name="file_path">ファイルパス</param>
        /// <param name="mode">画像縮小有効種別</param>
        /// <param name="new_width">変更後の幅</param>
        /// <param name="new_height">変更後の高さ</param>
        /// <param name="new_quality">圧縮品質</param>
        /// <returns></returns>
        byte[] ReduceFile(string file_path, ImageModeType mode, int new_width, int new_height, int new_quality)
        {
            // Returns null when the file is missing, the Reduce flag is not set, the extension is
            // not JPEG or PNG, or the result is larger than the original. A null result makes the
            // rest of the class send the original file from disk.
            var fs = new FileInfo(file_path);
            if (!fs.Exists)
                return null;

            // 縮小なし
            if (!mode.HasFlag(ImageModeType.Reduce))
                return null;

            MemoryStream stream;
            switch (fs.Extension.ToLower())
            {
                case ".jpg":
                case ".jpeg":
                    // Only JPEG output takes the quality setting and the CopyExif flag; PNG is
                    // resized without them.
                    stream = ImageTools.ImageFileToJpgStream(file_path, new_width, new_height, new_quality, mode.HasFlag(ImageModeType.CopyExif));
                    break;

                case ".png":
                    stream = ImageTools.ImageFileToPngStream(file_path, new_width, new_height);
                    break;

                default:
                    return null;
            }

            // サイズが小さくならなかったら縮小しない
            if (stream != null)
            {
                // A result equal in size to the original is kept; only a larger one is dropped.
                if (stream.Length > fs.Length)
                    stream = null;
            }

            return stream == null ? null : stream.ToArray();
        }


        /// <summary>
        /// プレビューファイル圧縮
        /// </summary>
        /// <param name="file_path">ファイルパス</param>
        /// <param name="new_width">変更後の幅</param>
        /// <param name="new_height">変更後の高さ</param>
        /// <param name="new_quality">圧縮品質</param>
        /// <returns></returns>
        byte[] ReducePreview(string file_path, int new_width, int new_height, int new_quality)
        {
            // Unlike ReduceFile, no mode flag is checked, and previews are made for image, XPS,
            // Word and Excel files.
            var fs = new FileInfo(file_path);
            if (!fs.Exists)
                return null;

            MemoryStream stream;
            switch (fs.Extension.ToLower())
            {
                case ".jpg":
                case ".jpeg":
                case ".bmp":
                    // BMP and JPEG sources give a JPEG preview without EXIF, and PNG and GIF
                    // sources give a PNG preview.
                    stream = ImageTools.ImageFileToJpgStream(file_path, new_width, new_height, new_quality, false);
                    break;

                case ".png":
                case ".gif":
                    stream = ImageTools.ImageFileToPngStream(file_path, new_width, new_height);
                    break;

                case ".xps":
                    stream = ImageTools.XpsFileToPngStream(file_path, new_width, new_height);
                    break;

                case ".doc":
                case ".docx":
                    stream = ImageTools.WordFileToPngStream(file_path, new_width, new_height);
                    break;

                case ".xls":
                case ".xlsx":
                    stream = ImageTools.ExcelFileToPngStream(file_path, new_width, new_height);
                    break;

                default:
                    return null;
            }

            // サイズが小さくならなかったら縮小しない
            if (stream != null)
            {
                // The size check applies only to JPEG and PNG sources, whose original can stand in
                // as the preview; BMP, GIF and document previews are kept whatever their size.
                switch (fs.Extension.ToLower())
                {
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                        if (stream.Length > fs.Length)
                            stream = null;
                        break;
                }
            }

            return stream == null ? null : stream.ToArray();
        }


        /// <summary>
        /// アップロード用ファイルデータの取得
        /// </summary>
        /// <returns></returns>
        byte[] GetFileData()
        {
            int size;
            byte[] data;
            if (FileData != null)
            {
                // The block is the rest of the data from DataIndex, capped at 1,048,576 bytes. The
                // buffer length comes from CalcBlobPageSize, and any bytes past size stay zero.
                size = Math.Min(FileData.Length - DataIndex, 1048576);
                data = new byte[CalcBlobPageSize(size)];
                Array.Copy(FileData, DataIndex, data, 0, size);
            }

            else if (System.IO.File.Exists(File.FullPath))
            {
                // バイナリで読み込む
                using (var stream = System.IO.File.OpenRead(File.FullPath))
                {
                    // The same cap applies when reading the original file; the stream is
                    // positioned at DataIndex so each call reads the next block.
                    size = (int)Math.Min(stream.Length - DataIndex, 1048576L);
                    data = new byte[CalcBlobPageSize(size)];
                    stream.Seek(DataIndex, SeekOrigin.Begin);
                    stream.Read(data, 0, size);
                    stream.Close();
                }
            }
            else
                data = null;

            return data;
        }


        /// <summary>
        /// アップロード用プレビューデータの取得
        /// </summary>
        /// <returns></returns>
        byte[] GetPreviewData()
        {
            byte[] data;
            if (PreviewData != null)
            {
                // The whole preview goes out in one request, copied into a buffer sized by
                // CalcBlobPageSize.
                data = new byte[CalcBlobPageSize(PreviewData.Length)];
                Array.Copy(PreviewData, data, PreviewData.Length);
            }

            else if (System.IO.File.Exists(File.PreviewPath))
            {
                // バイナリで読み込む
                using (var stream = System.IO.File.OpenRead(File.PreviewPath))
                {
                    // The preview file is read whole; this also covers the case where ReduceFiles
                    // pointed PreviewPath at the original file.
                    data = new byte[CalcBlobPageSize(stream.Length)];
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(data, 0, (int)stream.Length);
                    stream.Close();
                }
            }
            else
                data = null;

            return data;
        }


        /// <summary>
        /// ファイルデータインデックス
        /// </summary>
        int DataIndex;


        /// <summary>
        /// 圧縮用ファイルデータ
        /// </summary>
        byte[] FileData;


        /// <summary>
        /// 圧縮用プレビューデータ
        /// </summary>
        byte[] PreviewData;
    }

    /// <summary>
    /// Carries a progress value and its maximum for OnCountUp and OnStoped.
    /// </summary>
    public class ProgressArgs : EventArgs
    {
        /// <summary>
        /// 進捗表示中の値
        /// </summary>
        public int ProgressIndex;

        /// <summary>
        /// 進捗表示の最大値
        /// </summary>
        public int ProgressMax;

        public ProgressArgs(int index, int max)
        {
            ProgressIndex = index;
            ProgressMax = max;
        }
    }
}
