// The TELVIRIX example: installs the core package from the Dev update server, loads the games of the offline package
// given as the argument, detects them and applies the first available profile of each detected one.
using System;
using System.Collections.Generic;
using TELVIRIX;
using TELVIRIX.CommonLib;
using TELVIRIX.CommonLib.Models;

using (IAGS telvirix = new TELVIRIXManager(TELVIRIXEnvironment.Dev))
{
    // args[0] is the offline package path; running without an argument throws here.
    Print("InitializeOfflinePackage", telvirix.InitializeOfflinePackage(args[0]));
    Print("UpdateAllAssets", telvirix.UpdateAllAssets());
    Print("ListSupportedGames", telvirix.ListSupportedGames(out List<GameInfo> supportedGames), supportedGames);
    Print("DetectGames", telvirix.DetectGames(out List<GameInfo> detectedGames), detectedGames);
    // If the out list is null, the empty list stands in and the loop applies nothing.
    foreach (GameInfo game in detectedGames ?? new List<GameInfo>())
    {
        Print($"ApplySettings {game} profile {game.AvailableProfiles[0]}", telvirix.ApplySettings(game.TitleId, game.AvailableProfiles[0]));
    }
    Print("ListOptimizedGames", telvirix.ListOptimizedGames(out List<GameInfo> optimizedGames), optimizedGames);
}

static void Print(string call, IntPtr returnCode, List<GameInfo> games = null)
{
    // The return code prints as its number; games, when given, follow after a space,
    // comma-separated.
    Console.WriteLine($"{call}: {returnCode}{(games == null ? "" : " " + string.Join(", ", games))}");
}
