using Lanravel.CloudUploadLibrary.Common;
using Lanravel.CloudUploadLibrary.Utility;
using System;
using System.Collections.Generic;

namespace Lanravel.CloudUploadLibrary.Cloud
{
    public class WebApi
    {
        // Blob のページサイズ
        const long BLOB_PAGE_SIZE = 512;


        /// <summary>
        /// ログイン
        /// </summary>
        /// <returns>ログイン情報（失敗時は null）</returns>
        public static UploadLogin Login(UploadServer server, string account, string password, bool force = false)
        {
            var param = new ApiLoginParam()
            {
                Account = account,
                Password = password,
                Force = force,
            };

            var result = Post<ApiLoginResult>(server, "api/account/login/", param);
            // Null covers any network or JSON error (Post swallows them) as well as a negative
            // ReturnValue. Callers get no reason either way.
            if (result == null || result.Result < 0)
                return null;

            return new UploadLogin()
            {
                Server = server,
                Account = account,
                Password = password,
                PersonID = result.PersonID,
                PersonName = result.PersonName,
            };
        }


        /// <summary>
        /// ログアウト
        /// </summary>
        public static void Logout(UploadServer server)
        {
            try
            {
                // Best effort with an empty body. Every error is ignored.
                new WebClientEx("application/json").UploadString(new Uri(server.Address + "api/account/logout/"), "");
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// ルーム一覧（失敗時は空）
        /// </summary>
        public static List<ApiRoom> LoadRooms(UploadLogin login)
        {
            var param = new ApiLoadParam() { PersonID = login.PersonID };
            // Never null: a failed load gives an empty list.
            return LoadItems<ApiRoom>(login, "api/bookdrive/loadrooms", param) ?? new List<ApiRoom>();
        }


        /// <summary>
        /// 書庫一覧（ルームなし、BookDrive ライセンスなし、失敗時は null）
        /// </summary>
        public static List<ApiBookArchive> LoadArchives(UploadLogin login, ApiRoom room)
        {
            // No request is sent without a room or without the BookDrive bit.
            if (room == null || !room.AppLicense.HasFlag(LicenseAppType.BookDrive))
                return null;

            var param = new ApiLoadParam() { PersonID = login.PersonID, RoomID = room.RoomID };
            return LoadItems<ApiBookArchive>(login, "api/bookdrive/loadarchives", param);
        }


        /// <summary>
        /// ブックの内容一覧（ブックなし、失敗時は null）
        /// </summary>
        public static List<ApiBookContent> LoadContents(UploadLogin login, ApiRoom room, ApiBookArchive book)
        {
            if (room == null || book == null)
                return null;

            // BookID carries the chosen archive's ArchiveID.
            var param = new ApiLoadParam() { PersonID = login.PersonID, RoomID = room.RoomID, BookID = book.ArchiveID };
            return LoadItems<ApiBookContent>(login, "api/bookdrive/loadcontents", param);
        }


        /// <summary>
        /// 結果のエラーメッセージ
        /// </summary>
        public static string GetErrorMessage(int result)
        {
            // Error (-1) and unknown codes have no case and fall to the default text, e.g.
            // "エラーが発生しました (-1)".
            switch ((ReturnValue)result)
            {
                case ReturnValue.Success: return "成功しました";
                case ReturnValue.Error_InvalidArgument: return "引数が正しくありません";
                case ReturnValue.Error_Exception: return "サーバーで例外が発生しました";
                case ReturnValue.Error_Login_InMaintenance: return "メンテナンス中です";
                case ReturnValue.Error_Login_NoPassword: return "ログインメンバーのパスワードがありません";
                case ReturnValue.Error_Register_NoLicense: return "ライセンスが足りません";
                case ReturnValue.Error_Register_OverRoomSize: return "ルームサイズをオーバーしています";
                case ReturnValue.Error_Register_OverRoomMember: return "ルームメンバ数をオーバーしています";
                case ReturnValue.Error_Register_DecreaseApplication: return "すでにより高いライセンスを所有しています";
                case ReturnValue.Error_Upload_OverFileSize: return "ファイルサイズをオーバーしています";
                case ReturnValue.Error_Upload_OverRoomSize: return "ルームサイズをオーバーしています";
                default: return "エラーが発生しました (" + result + ")";
            }
        }


        /// <summary>
        /// Blob のページ単位に切り上げたサイズ
        /// </summary>
        protected static long CalcBlobPageSize(long size)
        {
            // Rounds up to a multiple of 512: 0 → 0, 1 → 512, 512 → 512, 513 → 1024.
            return (size + BLOB_PAGE_SIZE - 1) / BLOB_PAGE_SIZE * BLOB_PAGE_SIZE;
        }


        /// <summary>
        /// 一覧の取得（失敗時は null）
        /// </summary>
        static List<T> LoadItems<T>(UploadLogin login, string api, ApiLoadParam param)
        {
            var result = Post<ApiLoadResult<T>>(login.Server, api, param);
            // Items is returned as the server sent it, so it can still be null on success.
            return result == null || result.Result < 0 ? null : result.Items;
        }


        /// <summary>
        /// パラメータを送って結果を受け取る（失敗時は null）
        /// </summary>
        static T Post<T>(UploadServer server, string api, object param) where T : class
        {
            try
            {
                var client = new WebClientEx("application/json");
                var serializer = new JsonSerializerEx();
                // api has no leading slash, so server.Address must end with "/".
                var json = client.UploadString(new Uri(server.Address + api), serializer.WriteObject(param, "'"));
                return serializer.ReadObject<T>(json);
            }
            catch (Exception)
            {
                // Every exception becomes null, so callers cannot tell HTTP, network and JSON
                // errors apart.
                return null;
            }
        }
    }
}
