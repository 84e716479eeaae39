/*
 * Publishes packages by archiving a one-file folder into the repository folder, and serves that
 * folder by URL path so installs can download from it. The constructor creates the folders, starts
 * the listener and launches Serve in the background. Dispose closes the listener and deletes
 * everything under Root.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Belsarel.VI.Core.Package;
using Belsarel.VI.Core.Serialization;

namespace Package.Tests
{
    /// <summary>
    /// A package repository in a temporary folder, served over HTTP on 127.0.0.1 on a free port,
    /// plus an empty local package folder.
    /// </summary>
    public sealed class PackageRepository : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public PackageRepository()
        {
            // Root holds the src, repository and packages folders. Only the first two are created;
            // PackageDirPath is merely named here.
            Root = Directory.CreateTempSubdirectory("pkgtest").FullName;
            RepositoryDirPath = Directory.CreateDirectory(Path.Combine(Root, "repository")).FullName;
            PackageDirPath = Path.Combine(Root, "packages");

            // Binding a TcpListener to port 0 makes the system pick a free port. It is stopped at
            // once so that HttpListener can claim the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // Serve is started and not awaited; it keeps answering requests until the listener
            // stops.
            Task.Run(Serve);
        }

        public string Root { get; }
        public string RepositoryDirPath { get; }
        public string PackageDirPath { get; }
        public string Url { get; }

        /// <summary>Packs a folder holding one file into the repository, as a published package.</summary>
        public async Task<AppPackage> PublishAsync(string name, string version, string fileContent)
        {
            // The package file name is name_version plus the default package extension, for
            // example Engine_1.2.0 followed by that extension.
            var package = new AppPackage(name, version, name + "_" + version + AppPackage.DefaultPackageFileExtension);
            // The source folder is Root/src/<PackageDirName> and holds only content.txt.
            string srcDirPath = Directory.CreateDirectory(Path.Combine(Root, "src", package.PackageDirName)).FullName;
            File.WriteAllText(Path.Combine(srcDirPath, "content.txt"), fileContent);
            // The archive lands in RepositoryDirPath under package.FileName, which is where Serve
            // looks for requested files.
            await new AppPackageInstaller().ArchiveAsync(package, srcDirPath, RepositoryDirPath, package.FileName);
            return package;
        }

        /// <summary>A dependency list of the given packages in its JSON form, pointing at this repository.</summary>
        public string DependencyJson(params AppPackage[] packages)
        {
            // Each package contributes its own ToJson text. The list names this server's URL as
            // the repository and PackageDirPath as the install folder.
            var items = Array.ConvertAll(packages, p => p.ToJson());
            return "{\"appName\":\"ModelingTool\",\"repository\":" + JsonSerializer.ToJsonString(Url)
                + ",\"packageDirPath\":" + JsonSerializer.ToJsonString(PackageDirPath)
                + ",\"packages\":[" + string.Join(",", items) + "]}";
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // When Dispose closes the listener, the pending GetContextAsync throws, and
                    // the catch ends Serve.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // The URL path, stripped of its leading slash, is read as a file path inside the
                // repository folder.
                string path = Path.Combine(RepositoryDirPath, context.Request.Url.AbsolutePath.TrimStart('/'));
                using (var response = context.Response)
                {
                    // A missing file gets status 404 with no body. continue still leaves the using
                    // block, so the response is disposed and sent.
                    if (!File.Exists(path))
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    byte[] body = File.ReadAllBytes(path);
                    // The length is set before the write, so the whole file goes out with a
                    // Content-Length header.
                    response.ContentLength64 = body.Length;
                    await response.OutputStream.WriteAsync(body);
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(Root, true);
        }
    }
}
