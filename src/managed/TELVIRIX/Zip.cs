using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace TELVIRIX
{
    internal class Zip
    {
        internal static IntPtr Extract(string archivePath, string destinationDirectoryPath, bool deleteZipFile = true)
        {
            try
            {
                // The trailing separator keeps the prefix check from accepting a sibling such as
                // "Libs2" for "Libs".
                var destinationRootPath = Path.GetFullPath(destinationDirectoryPath + Path.DirectorySeparatorChar);
                using (var zipArchive = ZipFile.OpenRead(archivePath))
                {
                    foreach (var entry in zipArchive.Entries)
                    {
                        var destinationFilePath = Path.GetFullPath(Path.Combine(destinationDirectoryPath, entry.FullName));
                        // The comparison is ordinal and case-sensitive. An entry resolving outside
                        // the root throws, and the method returns -1.
                        if (!destinationFilePath.StartsWith(destinationRootPath, StringComparison.Ordinal))
                        {
                            throw new IOException("Entry outside the destination directory: " + entry.FullName);
                        }
                        var newDirectoryPath = Path.GetDirectoryName(destinationFilePath);
                        if (!Directory.Exists(newDirectoryPath))
                        {
                            Directory.CreateDirectory(newDirectoryPath);
                        }

                        // Entries with an empty Name are directories, and only their folder is
                        // created.
                        if (entry.Name != "")
                        {
                            entry.ExtractToFile(destinationFilePath, true);
                        }
                    }
                }
                // The archive is deleted only after every entry has been extracted. On any
                // exception it stays, entries already written remain, and -1 is returned.
                if (deleteZipFile)
                {
                    File.Delete(archivePath);
                }
                return IntPtr.Zero;
            }
            catch (Exception)
            {
                return new IntPtr(-1);
            }
        }

        /// <summary>
        /// Returns the relative paths of file entries, leaving out directory entries. Unlike
        /// Extract, errors opening the archive propagate to the caller.
        /// </summary>
        internal static List<string> EnumerateFiles(string archivePath)
        {
            using (var zipArchive = ZipFile.OpenRead(archivePath))
            {
                return zipArchive.Entries.Where(entry => !string.IsNullOrEmpty(entry.Name)).Select(entry => entry.FullName).ToList();
            }
        }
    }
}
