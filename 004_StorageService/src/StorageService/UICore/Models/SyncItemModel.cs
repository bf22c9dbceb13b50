/*
 * Models one synchronized file or folder for display and decides which status changes it accepts.
 * ToPhase folds the many SyncStatus values into a few SyncPhase groups by range. SyncItemModel
 * uses that phase both to expose Phase and to gate changes in CanTransitionTo, which only answers
 * and never assigns SyncStatus. The SyncStatus setter itself accepts any value. Icon paths and
 * Priority are recomputed on every read, and change notifications keep bindings in step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using StorageService.UICore.Converters;
using CalriRen.NLogger;
using System;
using System.IO;

namespace StorageService.UICore.Models
{
    public static class SyncStatusExtensions
    {
        /// <summary>
        /// Retry is named separately because it lies outside the Syncing..ConflictProcessing range but
        /// still counts as Syncing; anything outside every range, such as Unknown, falls to
        /// Initial.
        /// </summary>
        public static SyncPhase ToPhase(this SyncStatus status) => status switch
        {
            >= SyncStatus.Pending and <= SyncStatus.PendingConflictProcessing => SyncPhase.Pending,
            >= SyncStatus.Syncing and <= SyncStatus.ConflictProcessing or SyncStatus.Retry => SyncPhase.Syncing,
            >= SyncStatus.Done and <= SyncStatus.DoneConflictProcessing => SyncPhase.Done,
            >= SyncStatus.Canceled and <= SyncStatus.CanceledConflictProcessing => SyncPhase.Canceled,
            >= SyncStatus.Failed and <= SyncStatus.FailedConflictProcessing => SyncPhase.Failed,
            _ => SyncPhase.Initial,
        };
    }

    public class SyncItemModel : ObservableObject
    {
        /// <summary>
        /// Set by ResetForNewSession and cleared by the very next CanTransitionTo call, so it lets
        /// exactly one check pass regardless of phase.
        /// </summary>
        private bool _sessionReset;
        /// <summary>
        /// Unknown falls outside every range in ToPhase, so a new item starts in the Initial phase
        /// and may move to any phase.
        /// </summary>
        private SyncStatus _syncStatus = SyncStatus.Unknown;

        public SyncStatus SyncStatus
        {
            get => _syncStatus;
            set
            {
                // Returning early on an equal value suppresses change notifications for status
                // updates that change nothing.
                if (_syncStatus == value) return;
                _syncStatus = value;
                OnPropertyChanged(nameof(SyncStatus));
                // The icon path, Phase and Priority are computed from SyncStatus and have no
                // setters, so they must be re-raised here or bound views keep stale values.
                OnPropertyChanged(nameof(SyncStatusIconPath));
                OnPropertyChanged(nameof(Phase));
                OnPropertyChanged(nameof(Priority));
            }
        }

        public string Id { get; set; } = string.Empty;
        public ulong FileSize { get; set; }
        public bool IsDirectory { get; set; }
        public string FullPath { get; set; } = string.Empty;
        public long OccurrenceTime { get; set; }
        
        public bool UpdateOnly { get; set; } // true: local update
        public string Action { get; set; } = string.Empty;
        public string OldPath { get; set; } = string.Empty;

        public SyncPhase Phase => SyncStatus.ToPhase();

        /// <summary>
        /// 세션 리셋 플래그를 설정한다.
        /// </summary>
        public void ResetForNewSession()
        {
            _sessionReset = true;
        }

        /// <summary>
        /// 새 상태로 전이가 가능한지 판단한다.
        /// </summary>
        public bool CanTransitionTo(SyncStatus newStatus)
        {
            // The reset flag is consumed here even though the status is not changed, so a second
            // check goes back to normal phase rules.
            if (_sessionReset)
            {
                _sessionReset = false;
                return true;
            }

            // Any pair not listed is refused. For example, Syncing to Pending matches no arm and
            // gives false, as does Done to Failed. A move into Initial is never allowed, because
            // no arm targets it.
            return (Phase, newStatus.ToPhase()) switch
            {
                // Pending
                (SyncPhase.Initial, SyncPhase.Pending)    => true,
                (SyncPhase.Initial, SyncPhase.Syncing)    => true,
                (SyncPhase.Initial, SyncPhase.Done)       => true,
                (SyncPhase.Initial, SyncPhase.Canceled)   => true,
                (SyncPhase.Initial, SyncPhase.Failed)     => true,
                (SyncPhase.Pending, SyncPhase.Pending)    => true,
                (SyncPhase.Pending, SyncPhase.Syncing)    => true,
                (SyncPhase.Pending, SyncPhase.Done)       => true,
                (SyncPhase.Pending, SyncPhase.Canceled)   => true,
                (SyncPhase.Pending, SyncPhase.Failed)     => true,

                // Syncing
                (SyncPhase.Syncing, SyncPhase.Syncing)    => true,
                (SyncPhase.Syncing, SyncPhase.Done)       => true,
                (SyncPhase.Syncing, SyncPhase.Canceled)   => true,
                (SyncPhase.Syncing, SyncPhase.Failed)     => true,

                // Terminal — idempotent
                (SyncPhase.Done,     SyncPhase.Done)      => true,
                (SyncPhase.Canceled, SyncPhase.Canceled)  => true,
                (SyncPhase.Failed,   SyncPhase.Failed)    => true,

                // Disallow
                // Done → Canceled/Failed        : 완료된 항목 취소/실패 불가
                // Canceled → Done/Failed        : 취소 후 덮어쓰기 불가
                // Failed → Done/Canceled        : 실패 후 회복 불가
                // Done/Canceled ↔ Failed        : 최종 상태 간 상호 변경 불가
                _ => false
            };
        }

        /// <summary>
        /// 파일 이름을 반환한다.
        /// </summary>
        public string FileName
        {
            get
            {
                return Path.GetFileName(FullPath);
            }
        }

        /// <summary>
        /// 파일 타입에 맞는 아이콘 파일명을 반환한다.
        /// </summary>
        public string IconPath
        {
            get
            {
                // The IsDirectory flag short-circuits before any file system access.
                if (IsDirectory)
                    return "pack://application:,,,/Images/FileType/mydrive_normal.png";

                try
                {
                    // Checks the disk in case a folder was not flagged as a directory. An access
                    // error is only logged, and the code falls through to the extension-based
                    // icon.
                    if (Path.Exists(FullPath) && (File.GetAttributes(FullPath) & FileAttributes.Directory) == FileAttributes.Directory)
                        return "pack://application:,,,/Images/FileType/mydrive_normal.png";
                }
                catch (Exception ex)
                {
                    var logger = Ioc.Default.GetRequiredService<ILoggerService>();
                    logger.Error(ex.Message, false);
                }

                // A new converter is built on each read. The extension includes the dot, so
                // "report.pdf" passes ".pdf", and a name without an extension passes an empty
                // string.
                var extToIconConverter = new ExtensionToIconConverter();
                return (string)extToIconConverter.Convert(Path.GetExtension(FullPath), null, null, null);
            }
        }

        public string SyncStatusIconPath
        {
            get
            {
                var statusToIconConverter = new SyncItemStatusToIconConverter();
                return (string)statusToIconConverter.Convert(this.SyncStatus, null, null, null);
            }
        }

        public int Priority
        {
            get
            {
                // Lower numbers mark items in progress. Retry and the Syncing range give 0,
                // Pending gives 1, Canceled gives 2, and Unknown gives 4. Done, Failed and any
                // other status fall to 3.
                return this.SyncStatus switch
                {
                    SyncStatus.Retry or >= SyncStatus.Syncing and <= SyncStatus.ConflictProcessing => 0, // 동기화 중
                    >= SyncStatus.Pending and <= SyncStatus.PendingConflictProcessing => 1,                           // 대기 중
                    >= SyncStatus.Canceled and <= SyncStatus.CanceledConflictProcessing => 2,                      // 중지 중, 중지됨
                    SyncStatus.Unknown => 4,
                    _ => 3                                                                         // 완료, 오류
                };
            }
        }

        /// <summary>
        /// FullPath and IsDirectory are plain auto-properties that raise nothing. After changing
        /// them, this call refreshes the properties derived from them.
        /// </summary>
        internal void NotifySyncItemChanged()
        {
            OnPropertyChanged(nameof(FileName));
            OnPropertyChanged(nameof(IconPath));
            OnPropertyChanged(nameof(SyncStatusIconPath));
        }
    }
}
