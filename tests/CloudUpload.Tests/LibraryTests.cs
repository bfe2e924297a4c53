/*
 * Runs WebApi and RemoteChannel against the shared BookDrive server. It logs in, walks rooms to
 * archives to contents, and logs out. It checks that a wrong password yields null. It checks that
 * a TranceData sent through RemoteChannel reaches a RemoteObject's OnTranceData handler. The
 * expected names and IDs come from the data file the fixture loads.
 */
using Lanravel.CloudUploadLibrary.Cloud;
using Lanravel.CloudUploadLibrary.Common;
using Lanravel.CloudUploadLibrary.Remote;
using System.Linq;
using Xunit;

namespace CloudUpload.Tests
{
    /// <summary>
    /// Joining the collection is what makes xUnit pass the shared fixture into the constructor.
    /// </summary>
    [Collection("BookDrive")]
    public class LibraryTests
    {
        readonly BookDriveFixture Fixture;

        public LibraryTests(BookDriveFixture fixture)
        {
            Fixture = fixture;
        }

        [Fact]
        public void WebApi_LogsInListsTheDriveAndLogsOut()
        {
            var login = WebApi.Login(Fixture.Server, "user", "password");
            Assert.Equal("Lanravel User", login.PersonName);

            var rooms = WebApi.LoadRooms(login);
            Assert.Equal(new[] { "BookDrive Room", "Road Survey Room" }, rooms.Select(item => item.Name));

            var archives = WebApi.LoadArchives(login, rooms[0]);
            // A room with no archives yields null, not an empty list.
            Assert.Null(WebApi.LoadArchives(login, rooms[1]));
            var book = archives.Single(item => item.Name == "Upload Book");
            Assert.Equal(BookArchiveType.Book, book.Type);
            // Only the root archive has no parent ID.
            Assert.Null(archives.Single(item => item.Type == BookArchiveType.Root).ParentID);

            var contents = WebApi.LoadContents(login, rooms[0], book);
            // Only the first three contents are checked, in server order; the third is a folder
            // whose type is FolderAutoShuffle.
            Assert.Equal(new[] { "Upload Book", "Folder", "Auto Shuffle" }, contents.Take(3).Select(item => item.Name));
            Assert.Equal(BookContentType.FolderAutoShuffle, contents[2].Type);

            // Logout takes only the server. After it, LoadRooms with the old login returns an
            // empty list rather than null.
            WebApi.Logout(login.Server);
            Assert.Empty(WebApi.LoadRooms(login));
        }

        [Fact]
        public void WebApi_Login_WithAWrongPassword_IsNull()
        {
            Assert.Null(WebApi.Login(Fixture.Server, "user", "wrong"));
        }

        [Fact]
        public void RemoteChannel_HandsTranceDataToTheServersObject()
        {
            var remote = new RemoteObject();
            TranceData received = null;
            remote.OnTranceData += (sender, data) => received = data;

            var login = new UploadLogin() { Server = Fixture.Server, Account = "user", Password = "password" };
            var room = new ApiRoom() { RoomID = 1, Name = "BookDrive Room" };
            var book = new ApiBookArchive() { ArchiveID = 4, Name = "Upload Book" };
            var folder = new ApiBookContent() { ContentID = 103, Name = "Auto Shuffle" };
            var sent = new TranceData(login, room, book, folder, new[] { new UploadFile("/tmp/a.jpg", "/tmp/a.png") }, true);

            // The server object is registered before the client connects. The finally block
            // unregisters both in reverse order, so a failed assertion does not leave the channel
            // registered for later tests.
            RemoteChannel.RegisterServer(remote);
            try
            {
                // If registration fails, the assertion shows the channel's last error message.
                Assert.True(RemoteChannel.RegisterClient(), RemoteChannel.LastErrorMessage);
                RemoteChannel.GetObject().TranceData(sent);
            }
            finally
            {
                RemoteChannel.UnregisterClient();
                RemoteChannel.UnregisterServer();
            }

            // The handler receives a different instance, so each field is compared to show the
            // values arrived intact.
            Assert.NotSame(sent, received);
            Assert.Equal(login, received.Target.Login);
            // On arrival, Target holds room, book and folder as separate IDs and names.
            Assert.Equal(new object[] { 1L, "BookDrive Room", 4L, "Upload Book", 103L, "Auto Shuffle" },
                new object[] { received.Target.RoomID, received.Target.RoomName, received.Target.BookID, received.Target.BookName, received.Target.FolderID, received.Target.FolderName });
            Assert.Equal("/tmp/a.png", received.Files.Single().PreviewPath);
            Assert.True(received.IsUploadAndDelete);
        }
    }
}
