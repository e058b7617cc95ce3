using System;
using System.Collections.Generic;
using System.IO;
using TELVIRIX.CommonLib;
using TELVIRIX.CommonLib.Models;

namespace TELVIRIX
{
    /// <summary>
    /// In-process IAGS implementation. Construction prepares directories and synchronously
    /// downloads or updates the core package over the network. After that, each call starts the
    /// runner executable.
    /// </summary>
    public class TELVIRIXManager : IAGS, IDisposable
    {
        internal Runner Runner { get; }

        internal TELVIRIXEnvironment TargetEnvironment { get; }

        internal TELVIRIXStorageLocation StorageLocation { get; }

        /// <summary>
        /// All other paths derive from this one. An unknown StorageLocation throws on every access.
        /// </summary>
        internal string StorageDirPath
        {
            get
            {
                switch (StorageLocation)
                {
                    case TELVIRIXStorageLocation.ProgramData:
                        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel", "TELVIRIX");
                    case TELVIRIXStorageLocation.AppData:
                        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Intel", "TELVIRIX");
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        internal string LibsDirPath
        {
            get
            {
                return Path.Combine(StorageDirPath, "Libs");
            }
        }

        internal string CacheDirPath
        {
            get
            {
                return Path.Combine(StorageDirPath, "Cache");
            }
        }

        internal string TELVIRIXCorePath
        {
            get
            {
                return Path.Combine(LibsDirPath, "TELVIRIX.Core.dll");
            }
        }

        internal string RunnerPath
        {
            get
            {
                return Path.Combine(LibsDirPath, "TELVIRIXRunner.bin");
            }
        }

        /// <summary>
        /// A call with only an environment binds to this overload rather than the one with an
        /// optional parameter. Both end up using AppData.
        /// </summary>
        public TELVIRIXManager(TELVIRIXEnvironment targetEnvironment = TELVIRIXEnvironment.Prod) : this(targetEnvironment, TELVIRIXStorageLocation.AppData)
        { }

        public TELVIRIXManager(TELVIRIXEnvironment targetEnvironment, TELVIRIXStorageLocation storageLocation = TELVIRIXStorageLocation.AppData)
        {
            TargetEnvironment = targetEnvironment;
            StorageLocation = storageLocation;
            // StorageLocation must be assigned before this call because every path derives from
            // it. The Runner is built afterwards, from the same paths.
            InitializeTELVIRIX();
            Runner = new Runner(RunnerPath, CacheDirPath, targetEnvironment, storageLocation);
        }
        #region IAGS Implementation

        /// <summary>
        /// The offline package is extracted into the storage root, not into Libs.
        /// </summary>
        public IntPtr InitializeOfflinePackage(string offlinePackageZipPath)
        {
            return OfflinePackageHandler.Extract(offlinePackageZipPath, StorageDirPath);
        }

        public IntPtr ListSupportedGames(out List<GameInfo> supportedGames)
        {
            return Runner.Start(out supportedGames, "ListSupportedGames");
        }

        public IntPtr UpdateAllAssets()
        {
            return Runner.Start("UpdateAllAssets");
        }

        public IntPtr RunExternalExecutable(string executablePath)
        {
            return RunExternalExecutable(executablePath, null);
        }

        public IntPtr RunExternalExecutable(string executablePath, string arguments)
        {
            return Runner.Start("RunExternalExecutable", executablePath, arguments);
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Directories must exist before the log file is set, and the cache is cleared before the
        /// updater creates cache files through the runner. The update result is ignored, so
        /// construction succeeds even if the download fails; later calls then return
        /// RUNNER_NOT_FOUND.
        /// </summary>
        private void InitializeTELVIRIX()
        {
            CreateDirIfNotExists(StorageDirPath);
            CreateDirIfNotExists(LibsDirPath);
            CreateDirIfNotExists(CacheDirPath);
            Logger.SetLogFile(Path.Combine(StorageDirPath, "TELVIRIX.log"));

            ClearDir(CacheDirPath);
            CoreUpdater updater = new CoreUpdater(LibsDirPath, RunnerPath, CacheDirPath, TargetEnvironment, StorageLocation);
            updater.DownloadOrUpdate();
        }
        private static void CreateDirIfNotExists(string destinationPath)
        {
            DirectoryInfo destinationDir = new DirectoryInfo(destinationPath);
            if (!destinationDir.Exists)
            {
                Directory.CreateDirectory(destinationDir.FullName);
            }
        }

        /// <summary>
        /// Only top-level files are removed. Errors are swallowed so a locked file cannot stop
        /// construction, and any remaining files are left in place.
        /// </summary>
        private void ClearDir(string cacheDirPath)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(cacheDirPath);
                foreach (FileInfo file in dir.GetFiles())
                {
                    file.Delete();
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region IDisposable Implementation
        /// <summary>
        /// There is nothing to release; this only suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        #endregion
        #region API Implementation
        public IntPtr DetectGame(int id)
        {
            return Runner.Start("DetectGame", id);
        }

        public IntPtr DetectGame(out GameInfo detectedGame, int id)
        {
            return Runner.Start(out detectedGame, "DetectGame", id);
        }

        public IntPtr ConfirmGameDetection(int id)
        {
            return Runner.Start("ConfirmGameDetection", id);
        }

        public IntPtr DetectGames(out List<GameInfo> detectedGames)
        {
            return Runner.Start(out detectedGames, "DetectGames");
        }

        public IntPtr ListDetectedGames(out List<GameInfo> detectedGames)
        {
            return Runner.Start(out detectedGames, "ListDetectedGames");
        }

        public IntPtr StartGame(int id)
        {
            return Runner.Start("StartGame", id);
        }

        public IntPtr GetGameName(out string name, int id)
        {
            return Runner.Start(out name, "GetGameName", id);
        }

        public IntPtr EnableGenericIGT(int titleId)
        {
            return Runner.Start("EnableGenericIGT", titleId);
        }

        public IntPtr DisableGenericIGT(int titleId)
        {
            return Runner.Start("DisableGenericIGT", titleId);
        }

        public IntPtr ApplySettings(int titleId, int profileId = 1)
        {
            return Runner.Start("ApplySettings", titleId, profileId);
        }

        public IntPtr IsProfileApplicable(int titleId, int profileId = 1)
        {
            return Runner.Start("IsProfileApplicable", titleId, profileId);
        }

        public IntPtr IsProfileActive(int titleId, int profileId = 1)
        {
            return Runner.Start("IsProfileActive", titleId, profileId);
        }

        public IntPtr ListAvailableGameProfiles(out List<int> profileIds, int titleId)
        {
            return Runner.Start(out profileIds, "ListAvailableGameProfiles", titleId);
        }

        public IntPtr ListOptimizableGames(out List<GameInfo> optimizableGames)
        {
            return Runner.Start(out optimizableGames, "ListOptimizableGames");
        }

        public IntPtr ListOptimizedGames(out List<GameInfo> optimizedGames)
        {
            return Runner.Start(out optimizedGames, "ListOptimizedGames");
        }

        public IntPtr RestoreSettings(int titleId)
        {
            return Runner.Start("RestoreSettings", titleId);
        }

        
        
        #endregion
    }
}
