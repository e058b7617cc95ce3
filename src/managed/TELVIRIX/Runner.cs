using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using TELVIRIX.CommonLib;
using TELVIRIX.CommonLib.Extensions;

namespace TELVIRIX
{
    /// <summary>
    /// Runs the runner executable once per call. The method, environment, storage location, an
    /// optional cache file and the arguments go on the command line. The process exit code is the
    /// return value.
    /// </summary>
    internal class Runner
    {
        private readonly string _runnerPath;
        private readonly string _cacheDirPath;
        private readonly TELVIRIXEnvironment _environment;
        private readonly TELVIRIXStorageLocation _storageLocation;

        public Runner(string runnerPath, string cacheDirPath, TELVIRIXEnvironment environment, TELVIRIXStorageLocation storageLocation)
        {
            _runnerPath = runnerPath;
            _cacheDirPath = cacheDirPath;
            _environment = environment;
            _storageLocation = storageLocation;
        }
        internal IntPtr Start(string method, params object[] args)
        {
            return StartProcess(method, null, args);
        }
        /// <summary>
        /// Result data comes back through a fresh cache file. The file is deleted only after a
        /// successful parse. If the process or the parse fails it stays until TELVIRIXManager
        /// clears the cache directory at its next construction.
        /// </summary>
        internal IntPtr Start<T>(out T outData, string method, params object[] args)
        {
            outData = default(T);
            var cacheFilePath = NewCacheFile();
            if (cacheFilePath == null)
            {
                return (IntPtr)ReturnCode.CREATE_CACHE_FILE_ERROR;
            }
            var result = StartProcess(method, cacheFilePath, args);
            if (result.IsError())
            {
                return result;
            }

            try
            {
                outData = ParseCache<T>(cacheFilePath);
            }
            catch (Exception e)
            {
                Logger.Error($"Error when parsing cache: {e.Message}");
                return (IntPtr)ReturnCode.CACHE_PARSE_ERROR;
            }

            try
            {
                File.Delete(cacheFilePath);
            }
            catch (Exception e)
            {
                Logger.Warning($"Couldn't delete cache file {e.Message}");
            }
            return result;
        }

        internal IntPtr StartWithRawOutput(out string outData, string method, params object[] args)
        {
            outData = null;
            var cacheFilePath = NewCacheFile();
            if (cacheFilePath == null)
            {
                return (IntPtr)ReturnCode.CREATE_CACHE_FILE_ERROR;
            }
            var result = StartProcess(method, cacheFilePath, args);
            if (result.IsError())
            {
                return result;
            }

            try
            {
                outData = File.ReadAllText(cacheFilePath);
            }
            catch (Exception e)
            {
                Logger.Error($"Error when parsing cache: {e.Message}");
                return (IntPtr)ReturnCode.CACHE_READ_ERROR;
            }

            try
            {
                File.Delete(cacheFilePath);
            }
            catch (Exception e)
            {
                Logger.Warning($"Couldn't delete cache file {e.Message}");
            }
            return result;
        }
        private IntPtr StartProcess(string method, string cacheFilePath, object[] args)
        {
            if (string.IsNullOrWhiteSpace(_runnerPath))
            {
                return (IntPtr)ReturnCode.INCORRECT_RUNNER_PATH;
                
            }
            if (!File.Exists(_runnerPath))
            {
                return (IntPtr)ReturnCode.RUNNER_NOT_FOUND;
            }

            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = _runnerPath,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };


            // Example command line: m:DetectGame e:Prod s:AppData c:"<cache>\<guid>" a:"42". Each
            // fixed part ends with a space so the next can be appended.
            info.Arguments = $"m:{method} ";
            info.Arguments += $"e:{_environment} ";
            info.Arguments += $"s:{_storageLocation} ";
            if (!string.IsNullOrWhiteSpace(cacheFilePath))
            {
                info.Arguments += $"c:\"{cacheFilePath}\" ";
            }

            if (args.Any())
            {
                info.Arguments += string.Join(" ", args.Select(arg => "a:" + QuoteArgument(arg)));
            }

            Process p = Process.Start(info);
            if (p == null)
            {
                return (IntPtr)ReturnCode.UNKNOWN_ERROR;
            }
            // There is no timeout, so the calling thread blocks until the runner exits.
            p.WaitForExit();
            return new IntPtr(p.ExitCode);

        }

        /// <summary>
        /// Quotes one argument by Windows command-line rules. Backslashes are doubled only before a
        /// quote or at the end, so a\"b becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\". Null
        /// becomes "".
        /// </summary>
        private static string QuoteArgument(object value)
        {
            string text = value?.ToString() ?? string.Empty;
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in text)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                builder.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(ch);
                backslashes = 0;
            }
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        internal string NewCacheFile()
        {
            try
            {
                string path = Path.Combine(_cacheDirPath, Guid.NewGuid().ToString());
                // The empty file is created at once so the path exists before the runner writes to
                // it. Any failure, such as a missing cache directory, returns null.
                using (var fs = File.Create(path))
                {
                    return path;
                }

            }
            catch (Exception)
            {
                return null;
            }
        }

        private T ParseCache<T>(string cacheFile)
        {
            try
            {
                using (var fs = File.OpenRead(cacheFile))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    return (T)serializer.Deserialize(fs);
                }
            }
            catch (InvalidOperationException)
            {
                FileInfo fileInfo = new FileInfo(cacheFile);
                if (fileInfo.Exists && fileInfo.Length == 4 && File.ReadAllText(cacheFile).ToLower() == "null")
                {
                    return default(T);
                }
                throw;
            }
        }
    }
}
