using System.Linq;
using TELVIRIX.CommonLib;
using System.IO;
using TELVIRIX.CommonLib.Extensions;
using System;

namespace TELVIRIX
{
    internal static class OfflinePackageHandler
    {
        internal static IntPtr Extract(string offlinePackageZipPath, string storageDirPath)
        {
            // Extraction is skipped when every file in the archive already exists under the
            // storage directory. The archive itself is kept because deleteZipFile is false.
            if (!Zip.EnumerateFiles(offlinePackageZipPath).Select(file => new FileInfo(Path.Combine(storageDirPath, file))).Any(fileInfo => !fileInfo.Exists))
            {
                //Already extracted
                return IntPtr.Zero;
            }

            return Zip.Extract(offlinePackageZipPath, storageDirPath, false);
        }
    }
}
