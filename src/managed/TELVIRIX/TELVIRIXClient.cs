using System;
using System.Collections.Generic;
using System.IO;
using TELVIRIX.CommonLib;
using TELVIRIX.CommonLib.Models;

namespace TELVIRIX
{
    /// <summary>
    /// Implements IAGS by sending every call to the host process over the pipe. Unlike
    /// TELVIRIXManager, it never downloads the core package or starts the runner. Method names are
    /// sent via nameof, so renaming a method here changes the name the host receives.
    /// </summary>
    public class TELVIRIXClient : IAGS, IDisposable
    {
        /// <summary>
        /// This client always uses the ProgramData location; there is no storage-location choice
        /// here.
        /// </summary>
        internal static string DefaultDirPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel", "TELVIRIX");
            }
        }
        internal HostConnectionClient HostConnectionClient { get; }

        internal TELVIRIXEnvironment TargetEnvironment { get; }

        internal string StorageDirPath { get; set; }


        public TELVIRIXClient(TELVIRIXEnvironment targetEnvironment = TELVIRIXEnvironment.Prod)
        {
            TargetEnvironment = targetEnvironment;
            StorageDirPath = DefaultDirPath;
            // The constructor does not create this directory, so the log file's folder must
            // already exist or be created by the logger.
            Logger.SetLogFile(Path.Combine(StorageDirPath, "TELVIRIX.log"));
            HostConnectionClient = new HostConnectionClient(targetEnvironment);
        }
        #region IAGS Implementation
        public IntPtr InitializeOfflinePackage(string offlinePackageZipPath)
        {
            return HostConnectionClient.Start(nameof(InitializeOfflinePackage), offlinePackageZipPath);
        }

        public IntPtr ListSupportedGames(out List<GameInfo> supportedGames)
        {
            return HostConnectionClient.Start(out supportedGames, nameof(ListSupportedGames));
        }

        public IntPtr UpdateAllAssets()
        {
            return HostConnectionClient.Start(nameof(UpdateAllAssets));
        }

        public IntPtr RunExternalExecutable(string executablePath, string arguments)
        {
            return HostConnectionClient.Start(nameof(RunExternalExecutable), executablePath, arguments);
        }

        public IntPtr RunExternalExecutable(string executablePath)
        {
            // A null arguments value is still sent, as an explicit second element.
            return RunExternalExecutable(executablePath, null);
        }

        /// <summary>
        /// There is nothing to release; this only suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public IntPtr DetectGame(int id)
        {
            return HostConnectionClient.Start(nameof(DetectGame), id);
        }

        public IntPtr DetectGame(out GameInfo detectedGame, int id)
        {
            return HostConnectionClient.Start(out detectedGame, nameof(DetectGame), id);
        }

        public IntPtr ConfirmGameDetection(int id)
        {
            return HostConnectionClient.Start(nameof(ConfirmGameDetection), id);
        }

        public IntPtr DetectGames(out List<GameInfo> detectedGames)
        {
            return HostConnectionClient.Start(out detectedGames, nameof(DetectGames));
        }

        public IntPtr ListDetectedGames(out List<GameInfo> detectedGames)
        {
            return HostConnectionClient.Start(out detectedGames, nameof(ListDetectedGames));
        }

        public IntPtr StartGame(int id)
        {
            return HostConnectionClient.Start(nameof(StartGame), id);
        }

        public IntPtr GetGameName(out string name, int id)
        {
            return HostConnectionClient.Start(out name, nameof(GetGameName), id);
        }

        public IntPtr EnableGenericIGT(int titleId)
        {
            return HostConnectionClient.Start(nameof(EnableGenericIGT), titleId);
        }

        public IntPtr DisableGenericIGT(int titleId)
        {
            return HostConnectionClient.Start(nameof(DisableGenericIGT), titleId);
        }

        /// <summary>
        /// profileId defaults to 1 here and in the two profile queries below, matching
        /// TELVIRIXManager.
        /// </summary>
        public IntPtr ApplySettings(int titleId, int profileId = 1)
        {
            return HostConnectionClient.Start(nameof(ApplySettings), titleId, profileId);
        }

        public IntPtr IsProfileApplicable(int titleId, int profileId = 1)
        {
            return HostConnectionClient.Start(nameof(IsProfileApplicable), titleId, profileId);
        }

        public IntPtr IsProfileActive(int titleId, int profileId = 1)
        {
            return HostConnectionClient.Start(nameof(IsProfileActive), titleId, profileId);
        }

        public IntPtr ListAvailableGameProfiles(out List<int> profileIds, int titleId)
        {
            return HostConnectionClient.Start(out profileIds, nameof(ListAvailableGameProfiles), titleId);
        }

        public IntPtr ListOptimizableGames(out List<GameInfo> optimizableGames)
        {
            return HostConnectionClient.Start(out optimizableGames, nameof(ListOptimizableGames));
        }

        public IntPtr ListOptimizedGames(out List<GameInfo> optimizedGames)
        {
            return HostConnectionClient.Start(out optimizedGames, nameof(ListOptimizedGames));
        }

        public IntPtr RestoreSettings(int titleId)
        {
            return HostConnectionClient.Start(nameof(RestoreSettings), titleId);
        }
        #endregion

    }
}
