// Stand-in for the TELVIRIX core package's runner (TELVIRIXRunner.bin), the maker's engine that detects games and
// applies their settings, which cannot be had. It answers each call of the library's Runner plainly from its input:
// the game catalogue Games.json that an offline package brings into the storage folder, and a LiteDB store beside it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Serialization;
using LiteDB;
using Newtonsoft.Json.Linq;
using TELVIRIX.CommonLib;
using TELVIRIX.CommonLib.Models;

namespace TELVIRIX.Core
{
    internal static class Program
    {
        private static string StorageDirPath { get; set; }
        private static string TargetEnvironment { get; set; }
        private static ILiteCollection<GameInfo> Games { get; set; }
        private static ILiteCollection<BsonDocument> Settings { get; set; }

        private static int Main(string[] args)
        {
            string method = null, storageLocation = null, cacheFilePath = null;
            var arguments = new List<string>();
            foreach (string arg in args)
            {
                string value = arg.Substring(2);
                switch (arg[0])
                {
                    case 'm': method = value; break;
                    case 'e': TargetEnvironment = value; break;
                    case 's': storageLocation = value; break;
                    case 'c': cacheFilePath = value; break;
                    case 'a': arguments.Add(value); break;
                }
            }

            var folder = storageLocation == "ProgramData" ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.LocalApplicationData;
            StorageDirPath = Path.Combine(Environment.GetFolderPath(folder), "Intel", "TELVIRIX");
            BsonMapper.Global.Entity<GameInfo>().Id(game => game.TitleId, false);
            using (var db = new LiteDatabase(Path.Combine(StorageDirPath, "TELVIRIX.Core.db")))
            {
                Games = db.GetCollection<GameInfo>("games");
                Settings = db.GetCollection("settings");
                ReturnCode returnCode = Call(method, arguments, out object output);
                if (output != null && cacheFilePath != null)
                {
                    using (var stream = File.Create(cacheFilePath))
                    {
                        new XmlSerializer(output.GetType()).Serialize(stream, output);
                    }
                }
                return (int)returnCode;
            }
        }

