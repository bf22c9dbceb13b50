/*
 * Maps the SyncStatus of a single sync item to the pack URI of its status icon. Queued and running
 * states and Retry get the progress GIF; finished states and Unknown get the complete icon.
 * Canceled states get the pause icon, and failed states plus DoneConflictProcessing get the fail
 * icon. Lookups use a static table shared by all instances, and a status missing from the table
 * also gets the complete icon. The converter is one-way.
 */
using StorageService.UICore.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace StorageService.UICore.Converters
{
    public class SyncItemStatusToIconConverter : IValueConverter
    {
        /// <summary>
        /// Expects exactly one SyncStatus and returns a URI string, so the binding target must
        /// accept a string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is an unboxing cast, not a conversion: a null value, or a value such as a
            // string, throws here before any lookup. Such values never reach the fallback below.
            var syncStatus = (SyncStatus)value;
            // For example, PendingMove resolves to the progress GIF and CanceledCopy to the pause
            // icon.
            if (_statusToIconPath.ContainsKey(syncStatus))
            {
                return _statusToIconPath[syncStatus];
            }
            else
            {
                // Reached only by a SyncStatus with no table entry, such as an integer outside the
                // defined members cast to SyncStatus. It shares the complete icon with Done, so an
                // unmapped status looks finished.
                return @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png";
            }
        }

        /// <summary>
        /// One-way only; writing back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Each key may appear only once, since the initializer's Add throws on a repeat when the
        /// class is first used. A new SyncStatus member needs an entry here, or it quietly shows
        /// the complete icon. SyncStatusToIconConverter, which handles the aggregate
        /// SyncStatusTotal, has no such fallback and throws on a missing key instead.
        /// </summary>
        private static readonly Dictionary<SyncStatus, string> _statusToIconPath = new()
        {
            { SyncStatus.Pending, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.PendingDownload, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.PendingUpload, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.PendingRename, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.PendingMove, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.PendingCopy, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.PendingDelete, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.PendingConflictProcessing, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.Syncing, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.Downloading, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.Uploading, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.Renaming, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.Moving, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.Copying, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.Deleting, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.ConflictProcessing, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.Done, @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png" },
            { SyncStatus.Downloaded, @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png" },
            { SyncStatus.Uploaded, @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png" },
            { SyncStatus.Renamed, @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png" },
            { SyncStatus.Moved, @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png" },
            { SyncStatus.Copied, @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png" },
            { SyncStatus.Deleted, @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png" },
            { SyncStatus.DeletedEncryptedFile, @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png" },
            { SyncStatus.DeletedRestrictedFile, @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png" },
            { SyncStatus.DoneConflictProcessing, @"pack://application:,,,/Images/SyncStatus/status_icon_fail.png" },
            { SyncStatus.Canceled, @"pack://application:,,,/Images/SyncStatus/status_icon_pause.png" },
            { SyncStatus.CanceledDownload, @"pack://application:,,,/Images/SyncStatus/status_icon_pause.png" },
            { SyncStatus.CanceledUpload, @"pack://application:,,,/Images/SyncStatus/status_icon_pause.png" },
            { SyncStatus.CanceledRename, @"pack://application:,,,/Images/SyncStatus/status_icon_pause.png" },
            { SyncStatus.CanceledMove, @"pack://application:,,,/Images/SyncStatus/status_icon_pause.png" },
            { SyncStatus.CanceledCopy, @"pack://application:,,,/Images/SyncStatus/status_icon_pause.png" },
            { SyncStatus.CanceledDelete, @"pack://application:,,,/Images/SyncStatus/status_icon_pause.png" },
            { SyncStatus.CanceledConflictProcessing, @"pack://application:,,,/Images/SyncStatus/status_icon_pause.png" },
            { SyncStatus.Failed, @"pack://application:,,,/Images/SyncStatus/status_icon_fail.png" },
            { SyncStatus.FailedDownload, @"pack://application:,,,/Images/SyncStatus/status_icon_fail.png" },
            { SyncStatus.FailedUpload, @"pack://application:,,,/Images/SyncStatus/status_icon_fail.png" },
            { SyncStatus.FailedRename, @"pack://application:,,,/Images/SyncStatus/status_icon_fail.png" },
            { SyncStatus.FailedMove, @"pack://application:,,,/Images/SyncStatus/status_icon_fail.png" },
            { SyncStatus.FailedCopy, @"pack://application:,,,/Images/SyncStatus/status_icon_fail.png" },
            { SyncStatus.FailedDelete, @"pack://application:,,,/Images/SyncStatus/status_icon_fail.png" },
            { SyncStatus.FailedConflictProcessing, @"pack://application:,,,/Images/SyncStatus/status_icon_fail.png" },
            { SyncStatus.Retry, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatus.Unknown, @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png" },
        };
    }
}
