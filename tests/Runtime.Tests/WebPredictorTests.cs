/*
 * Starts the web predictor server on a free loopback port, serving a folder with two saved runtime
 * files and a text file. The tests check that WebPredictor lists only the runtimes by name, and
 * that it turns the server's refusal to load one into an ApplicationException. Each test has its
 * own folder and server, disposed afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Belsarel.VI.Core.Prediction.Image;

namespace Belsarel.Rennemex.Runtime.Tests
{
    /// <summary>
    /// WebPredictor against the web predictor server stand-in on a free 127.0.0.1 port, serving
    /// a folder with two runtime files.
    /// </summary>
    public class WebPredictorTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("runtimes").FullName;
        private readonly string _host;
        private readonly WebPredictorServer.Server _server;

        public WebPredictorTests()
        {
            // Save needs a runtime directory. This empty one is removed once both files are
            // written.
            var location = Directory.CreateTempSubdirectory("runtime").FullName;
            foreach (var name in new[] { "line-a", "line-b" })
            {
                new PredictRuntime { Version = PredictRuntime.MinimumVersion }.Save(location, Path.Combine(_folder, name + PredictRuntime.Extension));
            }
            Directory.Delete(location, true);
            // A non-runtime file that the listing must leave out.
            File.WriteAllText(Path.Combine(_folder, "notes.txt"), "not a runtime");

            // Binding to port 0 lets the system pick a free port. The listener is then stopped so
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _host = $"127.0.0.1:{port}";
            _server = new WebPredictorServer.Server(port, _folder);
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void GetAvailableRuntimeNames_ListsTheServersRuntimes()
        {
            Assert.Equal(new[] { "line-a", "line-b" }, WebPredictor.GetAvailableRuntimeNames(_host));
        }

        [Fact]
        public void Load_ReportsTheServersRefusal()
        {
            var e = Assert.Throws<ApplicationException>(() => WebPredictor.Load(_host, "line-a"));
            // The HTTP failure is kept as the inner exception, and it carries status 500.
            Assert.Equal(HttpStatusCode.InternalServerError, Assert.IsType<HttpRequestException>(e.InnerException).StatusCode);
        }
    }
}
