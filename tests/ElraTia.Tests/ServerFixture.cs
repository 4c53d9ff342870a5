using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using RallaTixServer;

namespace ElraTia.Tests
{
    /// <summary>
    /// Starts the stand-in web services (stubs/RallaTixServer) in-process on a free loopback port
    /// and points Config's service URLs at it through their environment variables. Server.FailAll
    /// and Server.PatchDelay switch its failure and slow-PATCH settings at run time. ClosedUrl names
    /// a loopback port that nothing listens on.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly WebApplication _app;

        public string BaseUrl { get; }

        public static string ClosedUrl
        {
            get
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return "http://127.0.0.1:" + port;
            }
        }

        public string UploadsFolder { get; } = Path.Combine(Path.GetTempPath(), "elratia-uploads-" + Guid.NewGuid().ToString("N"));

        public ServerFixture()
        {
            _app = Server.Build(new[] { "--urls", "http://127.0.0.1:0", "--UploadsFolder", UploadsFolder, "--Logging:LogLevel:Default", "Warning" });
            _app.StartAsync().GetAwaiter().GetResult();
            BaseUrl = _app.Urls.First();
            Environment.SetEnvironmentVariable("AMBASSADOR_WS_URL", BaseUrl + "/api/v2");
            Environment.SetEnvironmentVariable("RALLATIX_WS_URL", BaseUrl + "/api");
            Environment.SetEnvironmentVariable("RALLATIX_WS_RESUMABLE_UPLOAD_URL", BaseUrl + "/uploads/");
        }

        public void Dispose()
        {
            Server.FailAll = false;
            Server.PatchDelay = TimeSpan.Zero;
            Server.AbsoluteLocation = false;
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            Directory.Delete(UploadsFolder, true);
        }
    }
}
