using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AutoUpdateLibrary;
using Xunit;

namespace Suite.Tests.AutoUpdate
{
    /// <summary>An update source on 127.0.0.1 serving the files a test puts in it.</summary>
    public sealed class UpdateServer : IDisposable
    {
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        readonly HttpListener listener = new HttpListener();
        public readonly string Address;

        public UpdateServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://127.0.0.1:" + port + "/app/";
            listener.Prefixes.Add(Address);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                string name = context.Request.Url.AbsolutePath.Substring("/app/".Length).TrimStart('/');
                if (Files.TryGetValue(name, out byte[] data))
                    context.Response.OutputStream.Write(data, 0, data.Length);
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }

    public class AutoUpdateTests : IDisposable
    {
        readonly UpdateServer server = new UpdateServer();
        readonly string root = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));

        public AutoUpdateTests()
        {
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("GAMINGCENTER_UPDATE_SERVER", server.Address.TrimEnd('/'));
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(root, true);
        }

        static string Versions(string appVersion, params string[] files) =>
            "<Apps><App name=\"GamingCenter\" arch=\"x64\" version=\"" + appVersion + "\">" + string.Concat(files) + "</App></Apps>";

        static string FileNode(string id, string version, string crc) =>
            "<File id=\"" + id + "\" path=\"" + id + ".txt\" version=\"" + version + "\" crc=\"" + crc + "\"/>";

        string Crc(string text) => new AutoUpdateLibrary.AutoUpdate(root).ComputeChecksum(Encoding.UTF8.GetBytes(text)).ToString("X");

        static T Wait<T>(Action<Action<T>> hook) where T : class
        {
            T result = null;
            var done = new ManualResetEvent(false);
            hook(value => { result = value; done.Set(); });
            Assert.True(done.WaitOne(10000), "no event");
            return result;
        }

        [Fact]
        public void NewerFilesAreDownloadedCheckedAndInstalledWithABackup()
        {
            File.WriteAllText(Path.Combine(root, "Versions.xml"), Versions("1.0.0.0", FileNode("a", "1.0.0.0", "0xffffffff")));
            File.WriteAllText(Path.Combine(root, "a.txt"), "old");
            server.Files["Versions.xml"] = Encoding.UTF8.GetBytes(Versions("1.0.0.0", FileNode("a", "1.1.0.0", Crc("new")), FileNode("b", "1.0.0.0", Crc("bee"))));
            server.Files["a_1100"] = Encoding.UTF8.GetBytes("new");
            server.Files["b_1000"] = Encoding.UTF8.GetBytes("bee");

            var update = new AutoUpdateLibrary.AutoUpdate(root);
            var toDownload = Wait<List<UpdateFile>>(set => { update.OnFilesDownloadAvailable = (s, e) => set((List<UpdateFile>)s); update.CheckDownloadAvailableAsync(); });
            Assert.Equal(new[] { "a", "b" }, toDownload.ConvertAll(f => f.Id));

            Wait<object>(set => { update.OnFilesUpdateAvailable = (s, e) => set(s); update.DownloadUpdateFilesAsync(); });
            var completed = Wait<object>(set => { update.OnFilesUpdateCompleted = (s, e) => set(s); update.ReplaceUpdateFiles(); });

            Assert.Equal("new", File.ReadAllText(Path.Combine(root, "a.txt")));
            Assert.Equal("bee", File.ReadAllText(Path.Combine(root, "b.txt")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(root, "Backup", "a_1000")));
            var local = UpdateVersion.GetUpdateVersions(Path.Combine(root, "Versions.xml"))[0];
            Assert.Equal(new[] { "1.1.0.0", "1.0.0.0" }, local.FileList.ConvertAll(f => f.Version.ToString()));
        }

        [Fact]
        public void ANewerAppVersionIsAnnounced()
        {
            File.WriteAllText(Path.Combine(root, "Versions.xml"), Versions("1.0.0.0"));
            server.Files["Versions.xml"] = Encoding.UTF8.GetBytes(Versions("2.0.0.0"));
            var update = new AutoUpdateLibrary.AutoUpdate(root);
            var found = Wait<UpdateVersion>(set => { update.OnAppDownloadAvailable = (s, e) => set((UpdateVersion)s); update.CheckDownloadAvailableAsync(); });
            Assert.Equal(new Version(2, 0, 0, 0), found.Version);
        }

        [Fact]
        public void AFileWhoseCrcDoesNotMatchIsReportedAndNotInstalled()
        {
            File.WriteAllText(Path.Combine(root, "Versions.xml"), Versions("1.0.0.0"));
            server.Files["Versions.xml"] = Encoding.UTF8.GetBytes(Versions("1.0.0.0", FileNode("a", "1.0.0.0", Crc("expected"))));
            server.Files["a_1000"] = Encoding.UTF8.GetBytes("tampered");

            var update = new AutoUpdateLibrary.AutoUpdate(root) { IsAutoRun = true };
            var failure = Wait<string>(set => { update.OnFilesDownloadFailed = (s, e) => set((string)s); update.CheckDownloadAvailableAsync(); });
            Assert.Contains("CRC check failed", failure);
            Assert.False(update.IsFilesUpdateAvailable);
            Assert.False(File.Exists(Path.Combine(root, "a.txt")));
        }
    }
}
