// Stand-in for the TELVIRIX update server, which cannot be had: on http://localhost:5000/ it serves the core package
// as Core.zip, made from the stand-in core package's publish folder, and the package version it offers.
// Arguments: that publish folder, and the version number.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;

namespace UpdateServer
{
    internal static class Program
    {
        private static readonly string[] CorePackageFiles = { "TELVIRIX.Core.dll", "TELVIRIXRunner.bin", "LiteDB.dll", "Newtonsoft.Json.dll" };

        private static void Main(string[] args)
        {
            string publishDirPath = args[0];
            byte[] version = Encoding.UTF8.GetBytes(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:5000/");
            listener.Start();
            Console.WriteLine("Listening on http://localhost:5000/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                Console.WriteLine("GET " + path);
                using (HttpListenerResponse response = context.Response)
                {
                    if (path == "/api/telvirix/currentcoreversion")
                    {
                        response.OutputStream.Write(version, 0, version.Length);
                    }
                    else if (path != "/api/telvirix/downloadcore")
                    {
                        response.StatusCode = 404;
                    }
                    else if (!CorePackageFiles.All(file => File.Exists(Path.Combine(publishDirPath, file))))
                    {
                        response.StatusCode = 204;
                    }
                    else
                    {
                        using (var zip = new ZipArchive(response.OutputStream, ZipArchiveMode.Create))
                        {
                            foreach (string file in CorePackageFiles)
                            {
                                zip.CreateEntryFromFile(Path.Combine(publishDirPath, file), file);
                            }
                        }
                    }
                }
            }
        }
    }
}
