using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CALTETIX.ProgramUpdate.Lib.Services;
using Stubs.UpdateServer;
using Xunit;

namespace CALTETIX.ProgramUpdate.Tests
{
    /// <summary>
    /// The Lib's singletons (SystemDataManager, UpdaterInfoManager, LookupUpdateTimerService) and
    /// CoreConfig are shared: their tests run one after another in the collection "Subject". The local
    /// data live in a temporary folder; each Serve starts the update-server stand-in on a copy of
    /// Data/UpdateServer and points APISettings at it.
    /// </summary>
    public class LibFixture : IDisposable
    {
        private readonly string _root = Directory.CreateTempSubdirectory("programupdate-tests").FullName;

        public LibFixture()
        {
            APISettings.Instance.DataFolder = Path.Combine(_root, "client");
        }

        /// <summary>
        /// Starts the stand-in on the test data, after edit(folder) changed them.
        /// </summary>
        public IDisposable Serve(Action<string> edit = null)
        {
            var folder = Directory.CreateDirectory(Path.Combine(_root, Guid.NewGuid().ToString("N"))).FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data", "UpdateServer")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            edit?.Invoke(folder);

            var port = FreePort();
            var server = new UpdateServerStandIn(folder, port);
            APISettings.Instance.ServerAddress = $"http://127.0.0.1:{port}/";
            return server;
        }

        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }
    }
}
