/*
 * Starts a BookDriveServer in-process on a loopback port and gives the tests an UploadServer aimed
 * at that same port. xUnit creates one fixture for the "BookDrive" collection and shares it across
 * that collection's test classes. Dispose stops the server and deletes its files folder. The
 * assembly attribute makes all tests run one at a time.
 */
using Lanravel.CloudUploadLibrary.Common;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudUpload.Tests
{
    // The BookDrive stand-in, started in-process on a free loopback port
    public class BookDriveFixture : IDisposable
    {
        public Lanravel.BookDriveServer.BookDriveServer Drive { get; private set; }
        public UploadServer Server { get; private set; }

        public BookDriveFixture()
        {
            // Port 0 lets the system choose a free port, and the listener is stopped at once so
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Seed data is read from BookDriveData.json in the test output folder, and stored
            // files go to a new GUID-named temp folder for each run.
            Drive = new Lanravel.BookDriveServer.BookDriveServer(port,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BookDriveData.json"),
                Path.Combine(Path.GetTempPath(), "BookDriveTests" + Guid.NewGuid().ToString("N")));
            Drive.Start();
            // The address uses the same port, so WebApi calls made through Server reach Drive.
            Server = new UploadServer("http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            Drive.Stop();
            if (Directory.Exists(Drive.FilesFolder))
                Directory.Delete(Drive.FilesFolder, true);
        }
    }

    [CollectionDefinition("BookDrive")]
    public class BookDriveCollection : ICollectionFixture<BookDriveFixture>
    {
    }
}
