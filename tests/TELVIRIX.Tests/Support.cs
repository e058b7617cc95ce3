using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using TELVIRIX.CommonLib;
using Xunit;

// The tests share the environment, the storage folder and port 5000.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELVIRIX.Tests
{
    // A new storage folder: XDG_DATA_HOME, which AppData follows on Linux, points at a new temporary folder.
    internal sealed class TempStorage : IDisposable
    {
        /// <summary>
        /// Each instance creates its own new folder when it is constructed.
        /// </summary>
        internal string RootPath { get; } = Directory.CreateTempSubdirectory().FullName;
        internal string DirPath => Path.Combine(RootPath, "Intel", "TELVIRIX");
        internal string LibsDirPath => Path.Combine(DirPath, "Libs");

        internal TempStorage()
        {
            // The variable is process-wide and is not reset on Dispose, so the next TempStorage
            // replaces it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", RootPath);
        }

        public void Dispose()
        {
            Directory.Delete(RootPath, true);
        }
    }

    // The stand-in update server, offering the published stand-in core package at the given version.
    internal sealed class StandInServer : IDisposable
    {
        private readonly Process _process;
        private int _downloads;

        internal StandInServer(int version)
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up to the first ancestor holding a stubs folder; if none exists, Parent
            // becomes null and this throws.
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
            {
                root = root.Parent;
            }
            // Output is redirected so that Downloads can read the server's request log.
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "UpdateServer.dll"));
            info.ArgumentList.Add(Path.Combine(root.FullName, "stubs", "TELVIRIX.Core", "bin", "publish"));
            info.ArgumentList.Add(version.ToString());
            _process = Process.Start(info);
            // The server prints its first line after it starts listening, so this waits until port
            // 5000 is open.
            _process.StandardOutput.ReadLine();
        }

        // The server prints each request it answers: a request of the test's own marks the end of those before it.
        internal int Downloads
        {
            get
            {
                using (var client = new HttpClient())
                {
                    client.GetAsync("http://localhost:5000/end").Wait();
                }
                // The loop also stops on null, which is what it reads if the server process has
                // exited.
                for (string line; (line = _process.StandardOutput.ReadLine()) != null && line != "GET /end";)
                {
                    // The count accumulates across reads, because each read consumes the lines it
                    // has seen.
                    _downloads += line == "GET /api/telvirix/downloadcore" ? 1 : 0;
                }
                return _downloads;
            }
        }

        public void Dispose()
        {
            // The server loops forever, so it is killed; waiting for it frees port 5000 for the
            // next server.
            _process.Kill();
            _process.WaitForExit();
        }
    }

    internal static class Code
    {
        // A process keeps only the low 8 bits of its exit code on Linux, so the runner's codes compare mod 256.
        internal static void Equal(ReturnCode expected, IntPtr actual)
        {
            // For example, 1401 becomes 1401 - 5 * 256 = 121.
            Assert.Equal((int)expected & 0xFF, (int)actual & 0xFF);
        }
    }
}
