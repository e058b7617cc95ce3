using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using TELVIRIX.CommonLib;
using TELVIRIX.CommonLib.Extensions;
using TELVIRIX.CommonLib.Models;

namespace TELVIRIX
{
    /// <summary>
    /// Downloads the core package into the libs directory and records its version through the
    /// runner. Results are IntPtr codes, and zero means success.
    /// </summary>
    internal class CoreUpdater
    {
        private TELVIRIXEnvironment TargetEnvironment { get; }
        private TELVIRIXStorageLocation StorageLocation { get; }
        private string RunnerPath { get; }
        private string CacheDirPath { get; }
        private string LibsDirPath { get; }
        /// <summary>
        /// Each environment maps to its own API root. The trailing slash matters:
        /// "telvirix/downloadcore" resolves beneath "/api/", not in place of it. An unknown
        /// environment throws.
        /// </summary>
        private Uri BaseAddress
        {
            get
            {
                switch (TargetEnvironment)
                {
                    case TELVIRIXEnvironment.Prod:
                        return new Uri("https://updates.example/api/");
                    case TELVIRIXEnvironment.Beta:
                        return new Uri("https://staging-updates.example/api/");
                    case TELVIRIXEnvironment.Dev:
                        return new Uri("http://localhost:5000/api/");
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private string NetworkCredential
        {
            get
            {
                return
                    Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1")
                        .GetBytes("USERNAME:PASSWORD"));
            }
        }

        /// <summary>
        /// CleanLibsDirectory keeps only these names, and IsPackageDownloaded requires all of them.
        /// A file added to the package but not listed here is deleted at every start.
        /// </summary>
        private List<string> _requiredCorePackageFiles = new List<string>()
        {
            "TELVIRIX.Core.dll",
            "TELVIRIXRunner.bin",
            "LiteDB.dll",
            "Newtonsoft.Json.dll"
        };
        internal CoreUpdater(string libsDirPath, string runnerPath, string cacheDirPath, TELVIRIXEnvironment targetEnvironment, TELVIRIXStorageLocation storageLocation)
        {
            LibsDirPath = libsDirPath;
            RunnerPath = runnerPath;
            CacheDirPath = cacheDirPath;
            TargetEnvironment = targetEnvironment;
            StorageLocation = storageLocation;
        }

        /// <summary>
        /// Cleaning runs first, so a leftover Core.zip or any stray file is removed. If any
        /// required file is missing, a full download runs and the version is looked up afterwards.
        /// </summary>
        internal IntPtr DownloadOrUpdate()
        {
            CleanLibsDirectory();
            if (!IsPackageDownloaded())
            {
                return DownloadCorePackage(null);
            }

            return UpdateCorePackage();
        }

        private void CleanLibsDirectory()
        {
            DirectoryInfo dir = new DirectoryInfo(LibsDirPath);
            if (!dir.Exists)
            {
                return;
            }

            // Only top-level files are checked, and the name match is case-sensitive. A file that
            // differs only in case from a listed name is deleted.
            foreach (FileInfo file in dir.EnumerateFiles())
            {
                if (!_requiredCorePackageFiles.Contains(file.Name))
                {
                    File.Delete(file.FullName);
                }
            }
        }

        /// <summary>
        /// Both versions come from the runner already in the libs directory. A connection error on
        /// the remote check fails without touching local files. Any other error from either call
        /// forces a full re-download.
        /// </summary>
        private IntPtr UpdateCorePackage()
        {
            Runner runner = new Runner(RunnerPath, CacheDirPath, TargetEnvironment, StorageLocation);
            var localVersionRetVal = runner.Start(out int localCorePackageVersion, "GetLocalCorePackageVersion");
            var remoteVersionRetVal = runner.Start(out int currentCorePackageVersion, "GetCurrentCorePackageVersion");
            if (remoteVersionRetVal.Is(ReturnCode.API_CONNECTION_ERROR))
            {
                return (IntPtr)ReturnCode.TELVIRIX_CORE_UPDATE_FAILED;
            }
            if (localVersionRetVal.IsError() || remoteVersionRetVal.IsError())
            {
                return DownloadCorePackage(null);
            }

            // A local version of 0 means none was recorded. Local 3 and remote 5 downloads; local
            // 5 and remote 3 is treated as up to date, so the package is never downgraded.
            if (localCorePackageVersion == 0 || localCorePackageVersion < currentCorePackageVersion)
            {
                var retVal = DownloadCorePackage(currentCorePackageVersion);
                if (retVal.IsError())
                {
                    return (IntPtr)ReturnCode.TELVIRIX_CORE_UPDATE_FAILED;
                }

                return retVal;
            }

            return (IntPtr)ReturnCode.CORE_FILES_UP_TO_DATE;
        }

        /// <summary>
        /// A null version means it is unknown. It is then asked for after extraction, using the
        /// newly extracted runner. Zip.Extract deletes Core.zip once extraction succeeds.
        /// </summary>
        private IntPtr DownloadCorePackage(int? currentVersion)
        {
            var packageZipPath = Path.Combine(LibsDirPath, "Core.zip");
            var retVal = DownloadFile("telvirix/downloadcore", packageZipPath);
            if (retVal.IsError())
            {
                return retVal;
            }

            retVal = Zip.Extract(packageZipPath, LibsDirPath);
            if (retVal.IsError())
            {
                return retVal;
            }

            // The version is recorded only after a successful extraction, so a failed download
            // keeps the old number and the next start tries again.
            UpdateCorePackageVersion(currentVersion);
            return IntPtr.Zero;
        }

        private void UpdateCorePackageVersion(int? currentVersion)
        {
            Runner runner = new Runner(RunnerPath, CacheDirPath, TargetEnvironment, StorageLocation);
            if (currentVersion == null)
            {
                // If the lookup fails, 0 is stored, which makes UpdateCorePackage download again
                // next time.
                currentVersion = runner.Start(out int version, "GetCurrentCorePackageVersion").IsError() ? 0 : version;
            }
            
            runner.Start("SetLocalCorePackageVersion", currentVersion);
        }

        private bool IsPackageDownloaded()
        {
            var dir = new DirectoryInfo(LibsDirPath);
            if (!dir.Exists)
            {
                return false;
            }

            foreach (string file in _requiredCorePackageFiles)
            {
                var fileInfo = new FileInfo(Path.Combine(LibsDirPath, file));
                if (!fileInfo.Exists)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// HttpWebRequest throws WebException for connection failures and for error statuses, so
        /// those become CORE_DOWNLOAD_CONNECTION_ERROR. The default branch sees only non-error
        /// statuses other than 200 and 204.
        /// </summary>
        private IntPtr DownloadFile(string urlPath, string outputPath)
        {
            HttpWebResponse resp;
            try
            {
                resp = GetResponse(urlPath);
            }
            catch (WebException)
            {
                return (IntPtr)ReturnCode.CORE_DOWNLOAD_CONNECTION_ERROR;
            }
            catch (Exception)
            {
                return (IntPtr)ReturnCode.UNKNOWN_ERROR;
            }

            switch (resp.StatusCode)
            {
                
                case HttpStatusCode.OK:
                    FileInfo fileInfo = new FileInfo(outputPath);
                    // The parent directory is created in case the libs directory was removed after
                    // construction.
                    fileInfo.Directory.Create();
                    using (var fileStream = File.OpenWrite(outputPath))
                    {
                        using (var responseStream = resp.GetResponseStream())
                        {
                            responseStream?.CopyTo(fileStream);
                        }
                    }
                    return IntPtr.Zero;

                case HttpStatusCode.NoContent:
                    return (IntPtr)ReturnCode.API_NO_CONTENT;

                default:
                    return (IntPtr)ReturnCode.API_UNEXPECTED_ERROR;
            }
        }

        /// <summary>
        /// The 30-second limits apply to the connection and to each stream read or write. The Basic
        /// header is added directly, so credentials go with the first request rather than after a
        /// challenge. The system proxy is used.
        /// </summary>
        HttpWebResponse GetResponse(string urlPath)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(BaseAddress, urlPath));
            httpWebRequest.ReadWriteTimeout = 30000;
            httpWebRequest.Timeout = 30000;
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.Headers.Add("Authorization", "Basic " + NetworkCredential);
            httpWebRequest.Method = "GET";
            httpWebRequest.Proxy = WebRequest.GetSystemWebProxy();
            return (HttpWebResponse)httpWebRequest.GetResponse();
        }
    }
}
