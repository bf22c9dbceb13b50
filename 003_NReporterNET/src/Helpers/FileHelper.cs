/*
 * File-system helpers for the report commands: copy a folder into a destination as a named
 * subfolder, zip a folder, and delete a file or folder. The async methods report failure as false
 * and log through an optional logger instead of throwing. The Obsolete wrappers block on them and
 * pass no logger, so their failures go unlogged.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NReporter.NET.Logging;

namespace NReporter.NET.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Copies sourceDir into destDir as a subfolder with the same last path segment, e.g.
        /// &lt;base&gt;\App\Logs into &lt;tmp&gt; gives &lt;tmp&gt;\Logs. Any exception from the
        /// recursive copy is caught here and becomes false.
        /// </summary>
        public static async Task<bool> CopyDirectoryIntoAsync(string sourceDir, string destDir, ILogger? logger = null)
        {
            try
            {
                if (!Directory.Exists(sourceDir))
                {
                    if (logger != null)
                        await logger.ErrorAsync("FileHelper", $"[CopyDirectory] Source directory not found: {sourceDir}");
                    return false;
                }

                // destDir is created first so that several callers can target the same root at
                // once.
                Directory.CreateDirectory(destDir);

                // If sourceDir ends with a separator, GetFileName returns an empty string and the
                // contents are copied straight into destDir.
                string sourceDirName = Path.GetFileName(sourceDir);
                string destDirPath = Path.Combine(destDir, sourceDirName);

                return await CopyDirectoryContentsAsync(sourceDir, destDirPath, logger);
            }
            catch (Exception ex)
            {
                if (logger != null)
                    await logger.ErrorAsync("FileHelper", $"[CopyDirectory] Failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Copies the files, then recurses into each subfolder. It only ever returns true, so
        /// errors reach the caller's catch as exceptions. Existing files are overwritten, which
        /// lets a copy run over a partly filled tree. All I/O here is synchronous; the awaits only
        /// chain the recursion.
        /// </summary>
        private static async Task<bool> CopyDirectoryContentsAsync(string sourceDir, string destDir, ILogger? logger)
        {
            Directory.CreateDirectory(destDir);

            foreach (var file in Directory.GetFiles(sourceDir))
            {
                string destFileName = Path.GetFileName(file);
                string destPath = Path.Combine(destDir, destFileName);
                File.Copy(file, destPath, overwrite: true);
            }

            foreach (var subDir in Directory.GetDirectories(sourceDir))
            {
                string subDirName = Path.GetFileName(subDir);
                string destSubDir = Path.Combine(destDir, subDirName);
                await CopyDirectoryContentsAsync(subDir, destSubDir, logger);
            }

            return true;
        }

        [Obsolete("Use CopyDirectoryIntoAsync instead")]
        public static bool CopyDirectoryInto(string sourceDir, string destDir)
            => CopyDirectoryIntoAsync(sourceDir, destDir).GetAwaiter().GetResult();

        public static async Task<bool> CompressToZipAsync(string sourceDir, string destZipPath, ILogger? logger = null)
        {
            try
            {
                if (!Directory.Exists(sourceDir))
                {
                    if (logger != null)
                        await logger.ErrorAsync("FileHelper", $"[CompressToZip] Source directory not found: {sourceDir}");
                    return false;
                }

                // CreateFromDirectory throws if the destination file already exists, so a leftover
                // zip is deleted first.
                if (File.Exists(destZipPath))
                    File.Delete(destZipPath);

                System.IO.Compression.ZipFile.CreateFromDirectory(sourceDir, destZipPath);
                // The existence of the zip is the success check; an empty source folder still
                // produces an empty archive.
                return File.Exists(destZipPath);
            }
            catch (Exception ex)
            {
                if (logger != null)
                    await logger.ErrorAsync("FileHelper", $"[CompressToZip] Failed: {ex.Message}");
                return false;
            }
        }

        [Obsolete("Use CompressToZipAsync instead")]
        public static bool CompressToZip(string sourceDir, string destZipPath)
            => CompressToZipAsync(sourceDir, destZipPath).GetAwaiter().GetResult();

        /// <summary>
        /// Checks for a file first, then a directory, which is removed with all its contents. A
        /// path that is neither returns true, so deleting twice, or deleting something never
        /// created, counts as success.
        /// </summary>
        public static async Task<bool> DeleteAsync(string path, ILogger? logger = null)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    return true;
                }

                if (Directory.Exists(path))
                {
                    Directory.Delete(path, recursive: true);
                    return true;
                }

                return true;
            }
            catch (Exception ex)
            {
                if (logger != null)
                    await logger.ErrorAsync("FileHelper", $"[Delete] Failed: {ex.Message}");
                return false;
            }
        }

        [Obsolete("Use DeleteAsync instead")]
        public static bool Delete(string path)
            => DeleteAsync(path).GetAwaiter().GetResult();
    }
}
