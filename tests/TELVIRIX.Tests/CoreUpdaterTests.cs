using System;
using System.IO;
using TELVIRIX.CommonLib;
using Xunit;

namespace TELVIRIX.Tests
{
    public class CoreUpdaterTests
    {
        [Fact]
        public void ManagerInstallsCorePackageAndUpdatesItOnlyToANewerVersion()
        {
            using (var storage = new TempStorage())
            {
                using (var server = new StandInServer(1))
                {
                    // Constructing the manager by itself downloads and installs the core package
                    // into Libs.
                    new TELVIRIXManager(TELVIRIXEnvironment.Dev);
                    foreach (string file in new[] { "TELVIRIXRunner.bin", "TELVIRIX.Core.dll", "LiteDB.dll", "Newtonsoft.Json.dll" })
                    {
                        Assert.True(File.Exists(Path.Combine(storage.LibsDirPath, file)), file);
                    }
                    Assert.Equal(1, server.Downloads);
                    // The same version is already installed, so a second manager downloads nothing
                    // and the count stays 1.
                    new TELVIRIXManager(TELVIRIXEnvironment.Dev);
                    Assert.Equal(1, server.Downloads);
                }
                using (var server = new StandInServer(2))
                {
                    // This server offers version 2, newer than the installed 1, so exactly one
                    // download follows.
                    new TELVIRIXManager(TELVIRIXEnvironment.Dev);
                    Assert.Equal(1, server.Downloads);
                }
            }
        }

        [Fact]
        public void WithoutServerTheRunnerIsNotFound()
        {
            using (new TempStorage())
            {
                var manager = new TELVIRIXManager(TELVIRIXEnvironment.Dev);
                // With no server, no package was installed, so a runner call answers
                // RUNNER_NOT_FOUND.
                Assert.Equal((IntPtr)ReturnCode.RUNNER_NOT_FOUND, manager.UpdateAllAssets());
            }
        }

        [Fact]
        public void RunnerOutputThatDoesNotParseAnswersCacheParseError()
        {
            using (var storage = new TempStorage())
            using (new StandInServer(1))
            {
                var manager = new TELVIRIXManager(TELVIRIXEnvironment.Dev);
                // Replaces the runner with a script that writes garbage to the file named by its
                // c: argument, which the manager then fails to parse.
                File.WriteAllText(Path.Combine(storage.LibsDirPath, "TELVIRIXRunner.bin"), "#!/bin/sh\nfor a; do case $a in c:*) echo garbage > \"${a#c:}\";; esac; done\n");
                Assert.Equal((IntPtr)ReturnCode.CACHE_PARSE_ERROR, manager.ListSupportedGames(out _));
            }
        }
    }
}
