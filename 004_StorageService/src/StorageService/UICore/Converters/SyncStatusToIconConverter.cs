/*
 * Maps the overall SyncStatusTotal (Done, Syncing, Paused or Fail) to one of four pack URI icon
 * strings; the conversion is one-way.
 */
using StorageService.UICore.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace StorageService.UICore.Converters
{
    public class SyncStatusToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The indexer has no fallback: a value not in the table throws KeyNotFoundException,
            // and a null value throws when unboxed.
            return _statusToIconPath[(SyncStatusTotal)value];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static readonly Dictionary<SyncStatusTotal, string> _statusToIconPath = new()
        {
            { SyncStatusTotal.Done, @"pack://application:,,,/Images/SyncStatus/status_icon_complete.png" },
            { SyncStatusTotal.Syncing, @"pack://application:,,,/Images/SyncStatus/status_icon_progress.gif" },
            { SyncStatusTotal.Paused, @"pack://application:,,,/Images/SyncStatus/status_icon_pause.png" },
            { SyncStatusTotal.Fail, @"pack://application:,,,/Images/SyncStatus/status_icon_fail.png"},
        };
    }
}