        private static ReturnCode Call(string method, List<string> args, out object output)
        {
            output = null;
            switch (method)
            {
                case "GetLocalCorePackageVersion":
                    output = Settings.FindById("CorePackageVersion")?["Value"].AsInt32 ?? 0;
                    return ReturnCode.OK;
                case "SetLocalCorePackageVersion":
                    Settings.Upsert(new BsonDocument { ["_id"] = "CorePackageVersion", ["Value"] = int.Parse(args[0]) });
                    return ReturnCode.OK;
                case "GetCurrentCorePackageVersion":
                    return GetCurrentCorePackageVersion(out output);
                case "UpdateAllAssets":
                    return UpdateAllAssets();
                case "ListSupportedGames":
                    output = Games.FindAll().ToList();
                    return ReturnCode.OK;
                case "DetectGames":
                    output = Games.FindAll().ToList().Where(Detect).ToList();
                    return ReturnCode.OK;
                case "ListDetectedGames":
                    output = Games.Find(game => game.Detected).ToList();
                    return ReturnCode.OK;
                case "ListOptimizableGames":
                    output = Games.Find(game => game.Detected && game.Optimizable).ToList();
                    return ReturnCode.OK;
                case "ListOptimizedGames":
                    output = Games.Find(game => game.Optimized).ToList();
                    return ReturnCode.OK;
                case "RunExternalExecutable":
                    if (!File.Exists(args[0]))
                    {
                        return ReturnCode.APP_EXE_NOT_FOUND;
                    }
                    Process.Start(args[0], args[1]).WaitForExit();
                    return ReturnCode.OK;
            }

            GameInfo title = Games.FindById(int.Parse(args[0]));
            if (title == null)
            {
                return ReturnCode.GAME_NOT_FOUND;
            }
            int profileId = args.Count > 1 ? int.Parse(args[1]) : 0;
            bool applied = title.Optimized && title.AppliedProfile == profileId;
            switch (method)
            {
                case "GetGameName":
                    output = title.TitleName;
                    return ReturnCode.OK;
                case "ListAvailableGameProfiles":
                    output = title.AvailableProfiles;
                    return ReturnCode.OK;
                case "DetectGame":
                    output = title;
                    return Detect(title) ? ReturnCode.OK : ReturnCode.GAME_NOT_DETECTED;
                case "ConfirmGameDetection":
                    return title.Detected ? ReturnCode.OK : ReturnCode.GAME_NOT_DETECTED;
                case "StartGame":
                    try
                    {
                        if (title.Detected)
                        {
                            Process.Start(title.ExecutableLocation);
                            return ReturnCode.OK;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return ReturnCode.GAME_START_FAIL;
                case "IsProfileApplicable":
                    return title.AvailableProfiles.Contains(profileId) ? ReturnCode.OK : ReturnCode.SETTINGS_NOT_APPLICABLE;
                case "IsProfileActive":
                    return applied ? ReturnCode.OK : ReturnCode.DB_NO_ACTIVE_PROFILE;
                case "ApplySettings":
                    if (!title.AvailableProfiles.Contains(profileId))
                    {
                        return ReturnCode.INVALID_PROFILE_ID;
                    }
                    if (applied)
                    {
                        return ReturnCode.REQUIRED_PROFILE_IS_ALREADY_APPLIED;
                    }
                    title.Optimized = true;
                    title.AppliedProfile = profileId;
                    break;
                case "RestoreSettings":
                    if (!title.Optimized)
                    {
                        return ReturnCode.NO_SETTINGS_TO_RESTORE;
                    }
                    title.Optimized = false;
                    title.AppliedProfile = null;
                    break;
                case "EnableGenericIGT":
                    if (title.IGTAvailable == 0)
                    {
                        return ReturnCode.IGT_DRIVER_REQUIREMENTS_NOT_MET;
                    }
                    if (title.IGTEnabled)
                    {
                        return ReturnCode.IGT_GENERIC_ALREADY_ENABLED;
                    }
                    title.IGTEnabled = true;
                    break;
                case "DisableGenericIGT":
                    if (!title.IGTEnabled)
                    {
                        return ReturnCode.IGT_NOT_ENABLED;
                    }
                    title.IGTEnabled = false;
                    break;
                default:
                    return ReturnCode.INCORRECT_INPUT;
            }
            Games.Update(title);
            return ReturnCode.OK;
        }

        private static bool Detect(GameInfo game)
        {
            game.Detected = File.Exists(game.ExecutableLocation);
            Games.Update(game);
            return game.Detected;
        }

        private static ReturnCode UpdateAllAssets()
        {
            string catalogPath = Path.Combine(StorageDirPath, "Games.json");
            if (!File.Exists(catalogPath))
            {
                return ReturnCode.ASSETS_UPDATE_FAILED;
            }

            foreach (JObject record in JArray.Parse(File.ReadAllText(catalogPath)))
            {
                var game = new GameInfo(record) { AvailableProfiles = record["AvailableProfiles"].ToObject<List<int>>() };
                GameInfo known = Games.FindById(game.TitleId);
                if (known != null)
                {
                    game.Detected = known.Detected;
                    game.Optimized = known.Optimized;
                    game.AppliedProfile = known.AppliedProfile;
                    game.IGTEnabled = known.IGTEnabled;
                }
                Games.Upsert(game);
            }
            return ReturnCode.OK;
        }

        private static ReturnCode GetCurrentCorePackageVersion(out object version)
        {
            version = null;
            string baseAddress = TargetEnvironment == "Prod" ? "https://updates.example/api/" : TargetEnvironment == "Beta" ? "https://staging-updates.example/api/" : "http://localhost:5000/api/";
            try
            {
                using (var client = new HttpClient())
                {
                    version = int.Parse(client.GetStringAsync(baseAddress + "telvirix/currentcoreversion").Result);
                    return ReturnCode.OK;
                }
            }
            catch (Exception)
            {
                return ReturnCode.API_CONNECTION_ERROR;
            }
        }
    }
}
