using Lanravel.CloudUploadLibrary.Cloud;
using System;

namespace Lanravel.CloudUploadLibrary.Common
{
    [Serializable]
    public class UploadTarget
    {
        public UploadLogin Login { get; private set; }

        public long RoomID { get; private set; }

        public string RoomName { get; private set; }

        public long BookID { get; private set; }

        public string BookName { get; private set; }

        public long FolderID { get; private set; }

        public string FolderName { get; private set; }


        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="login">ログイン情報</param>
        /// <param name="room">ルーム</param>
        /// <param name="book">ブック</param>
        /// <param name="folder">フォルダー</param>
        public UploadTarget(UploadLogin login, ApiRoom room, ApiBookArchive book, ApiBookContent folder)
        {
            // Only IDs and names are copied from room, book and folder, and the login is kept by
            // reference. None of the four arguments may be null.
            Login = login;
            RoomID = room.RoomID;
            RoomName = room.Name;
            BookID = book.ArchiveID;
            BookName = book.Name;
            FolderID = folder.ContentID;
            FolderName = folder.Name;
        }
    }
}
