/*
 * Exercises UploadFileModel against the shared BookDrive server. The cases are a block upload of a
 * large binary file, reduction of a JPEG with a preview, errors for a wrong password and for a
 * book without upload authority, use of a given login, and when Cancel applies. Each test has its
 * own temp folder. The Upload helper blocks until OnStoped fires, because the model reports the
 * end of an upload only through that event. Results are checked by reading the files the drive
 * stored, through FilePath and PreviewPath.
 */
using Lanravel.CloudUploadLibrary.Cloud;
using Lanravel.CloudUploadLibrary.Common;
using Lanravel.CloudUploadServer.Common;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace CloudUpload.Tests
{
    [Collection("BookDrive")]
    public class ServerTests : IDisposable
    {
        readonly BookDriveFixture Fixture;
        readonly string Folder = Path.Combine(Path.GetTempPath(), "UploadTests" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Reduce mode fits images within 200x160 and previews within 64x64, both at quality 80.
        /// </summary>
        readonly UploadSetting Setting = new UploadSetting()
        {
            ImageMode = ImageModeType.Reduce,
            ImageWidth = 200,
            ImageHeight = 160,
            ImageQuality = 80,
            PreviewWidth = 64,
            PreviewHeight = 64,
            PreviewQuality = 80,
        };

        public ServerTests(BookDriveFixture fixture)
        {
            Fixture = fixture;
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Book 4 pairs with folder 103, and any other book ID pairs with folder 105.
        /// </summary>
        UploadTarget Target(string password = "password", long book_id = 4)
        {
            var login = new UploadLogin() { Server = Fixture.Server, Account = "user", Password = password, PersonID = 1 };
            return new UploadTarget(login, new ApiRoom() { RoomID = 1 }, new ApiBookArchive() { ArchiveID = book_id }, new ApiBookContent() { ContentID = book_id == 4 ? 103 : 105 });
        }

        // Uploads as the server window does and waits until the model stops
        static ProgressArgs Upload(UploadFileModel model, UploadLogin login = null)
        {
            // The handler is attached before Upload starts, so a quick stop is still seen.
            ProgressArgs stopped = null;
            var done = new ManualResetEventSlim();
            model.OnStoped += (sender, e) => { stopped = e; done.Set(); };
            model.Upload(login);
            // The one-minute limit turns a hung upload into a failure instead of a blocked run.
            Assert.True(done.Wait(TimeSpan.FromMinutes(1)), "the upload did not stop");
            return stopped;
        }

        ApiBookContent Uploaded(UploadTarget target, string name)
        {
            var login = WebApi.Login(Fixture.Server, "user", "password");
            var contents = WebApi.LoadContents(login, new ApiRoom() { RoomID = 1 }, new ApiBookArchive() { ArchiveID = target.BookID });
            // The lookup logs in afresh and matches by name inside the target folder. Single would
            // fail on a repeated name, so each test uploads a distinct file name.
            return contents.Single(item => item.Name == name && item.ParentID == target.FolderID);
        }

        [Fact]
        public void Upload_SendsALargeFileInBlocks()
        {
            var path = Path.Combine(Folder, "large.bin");
            // The array is 1,048,576 + 300,000 = 1,348,576 bytes. The seed 1 makes the content the
            // same on every run.
            var bytes = new byte[1048576 + 300000];
            new Random(1).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);

            var target = Target();
            var model = new UploadFileModel(target, new UploadFile(path, ""), Setting);
            int sends = 0;
            model.OnCountUp += (sender, e) => sends++;
            var stopped = Upload(model);

            Assert.Equal(UploadState.Succcess, model.State);
            Assert.Equal(3, sends);
            Assert.True(stopped.ProgressIndex > 0);
            Assert.Equal(stopped.ProgressMax, stopped.ProgressIndex);
            var uploaded = Uploaded(target, "large.bin");
            Assert.Equal(bytes, File.ReadAllBytes(Fixture.Drive.FilePath(uploaded.ContentID, "large.bin")));
            // A non-image file is stored without a preview.
            Assert.False(File.Exists(Fixture.Drive.PreviewPath(uploaded.ContentID)));
        }

        [Fact]
        public void Upload_ReducesALargeJpegAndSendsAPreview()
        {
            var path = Path.Combine(Folder, "photo.jpg");
            // At 800x600 the bitmap exceeds both the image limit and the preview limit.
            using (var bitmap = new Bitmap(800, 600))
            {
                var random = new Random(2);
                for (int y = 0; y < bitmap.Height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                        bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), x % 256, y % 256));
                bitmap.Save(path, ImageFormat.Jpeg);
            }

            var target = Target();
            var model = new UploadFileModel(target, new UploadFile(path, ""), Setting);
            Upload(model);

            Assert.Equal(UploadState.Succcess, model.State);
            var uploaded = Uploaded(target, "photo.jpg");
            using (var image = new Bitmap(Fixture.Drive.FilePath(uploaded.ContentID, "photo.jpg")))
                Assert.Equal(new Size(200, 150), image.Size);
            using (var preview = new Bitmap(Fixture.Drive.PreviewPath(uploaded.ContentID)))
                Assert.Equal(new Size(64, 48), preview.Size);
        }

        [Fact]
        public void Upload_WithAWrongPassword_EndsInError()
        {
            var path = Path.Combine(Folder, "wrong.txt");
            File.WriteAllText(path, "text");

            var model = new UploadFileModel(Target("wrong"), new UploadFile(path, ""), Setting);
            var stopped = Upload(model);

            Assert.Equal(UploadState.Error, model.State);
            // The model's message is WebApi's text for ReturnValue.Error, and progress stays at 0
            // because nothing was sent.
            Assert.Equal(WebApi.GetErrorMessage((int)ReturnValue.Error), model.ErrorMessage);
            Assert.Equal(0, stopped.ProgressIndex);
        }

        [Fact]
        public void Upload_IntoABookWithoutUploadAuthority_EndsInError()
        {
            var path = Path.Combine(Folder, "denied.txt");
            File.WriteAllText(path, "text");

            // Book 5 uses folder 105, and the assertion expects an Error_InvalidArgument message
            // there.
            var model = new UploadFileModel(Target(book_id: 5), new UploadFile(path, ""), Setting);
            Upload(model);

            Assert.Equal(UploadState.Error, model.State);
            Assert.Equal(WebApi.GetErrorMessage((int)ReturnValue.Error_InvalidArgument), model.ErrorMessage);
        }

        [Fact]
        public void Upload_WithTheLastLogin_SkipsTheLogin()
        {
            var path = Path.Combine(Folder, "again.txt");
            File.WriteAllText(path, "text");
            var target = Target();
            WebApi.Logout(Fixture.Server);

            // the session ended, so the upload fails unless it logs in
            var model = new UploadFileModel(target, new UploadFile(path, ""), Setting);
            // The login given here belongs to the ended session, and an Error state shows that the
            // model did not log in again.
            Upload(model, target.Login);

            Assert.Equal(UploadState.Error, model.State);
        }

        [Fact]
        public void Cancel_OnlyWhileWaiting()
        {
            var path = Path.Combine(Folder, "cancel.txt");
            File.WriteAllText(path, "text");

            var waiting = new UploadFileModel(Target(), new UploadFile(path, ""), Setting);
            // A model that has never started goes straight to Cancel.
            waiting.Cancel();
            Assert.Equal(UploadState.Cancel, waiting.State);

            var started = new UploadFileModel(Target(), new UploadFile(path, ""), Setting);
            var done = new ManualResetEventSlim();
            started.OnStoped += (sender, e) => done.Set();
            // A null login lets the model log in by itself.
            started.Upload(null);
            // CanCancel is already false right after Upload. So the Cancel that follows changes
            // nothing, and the upload still ends in Succcess.
            Assert.False(started.CanCancel());
            started.Cancel();
            done.Wait(TimeSpan.FromMinutes(1));
            Assert.Equal(UploadState.Succcess, started.State);
        }
    }
}
