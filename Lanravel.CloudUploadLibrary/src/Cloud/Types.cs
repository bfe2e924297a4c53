/*
 * Declares the enums and plain property classes passed to and from the server. These cover login,
 * list loading and upload parameters with their results, plus the room, archive and content items
 * that come back in lists. Each result type carries an int Result that is zero on success and a
 * negative ReturnValue code on failure. ApiLoadResult<T> wraps a list of any of the item types.
 * Archive and content items form trees through their nullable ParentID.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Lanravel.CloudUploadLibrary.Cloud
{
    // ★★★★★ サーバ側と通信するパラメータやjsonのデータ型の定義 ★★★★★

    public enum BookArchiveType
    {
        None = 0,

        Root = 1,

        /// <summary>
        /// Implicitly 2, one after Root.
        /// </summary>
        TrashBox,   // ゴミ箱

        /// <summary>
        /// Numbering restarts at 11, so Bookshelf is 12 and Book is 13.
        /// </summary>
        Area = 11,  // エリア

        Bookshelf,  // 書棚

        Book,       // Book
    }

    public enum BookContentType
    {
        None = 0,

        Root = 1,

        TrashBox,   // ゴミ箱

        /// <summary>
        /// Numbering restarts at 11, so File is 12, Clip is 13 and FolderAutoShuffle is 14.
        /// </summary>
        Folder = 11,  // フォルダ

        File,  // file

        Clip,  // クリップファイル

        FolderAutoShuffle,  // 自動振り分けフォルダ
    }

    [Flags] // フラグを立てて使用
    public enum BookAuthority
    {
        None = 0,

        Manage = 1, // 管理者

        Browse = 2, // 閲覧

        Create = 4, // 作成

        Update = 8, // 更新

        Delete = 16, // 削除

        Upload = 32, // アップロード

        Download = 64, // ダウンロード

        /// <summary>
        /// Sums to 126 (2+4+8+16+32+64), so it holds every right except Manage; the trailing | 0
        /// changes nothing.
        /// </summary>
        Member = Browse | Create | Update | Delete | Upload | Download | 0,     // メンバ

        /// <summary>
        /// Equals 127, which is Member plus Manage.
        /// </summary>
        Admin = Manage | Browse | Create | Update | Delete | Upload | Download | 0,     // 全権

        /// <summary>
        /// 65535 sets all low 16 bits, so it covers every defined right and the unused bits above
        /// them.
        /// </summary>
        Full = 0xFFFF,
    }

    [Flags] // フラグを立てて使用
    public enum LicenseAppType
    {
        None = 0,

        BookDrive = 1,  // BookDrive

        RoadSurvey = 2, // 道路調査

        CanForm = 4,    // CAN利活用

        /// <summary>
        /// Equals 4 | 2 = 6, the same bits as CanForm | RoadSurvey, so a HasFlag(RoadSurvey) test
        /// is also true for this value.
        /// </summary>
        TSCanForm = CanForm | 2,    // CAN利活用(tsv)
    }

    [Flags] // フラグを立てて使用
    public enum ImageModeType
    {
        None = 0,

        Reduce = 1,   // 縮小コピー

        /// <summary>
        /// Both modes together give 3.
        /// </summary>
        CopyExif = 2, // EXIF をコピー
    }

    public enum ReturnValue
    {
        // common 
        Success = 0,
        /// <summary>
        /// Codes below are grouped by operation in bands of ten: -1x for login, -2x for register,
        /// -3x for upload.
        /// </summary>
        Error = -1,
        Error_InvalidArgument = -2,
        Error_Exception = -3,

        // login/logout
        Error_Login_InMaintenance = -11, // メンテナンス中
        Error_Login_NoPassword = -12,  // ログインメンバーのパスワードなし

        // register 
        Error_Register_NoLicense = -21,  // ライセンスが足りない
        Error_Register_OverRoomSize = -22,  // ルームサイズをオーバ
        Error_Register_OverRoomMember = -23,  // ルームメンバ数をオーバ
        Error_Register_DecreaseApplication = -24,  // すでにより高いライセンスを所有している

        // upload/download 
        Error_Upload_OverFileSize = -31,  // ファイルサイズをオーバ
        Error_Upload_OverRoomSize = -32,  // ルームサイズをオーバ
    }

    // ルーム
    public class ApiRoom
    {
        public long RoomID { get; set; }
        public string Name { get; set; }
        public LicenseAppType AppLicense { get; set; }

        public override string ToString()
        {
            // Makes a room show as its name wherever it is turned into text.
            return Name;
        }
    }

    // 書庫（エリア・書棚・ブック）
    public class ApiBookArchive
    {
        public long ArchiveID { get; set; }
        public long? ParentID { get; set; }  // 最上位は null
        public string Name { get; set; }
        public BookArchiveType Type { get; set; }
        public BookAuthority Authority { get; set; }
    }

    // ブックの内容（フォルダ・ファイル）
    public class ApiBookContent
    {
        public long ContentID { get; set; }
        public long? ParentID { get; set; }  // 最上位は null
        public string Name { get; set; }
        public BookContentType Type { get; set; }
    }

    // ログインのパラメータ
    public class ApiLoginParam
    {
        public string Account { get; set; }
        public string Password { get; set; }
        public bool Force { get; set; }
    }

    // ログインの結果
    public class ApiLoginResult
    {
        /// <summary>
        /// Cast to ReturnValue to compare with the named codes; 0 matches Success.
        /// </summary>
        public int Result { get; set; }  // 負の値は ReturnValue のエラー
        public long PersonID { get; set; }
        public string PersonName { get; set; }
    }

    // 一覧取得のパラメータ
    public class ApiLoadParam
    {
        public long PersonID { get; set; }
        public long RoomID { get; set; }
        public long BookID { get; set; }
    }

    // 一覧取得の結果
    public class ApiLoadResult<T>
    {
        public int Result { get; set; }  // 負の値は ReturnValue のエラー
        public List<T> Items { get; set; }
    }

    // アップロードのパラメータ
    public class ApiUploadBookData
    {
        public long PersonID { get; set; }
        public long RoomID { get; set; }
        public long BookID { get; set; }
        public long FolderID { get; set; }
        public long FileID { get; set; }
        public long FileUpdDate { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public long PreviewSize { get; set; }
        public long DataIndex { get; set; }
        public byte[] DataBlock { get; set; }
        public byte[] PreviewData { get; set; }
    }

    // アップロードの結果
    public class ApiUploadResult
    {
        public int Result { get; set; }  // 負の値は ReturnValue のエラー
        public long FileID { get; set; }
        public long FileUpdDate { get; set; }
        public int DataSize { get; set; }  // 受け取ったデータのサイズ
    }
}
