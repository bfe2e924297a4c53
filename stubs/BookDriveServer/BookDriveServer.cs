// Stand-in for the BookDrive cloud server, which can't be had here.
// A small HttpListener server on loopback that answers the API that WebApi and UploadFileModel call:
// accounts, rooms, archives and contents come from a data file (BookDriveData.json), a login's session
// cookie is required after it, and uploaded files land in a folder on disk and are listed under their folder.
using Lanravel.CloudUploadLibrary.Cloud;
using Lanravel.CloudUploadLibrary.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Lanravel.BookDriveServer
{
    // データファイルの内容
    public class DriveData
    {
        public List<DriveAccount> Accounts { get; set; }
        public List<ApiRoom> Rooms { get; set; }
        public List<DriveArchive> Archives { get; set; }
        public List<DriveContent> Contents { get; set; }
    }

    public class DriveAccount
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public long PersonID { get; set; }
        public string PersonName { get; set; }
    }

    public class DriveArchive
    {
        public long RoomID { get; set; }
        public ApiBookArchive Archive { get; set; }
    }

    public class DriveContent
    {
        public long BookID { get; set; }
        public ApiBookContent Content { get; set; }
    }

    public class BookDriveServer
    {
        const string SESSION_COOKIE = "BookDriveSession";

        readonly HttpListener Listener = new HttpListener();
        readonly JsonSerializerEx Serializer = new JsonSerializerEx();
        readonly DriveData Data;
        readonly Dictionary<string, DriveAccount> Sessions = new Dictionary<string, DriveAccount>();
        readonly Dictionary<long, ApiUploadBookData> Uploads = new Dictionary<long, ApiUploadBookData>();
        long LastID;

        /// <summary>
        /// アップロードされたファイルの置き場所
        /// </summary>
        public string FilesFolder { get; private set; }

        public BookDriveServer(int port, string data_path, string files_folder)
        {
            Data = Serializer.ReadObject<DriveData>(File.ReadAllText(data_path));
            LastID = Data.Contents.Max(item => item.Content.ContentID);
            FilesFolder = files_folder;
            Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            string data_path = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BookDriveData.json");
            string files_folder = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "BookDriveFiles");

            new BookDriveServer(port, data_path, files_folder).Start();
            Console.WriteLine("BookDrive stand-in: http://127.0.0.1:{0}/ files in {1}", port, files_folder);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            Listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        Answer(Listener.GetContext());
                }
                catch (Exception) when (!Listener.IsListening)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            Listener.Close();
        }

        // 一つの要求に答える
        void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd().Trim('\'');

            try
            {
                var api = context.Request.Url.AbsolutePath.Trim('/');
                var session = context.Request.Cookies[SESSION_COOKIE];
                object result;
                if (api == "api/account/login")
                    result = Login(context, Serializer.ReadObject<ApiLoginParam>(body));
                else if (session == null || !Sessions.ContainsKey(session.Value))
                    result = HttpStatusCode.Unauthorized;
                else
                    result = Call(api, session.Value, body);

                if (result is HttpStatusCode)
                    context.Response.StatusCode = (int)result;
                else
                {
                    var json = Encoding.UTF8.GetBytes(Serializer.WriteObject(result, ""));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(json, 0, json.Length);
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            context.Response.Close();
        }

        // ログイン済みの要求
        object Call(string api, string session, string body)
        {
            switch (api)
            {
                case "api/account/logout":
                    Sessions.Remove(session);
                    return new ApiLoginResult();

                case "api/bookdrive/loadrooms":
                    return new ApiLoadResult<ApiRoom>() { Items = Data.Rooms };

                case "api/bookdrive/loadarchives":
                    var room = Serializer.ReadObject<ApiLoadParam>(body);
                    return new ApiLoadResult<ApiBookArchive>() { Items = Data.Archives.Where(item => item.RoomID == room.RoomID).Select(item => item.Archive).ToList() };

                case "api/bookdrive/loadcontents":
                    var book = Serializer.ReadObject<ApiLoadParam>(body);
                    return new ApiLoadResult<ApiBookContent>() { Items = Data.Contents.Where(item => item.BookID == book.BookID).Select(item => item.Content).ToList() };

                case "api/bookdrive/uploadbookcontent":
                    return UploadBookContent(Serializer.ReadObject<ApiUploadBookData>(body));

                case "api/bookdrive/uploadbookfileblock":
                    return UploadBookFileBlock(Serializer.ReadObject<ApiUploadBookData>(body));

                case "api/bookdrive/closeuploadbookcontentandfile":
                    return CloseUploadBookContentAndFile(Serializer.ReadObject<ApiUploadBookData>(body));

                default:
                    return HttpStatusCode.NotFound;
            }
        }

        ApiLoginResult Login(HttpListenerContext context, ApiLoginParam param)
        {
            var account = Data.Accounts.FirstOrDefault(item => item.Account == param.Account && item.Password == param.Password);
            if (account == null)
                return new ApiLoginResult() { Result = (int)ReturnValue.Error };

            var session = Guid.NewGuid().ToString("N");
            Sessions[session] = account;
            context.Response.SetCookie(new Cookie(SESSION_COOKIE, session, "/"));
            return new ApiLoginResult() { PersonID = account.PersonID, PersonName = account.PersonName };
        }

        // ファイルを作って最初のブロックを書く
        ApiUploadResult UploadBookContent(ApiUploadBookData param)
        {
            var book = Data.Archives.FirstOrDefault(item => item.RoomID == param.RoomID && item.Archive.ArchiveID == param.BookID);
            var folder = Data.Contents.FirstOrDefault(item => item.BookID == param.BookID && item.Content.ContentID == param.FolderID);
            if (book == null || book.Archive.Type != BookArchiveType.Book || !book.Archive.Authority.HasFlag(BookAuthority.Upload)
                || folder == null || (folder.Content.Type != BookContentType.Folder && folder.Content.Type != BookContentType.FolderAutoShuffle))
                return new ApiUploadResult() { Result = (int)ReturnValue.Error_InvalidArgument };

            param.FileID = ++LastID;
            param.FileUpdDate = DateTime.Now.Ticks;
            Uploads[param.FileID] = param;
            Directory.CreateDirectory(Path.Combine(FilesFolder, param.FileID.ToString()));
            return WriteBlock(param, param);
        }

        // 続きのブロックを書く
        ApiUploadResult UploadBookFileBlock(ApiUploadBookData param)
        {
            var upload = FindUpload(param);
            return upload == null ? new ApiUploadResult() { Result = (int)ReturnValue.Error_InvalidArgument } : WriteBlock(upload, param);
        }

        // プレビューを書いて、ファイルをフォルダーに載せる
        ApiUploadResult CloseUploadBookContentAndFile(ApiUploadBookData param)
        {
            var upload = FindUpload(param);
            if (upload == null)
                return new ApiUploadResult() { Result = (int)ReturnValue.Error_InvalidArgument };

            if (param.PreviewData != null)
                File.WriteAllBytes(PreviewPath(upload.FileID), param.PreviewData.Take((int)param.PreviewSize).ToArray());

            Uploads.Remove(upload.FileID);
            Data.Contents.Add(new DriveContent()
            {
                BookID = upload.BookID,
                Content = new ApiBookContent() { ContentID = upload.FileID, ParentID = upload.FolderID, Name = upload.FileName, Type = BookContentType.File },
            });
            return new ApiUploadResult() { FileID = upload.FileID, FileUpdDate = upload.FileUpdDate };
        }

        ApiUploadBookData FindUpload(ApiUploadBookData param)
        {
            ApiUploadBookData upload;
            return Uploads.TryGetValue(param.FileID, out upload) && upload.FileUpdDate == param.FileUpdDate ? upload : null;
        }

        // パディングを除いて DataIndex の位置に書く
        ApiUploadResult WriteBlock(ApiUploadBookData upload, ApiUploadBookData param)
        {
            int size = (int)Math.Min(param.DataBlock.Length, upload.FileSize - param.DataIndex);
            using (var stream = new FileStream(FilePath(upload.FileID, upload.FileName), FileMode.OpenOrCreate))
            {
                stream.Position = param.DataIndex;
                stream.Write(param.DataBlock, 0, size);
            }
            return new ApiUploadResult() { FileID = upload.FileID, FileUpdDate = upload.FileUpdDate, DataSize = size };
        }

        /// <summary>
        /// アップロードされたファイルのパス
        /// </summary>
        public string FilePath(long file_id, string file_name)
        {
            return Path.Combine(FilesFolder, file_id.ToString(), file_name);
        }

        /// <summary>
        /// アップロードされたプレビューのパス
        /// </summary>
        public string PreviewPath(long file_id)
        {
            return Path.Combine(FilesFolder, file_id.ToString(), "preview");
        }
    }
}
