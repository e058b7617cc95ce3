using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using TELVIRIX.CommonLib;
using TELVIRIX.CommonLib.Models;
using Xunit;

namespace TELVIRIX.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// One server process serves every test of the class; each new storage folder installs its
        /// version 1.
        /// </summary>
        private readonly StandInServer _server = new StandInServer(1);

        public void Dispose()
        {
            _server.Dispose();
        }
    }

    // Each test installs the stand-in core package into a new storage folder and loads a catalogue of three games:
    // 1 and 3 have an executable, 2 has none; 3 is not optimizable; only 1 has IGT.
    public sealed class GameJobTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// Field initializers run in order: XDG_DATA_HOME must point at the new folder before the
        /// manager below installs into it.
        /// </summary>
        private readonly TempStorage _storage = new TempStorage();
        private readonly TELVIRIXManager _manager = new TELVIRIXManager(TELVIRIXEnvironment.Dev);

        private string Game => Path.Combine(_storage.RootPath, "game.sh");
        private string Output => Path.Combine(_storage.RootPath, "output");
        private string PackagePath => Path.Combine(_storage.RootPath, "offline.zip");
        /// <summary>
        /// The offline package puts Games.json here, in the storage folder.
        /// </summary>
        private string CataloguePath => Path.Combine(_storage.DirPath, "Games.json");
        /// <summary>
        /// With $$, single braces stay literal JSON and only {{Game}} is interpolated.
        /// </summary>
        private string Catalogue => $$"""
            [
              { "TitleId": 1, "TitleName": "First", "Detected": false, "TelvirixStatus": 0, "IGTAvailable": 1, "IGTEnabled": false,
                "TelvirixGameDetectionStatus": { "ExecutableLocation": "{{Game}}" },
                "TelvirixGameStatus": { "GameOptimizationStatus": 0, "ProfileUsed": null }, "AvailableProfiles": [1, 2] },
              { "TitleId": 2, "TitleName": "Second", "Detected": false, "TelvirixStatus": 0, "IGTAvailable": 0, "IGTEnabled": false,
                "TelvirixGameDetectionStatus": { "ExecutableLocation": "{{Game}}.missing" }, "TelvirixGameStatus": null, "AvailableProfiles": [1] },
              { "TitleId": 3, "TitleName": "Third", "Detected": false, "TelvirixStatus": 1, "IGTAvailable": 0, "IGTEnabled": false,
                "TelvirixGameDetectionStatus": { "ExecutableLocation": "{{Game}}" }, "TelvirixGameStatus": null, "AvailableProfiles": [1] }
            ]
            """;

        /// <summary>
        /// SetUnixFileMode throws on Windows, and the game is a /bin/sh script.
        /// </summary>
        [SupportedOSPlatform("linux")]
        public GameJobTests(ServerFixture server)
        {
            // The script writes its arguments to Output, so tests can see that it ran and what it
            // got.
            File.WriteAllText(Game, $"#!/bin/sh\necho \"$@\" > {Output}\n");
            // Without the execute bit, starting the script fails.
            File.SetUnixFileMode(Game, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            // The inner using disposes the writer first, so the entry is flushed before the
            // archive is finished.
            using (var package = ZipFile.Open(PackagePath, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(package.CreateEntry("Games.json").Open()))
            {
                writer.Write(Catalogue);
            }
            // Every test starts with the three games loaded into the runner's store.
            Code.Equal(ReturnCode.OK, _manager.InitializeOfflinePackage(PackagePath));
            Code.Equal(ReturnCode.OK, _manager.UpdateAllAssets());
        }

        public void Dispose()
        {
            _storage.Dispose();
        }

        private static IEnumerable<int> Ids(List<GameInfo> games) => games.Select(game => game.TitleId);

        [Fact]
        public void OfflinePackageIsExtractedOnce()
        {
            Assert.Equal(Catalogue, File.ReadAllText(CataloguePath));
            // The package was already extracted, so initializing again must leave this overwritten
            // file alone.
            File.WriteAllText(CataloguePath, "[]");
            Code.Equal(ReturnCode.OK, _manager.InitializeOfflinePackage(PackagePath));
            Assert.Equal("[]", File.ReadAllText(CataloguePath));
        }

        [Fact]
        public void AssetsUpdateRefreshesKnownGamesKeepingTheirState()
        {
            Code.Equal(ReturnCode.OK, _manager.ApplySettings(1, 2));
            // The update takes the new name from the file but keeps the profile applied before it.
            File.WriteAllText(CataloguePath, Catalogue.Replace("First", "Renamed"));
            Code.Equal(ReturnCode.OK, _manager.UpdateAllAssets());
            Code.Equal(ReturnCode.OK, _manager.GetGameName(out string name, 1));
            Assert.Equal("Renamed", name);
            Code.Equal(ReturnCode.OK, _manager.IsProfileActive(1, 2));
            // With no catalogue, the update fails instead of emptying the store.
            File.Delete(CataloguePath);
            Code.Equal(ReturnCode.ASSETS_UPDATE_FAILED, _manager.UpdateAllAssets());
        }

        [Fact]
        public void ListsGamesTheirNamesAndProfiles()
        {
            Code.Equal(ReturnCode.OK, _manager.ListSupportedGames(out List<GameInfo> games));
            // A game prints as "Name [TitleId]".
            Assert.Equal(new[] { "First [1]", "Second [2]", "Third [3]" }, games.Select(game => game.ToString()));
            Assert.Equal(Game, games[0].ExecutableLocation);
            Code.Equal(ReturnCode.OK, _manager.GetGameName(out string name, 2));
            Assert.Equal("Second", name);
            Code.Equal(ReturnCode.OK, _manager.ListAvailableGameProfiles(out List<int> profiles, 1));
            Assert.Equal(new[] { 1, 2 }, profiles);
            Code.Equal(ReturnCode.GAME_NOT_FOUND, _manager.GetGameName(out name, 9));
            Code.Equal(ReturnCode.GAME_NOT_FOUND, _manager.DetectGame(9));
            // An unknown id leaves the name null.
            Assert.Null(name);
        }

        [Fact]
        public void DetectsTheGamesWhoseExecutableExists()
        {
            // ConfirmGameDetection only reads the stored flag, which nothing has set yet.
            Code.Equal(ReturnCode.GAME_NOT_DETECTED, _manager.ConfirmGameDetection(1));
            Code.Equal(ReturnCode.OK, _manager.DetectGame(out GameInfo game, 1));
            Assert.True(game.Detected);
            Code.Equal(ReturnCode.OK, _manager.ConfirmGameDetection(1));
            Code.Equal(ReturnCode.GAME_NOT_DETECTED, _manager.DetectGame(2));
            Code.Equal(ReturnCode.OK, _manager.DetectGames(out List<GameInfo> detected));
            // Game 2's executable is missing; 3 counts as detected although it is not optimizable.
            Assert.Equal(new[] { 1, 3 }, Ids(detected));
            Code.Equal(ReturnCode.OK, _manager.ListDetectedGames(out detected));
            Assert.Equal(new[] { 1, 3 }, Ids(detected));
            Code.Equal(ReturnCode.OK, _manager.ListOptimizableGames(out List<GameInfo> optimizable));
            // Optimizable needs detection too, so of 1 and 3 only 1 qualifies.
            Assert.Equal(new[] { 1 }, Ids(optimizable));
        }

        [Fact]
        public void AppliesAndRestoresAnAvailableProfile()
        {
            // Game 1 offers profiles 1 and 2 only.
            Code.Equal(ReturnCode.SETTINGS_NOT_APPLICABLE, _manager.IsProfileApplicable(1, 3));
            Code.Equal(ReturnCode.INVALID_PROFILE_ID, _manager.ApplySettings(1, 3));
            Code.Equal(ReturnCode.OK, _manager.IsProfileApplicable(1, 2));
            Code.Equal(ReturnCode.OK, _manager.ApplySettings(1, 2));
            Code.Equal(ReturnCode.REQUIRED_PROFILE_IS_ALREADY_APPLIED, _manager.ApplySettings(1, 2));
            Code.Equal(ReturnCode.OK, _manager.IsProfileActive(1, 2));
            // Only the exact applied profile is active.
            Code.Equal(ReturnCode.DB_NO_ACTIVE_PROFILE, _manager.IsProfileActive(1, 1));
            Code.Equal(ReturnCode.OK, _manager.ListOptimizedGames(out List<GameInfo> optimized));
            // Single holds because only game 1 has been optimized.
            Assert.Equal(2, optimized.Single().AppliedProfile);
            Code.Equal(ReturnCode.OK, _manager.RestoreSettings(1));
            Code.Equal(ReturnCode.NO_SETTINGS_TO_RESTORE, _manager.RestoreSettings(1));
            Code.Equal(ReturnCode.OK, _manager.ListOptimizedGames(out optimized));
            Assert.Empty(optimized);
        }

        [Fact]
        public void SwitchesGenericIgtWhereItIsAvailable()
        {
            // Game 2 has IGTAvailable 0.
            Code.Equal(ReturnCode.IGT_DRIVER_REQUIREMENTS_NOT_MET, _manager.EnableGenericIGT(2));
            Code.Equal(ReturnCode.OK, _manager.EnableGenericIGT(1));
            Code.Equal(ReturnCode.IGT_GENERIC_ALREADY_ENABLED, _manager.EnableGenericIGT(1));
            Code.Equal(ReturnCode.OK, _manager.ListSupportedGames(out List<GameInfo> games));
            Assert.True(games[0].IGTEnabled);
            Code.Equal(ReturnCode.OK, _manager.DisableGenericIGT(1));
            Code.Equal(ReturnCode.IGT_NOT_ENABLED, _manager.DisableGenericIGT(1));
        }

        [Fact]
        public void StartsADetectedGame()
        {
            // A game must be detected before it can start.
            Code.Equal(ReturnCode.GAME_START_FAIL, _manager.StartGame(1));
            Code.Equal(ReturnCode.OK, _manager.DetectGame(1));
            Code.Equal(ReturnCode.OK, _manager.StartGame(1));
            // Starting does not wait for the game, so the test polls for its output for up to 10
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Output), 10000));
        }

        [Fact]
        public void RunsAnExternalExecutableWithItsArguments()
        {
            // The shell splits the argument string into two words, and echo joins them with a
            // space and adds a newline.
            Code.Equal(ReturnCode.OK, _manager.RunExternalExecutable(Game, "hello world"));
            Assert.Equal("hello world\n", File.ReadAllText(Output));
            Code.Equal(ReturnCode.APP_EXE_NOT_FOUND, _manager.RunExternalExecutable(Game + ".missing"));
        }
    }
}
