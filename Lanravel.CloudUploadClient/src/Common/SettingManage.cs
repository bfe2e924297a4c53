using Lanravel.CloudUploadLibrary.Cloud;
using Lanravel.CloudUploadLibrary.Common;
using Lanravel.CloudUploadLibrary.Utility;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace Lanravel.CloudUploadClient.Common {
	// 前回のログインと選択（アクセスコードごとに保存）
	[DataContract]
	public class SettingManage {
		[DataMember] public UploadServer Server { get; private set; }
		[DataMember] public string Account { get; private set; }
		public string Password { get; private set; }
		[DataMember] public long RoomID { get; private set; }
		[DataMember] public long ArchiveID { get; private set; }
		[DataMember] public long ContentID { get; private set; }

		private string FilePath;

		// パスワードはユーザーごとに暗号化して保存する
		[DataMember] private string ProtectedPassword {
			// DataProtectionScope.CurrentUser means only the same Windows user can decrypt the
			// saved value; Base64 keeps it a JSON string.
			get { return Password == null ? null : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Password), null, DataProtectionScope.CurrentUser)); }
			set { Password = value == null ? null : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser)); }
		}

		public static SettingManage Load(string access_code)
		{
			// There is one file per access code, so each Waza access code keeps its own server,
			// account and selections.
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lanravel", "CloudUploadClient", "Setting" + access_code + ".json");

			SettingManage setting;
			// With no file yet, -1 stands for "nothing selected" in all three IDs, the same value
			// the setters write for null.
			if (File.Exists(path))
				setting = new JsonSerializerEx().ReadObject<SettingManage>(File.ReadAllText(path));
			else
				setting = new SettingManage { RoomID = -1, ArchiveID = -1, ContentID = -1 };

			// FilePath is not a DataMember, so it has to be set again after every load.
			setting.FilePath = path;
			return setting;
		}

		public void SetServer(UploadLogin login)
		{
			Server = login == null ? null : login.Server;
			Account = login == null ? null : login.Account;
			Password = login == null ? null : login.Password;
			// Every setter writes the whole file at once, so the last choice survives a crash.
			Save();
		}

		public void SetRoom(ApiRoom room)
		{
			RoomID = room == null ? -1 : room.RoomID;
			Save();
		}

		public void SetArchive(ApiBookArchive archive)
		{
			ArchiveID = archive == null ? -1 : archive.ArchiveID;
			Save();
		}

		public void SetContent(ApiBookContent content)
		{
			ContentID = content == null ? -1 : content.ContentID;
			Save();
		}

		private void Save()
		{
			// Needed before the first save; it does nothing if the folder already exists.
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, new JsonSerializerEx().WriteObject(this, ""));
		}
	}
}
