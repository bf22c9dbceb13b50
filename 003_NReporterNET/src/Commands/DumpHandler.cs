/*
 * Checks that every .dmp file under the application's Dump folder has the minidump signature. If
 * they all pass, it copies that folder to a timestamped temp directory, zips it and uploads the
 * zip with the payload's file name, offset and dump type. Each stage runs only after the previous
 * one succeeds, and the first failure logs an error and returns 1. The temp directory and zip are
 * removed in a finally block on every exit from the try, including early returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NReporter.NET.Helpers;
using NReporter.NET.Logging;
using NReporter.NET.Models;
using NReporter.NET.Upload;

namespace NReporter.NET.Commands
{
    public static class DumpHandler
    {
        /// <summary>
        /// Returns a process-style exit code: 0 only after a successful upload, 1 for missing
        /// input, a missing or invalid dump, or a failed copy, compress or upload step.
        /// </summary>
        public static async Task<int> ExecuteAsync(ReportPayload payload, AppConfig config, ILogger logger)
        {
            await logger.InfoAsync("Dump", "Dump command started");

            // These values are only forwarded in the upload context, so they are checked before
            // any disk work; an empty string counts as missing, as null does.
            if (string.IsNullOrEmpty(payload.FileName) || string.IsNullOrEmpty(payload.Offset))
            {
                await logger.ErrorAsync("Dump", "FileName and Offset are required");
                return 1;
            }

            // The same 14-digit local timestamp names both the temp directory and the zip, tying
            // them to one run; two runs in the same second would get the same names.
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            string appDataDir = GetAppDataLocalPath(config.ApplicationName);
            string dumpDir = Path.Combine(appDataDir, "Dump");

            if (!Directory.Exists(dumpDir))
            {
                await logger.ErrorAsync("Dump", $"Dump directory not found: {dumpDir}");
                return 1;
            }

            // The search is recursive, so dumps in subfolders are validated too; a folder holding
            // only non-.dmp files counts as having no dumps.
            var dumpFiles = Directory.GetFiles(dumpDir, "*.dmp", SearchOption.AllDirectories);
            if (dumpFiles.Length == 0)
            {
                await logger.ErrorAsync("Dump", "No dump files found");
                return 1;
            }

            // One unreadable or mismatched file aborts the whole command, so nothing is uploaded
            // from a partly valid set.
            var invalidFiles = dumpFiles.Where(f => !ValidateDumpFile(f)).ToArray();
            if (invalidFiles.Length > 0)
            {
                await logger.ErrorAsync("Dump", $"Invalid dump file(s) found: {string.Join(", ", invalidFiles.Select(Path.GetFileName))}");
                return 1;
            }
            await logger.InfoAsync("Dump", $"All {dumpFiles.Length} dump file(s) are valid");

            // Both paths sit directly under the LocalApplicationData root; the zip lies beside
            // tmpDir, not inside it, so the archive is not written into the folder being
            // compressed.
            string tmpDir = Path.Combine(GetAppDataLocalPath(""), $"{config.TempDirPrefix}{timestamp}");
            string tmpZip = Path.Combine(GetAppDataLocalPath(""), $"{payload.App}_{timestamp}.zip");

            try
            {
                await logger.InfoAsync("Dump", "Step 1: Copying dump directory...");
                // Copies the Dump folder as a Dump subfolder of tmpDir, so the zip holds a single
                // top-level Dump entry.
                if (!await FileHelper.CopyDirectoryIntoAsync(dumpDir, tmpDir, logger))
                {
                    await logger.ErrorAsync("Dump", "Failed to copy Dump directory");
                    return 1;
                }
                await logger.InfoAsync("Dump", "Step 1: Copy completed");

                await logger.InfoAsync("Dump", "Step 2: Compressing...");
                if (!await FileHelper.CompressToZipAsync(tmpDir, tmpZip, logger))
                {
                    await logger.ErrorAsync("Dump", "Failed to compress directory");
                    return 1;
                }
                await logger.InfoAsync("Dump", "Step 2: Compress completed");

                await logger.InfoAsync("Dump", "Step 3: Uploading...");
                var uploader = new WNeloUploader();
                var uploadCtx = new UploadContext
                {
                    AppName = payload.App,
                    AppVersion = config.AppVersion,
                    ReportType = ReportType.Dump,
                    BaseUrl = payload.WNeloBaseUrl,
                    FileName = payload.FileName,
                    Offset = payload.Offset,
                    DumpType = payload.DumpType
                };
                var (uploadSuccess, downloadUrl) = await uploader.UploadAsync(tmpZip, uploadCtx, logger);

                if (!uploadSuccess)
                {
                    await logger.ErrorAsync("Dump", "Failed to upload file");
                    return 1;
                }
                await logger.InfoAsync("Dump", $"Step 3: Upload completed - Download: {downloadUrl}");

                await logger.InfoAsync("Dump", "Dump command completed successfully");
                return 0;
            }
            finally
            {
                // DeleteAsync treats a missing path as success, so these calls are harmless when
                // an earlier step returned before the paths existed.
                await FileHelper.DeleteAsync(tmpDir, logger);
                await FileHelper.DeleteAsync(tmpZip, logger);
            }
        }

        /// <summary>
        /// An empty subPath returns the LocalApplicationData root itself; otherwise the name is
        /// appended, e.g. "App" gives &lt;root&gt;\App.
        /// </summary>
        private static string GetAppDataLocalPath(string subPath)
        {
            string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return string.IsNullOrEmpty(subPath) ? baseDir : Path.Combine(baseDir, subPath);
        }

        /// <summary>
        /// Reads the first four bytes as a little-endian uint and compares them to the signature
        /// constant. Files shorter than four bytes and any open or read exception, such as a locked
        /// file, count as invalid instead of propagating.
        /// </summary>
        private static bool ValidateDumpFile(string path)
        {
            try
            {
                using var fs = File.OpenRead(path);
                using var reader = new BinaryReader(fs);

                if (fs.Length < 4)
                    return false;

                uint signature = reader.ReadUInt32();
                return signature == 0x504D444D; // "MDMP"
            }
            catch
            {
                return false;
            }
        }
    }
}
