/*
 * Tests two client-side pieces. One is SettingManage, which saves the last server, login and
 * room/book/folder choices under an access code. The other is WazaPlugin, which turns command-line
 * arguments into an access code, an upload-and-delete flag and a file list. Each test instance
 * gets a fresh access code and temp folder, and Dispose removes the settings file and the folder.
 */
using Lanravel.CloudUploadClient.Common;
using Lanravel.CloudUploadLibrary.Cloud;
using Lanravel.CloudUploadLibrary.Common;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CloudUpload.Tests
{
    public class ClientTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps this settings file apart from any other run's file.
        /// </summary>
        readonly string AccessCode = Guid.NewGuid().ToString("N");
        readonly string Folder = Path.Combine(Path.GetTempPath(), "WazaTests" + Guid.NewGuid().ToString("N"));

        // where SettingManage keeps the access code's file
        string SettingPath
        {
            // This must match the path SettingManage writes. The password check and Dispose both
            // read or delete this file.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lanravel", "CloudUploadClient", "Setting" + AccessCode + ".json"); }
        }

        public void Dispose()
        {
            File.Delete(SettingPath);
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        [Fact]
        public void SettingManage_KeepsTheLastChoicesPerAccessCode()
        {
            var setting = SettingManage.Load(AccessCode);
            Assert.Null(setting.Server);
            // -1 in each of room, archive and content means nothing has been chosen yet for this
            // code.
            Assert.Equal(new[] { -1L, -1L, -1L }, new[] { setting.RoomID, setting.ArchiveID, setting.ContentID });

            var login = new UploadLogin() { Server = new UploadServer("http://localhost:5080"), Account = "user", Password = "password" };
            setting.SetServer(login);
            setting.SetRoom(new ApiRoom() { RoomID = 1 });
            setting.SetArchive(new ApiBookArchive() { ArchiveID = 4 });
            setting.SetContent(new ApiBookContent() { ContentID = 103 });
            // Each Set call saves the file, and the password must not appear as a plain JSON
            // string in it.
            Assert.DoesNotContain("\"password\"", File.ReadAllText(SettingPath));

            var loaded = SettingManage.Load(AccessCode);
            Assert.Equal("http://localhost:5080/", loaded.Server.Address);
            Assert.Equal(new[] { "user", "password" }, new[] { loaded.Account, loaded.Password });
            Assert.Equal(new[] { 1L, 4L, 103L }, new[] { loaded.RoomID, loaded.ArchiveID, loaded.ContentID });
            // An access code with no saved file loads with no server.
            Assert.Null(SettingManage.Load(Guid.NewGuid().ToString("N")).Server);

            // Clearing the server also drops the account, but the room, archive and content
            // choices stay saved.
            loaded.SetServer(null);
            var forgotten = SettingManage.Load(AccessCode);
            Assert.Null(forgotten.Server);
            Assert.Null(forgotten.Account);
            Assert.Equal(103L, forgotten.ContentID);
        }

        [Fact]
        public void WazaPlugin_ReadsTheCommandLine()
        {
            Directory.CreateDirectory(Folder);
            var document = Path.Combine(Folder, "document.docx");
            var preview = Path.Combine(Folder, "document.png");
            var photo = Path.Combine(Folder, "photo.jpg");
            File.WriteAllBytes(document, new byte[10]);
            File.WriteAllBytes(preview, new byte[4]);
            File.WriteAllBytes(photo, new byte[7]);

            // Arguments are access code, "1" for upload-and-delete, then paths. document.png sits
            // beside document.docx and becomes its preview, not a file of its own. The empty
            // string adds no file. So the result is two files, with preview sizes 4 and 0.
            var plugin = new WazaPlugin(new[] { "code", "1", document, preview, photo, "" });

            Assert.Equal("code", plugin.AccessCode);
            Assert.True(plugin.IsUploadAndDelete);
            Assert.Equal(new[] { document, photo }, plugin.WazaFiles.Select(item => item.FullPath));
            Assert.Equal(new[] { 10L, 7L }, plugin.WazaFiles.Select(item => item.Size));
            Assert.Equal(new[] { 4L, 0L }, plugin.WazaFiles.Select(item => item.PreviewSize));
            // With only a code and "0", the flag is false.
            Assert.False(new WazaPlugin(new[] { "code", "0" }).IsUploadAndDelete);
        }
    }
}
