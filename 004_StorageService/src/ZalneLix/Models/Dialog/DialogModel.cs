/*
 * Plain data types for dialogs: a content line with a brush and a visibility, a modal flag, the
 * dialog request that MessageDialogViewModel reads, and a pair of callback ids.
 */
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalneLix.Models.Dialog
{
    /// <summary>
    /// These are plain auto-properties, so setting them raises no change notification despite the
    /// ObservableObject base.
    /// </summary>
    public class ContentItemData : ObservableObject
    {
        public string Content { get; set; }
        public Brush ContentBrush { get; set; }
        public Visibility? ButlletedVisble { get; set; }
    }

    public class DialogContentModel
    {
        public bool DoModal { get; set; }

        public DialogContentModel(bool isModal)
        {
            DoModal = isModal;
        }

    }

    public class MessageDlgModel
    {
        public string Title { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public string OkCommandId { get; set; } = string.Empty;
        public string CancelCommandId { get; set; } = string.Empty;
        public int Style { get; set; } = 0;
        /// <summary>
        /// A decimal window handle; anything that does not parse, such as "", means no owner.
        /// </summary>
        public string OwnerHwnd { get; set; } = string.Empty;
        public bool IsModal { get; set; } = false;

        /// <summary>
        /// MessageDialogViewModel shows the red-icon dialog for 1 and the base dialog otherwise,
        /// unless the title has span markup.
        /// </summary>
        public int Type { get; set; } = 0;

    }

    public class MessageDlgCallbackModel
    {
        public string CallbackId { get; set; } = string.Empty;
        public string UnusedCallbackId { get; set; } = string.Empty;
    }

}
