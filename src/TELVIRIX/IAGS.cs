/*
 * Declares a disposable contract for detecting, listing, optimizing and launching games by integer
 * id, plus settings profiles and asset updates. Each operation returns an IntPtr status code that
 * the IntPtrExtensions helpers can classify, and hands any data back through out parameters.
 */
using TELVIRIX.CommonLib.Models;
using System;
using System.Collections.Generic;

namespace TELVIRIX
{
    public interface IAGS : IDisposable
    {
        /// <summary>
        /// Profile id defaults to 1 here and in the two profile queries, so callers that omit it
        /// all address profile 1.
        /// </summary>
        IntPtr ApplySettings(int titleId, int profileId = 1);
        IntPtr ConfirmGameDetection(int id);
        IntPtr DetectGame(int id);
        IntPtr DetectGame(out GameInfo detectedGame, int id);
        IntPtr DetectGames(out List<GameInfo> detectedGames);
        IntPtr DisableGenericIGT(int titleId);
        IntPtr EnableGenericIGT(int titleId);
        IntPtr GetGameName(out string name, int id);
        IntPtr InitializeOfflinePackage(string offlinePackageZipPath);
        IntPtr IsProfileActive(int titleId, int profileId = 1);
        IntPtr IsProfileApplicable(int titleId, int profileId = 1);
        IntPtr ListAvailableGameProfiles(out List<int> profileIds, int titleId);
        IntPtr ListDetectedGames(out List<GameInfo> detectedGames);
        IntPtr ListOptimizableGames(out List<GameInfo> optimizableGames);
        IntPtr ListOptimizedGames(out List<GameInfo> optimizedGames);
        IntPtr ListSupportedGames(out List<GameInfo> supportedGames);
        IntPtr RestoreSettings(int titleId);
        IntPtr RunExternalExecutable(string executablePath);
        IntPtr RunExternalExecutable(string executablePath, string arguments);
        IntPtr StartGame(int id);
        IntPtr UpdateAllAssets();
    }
}
