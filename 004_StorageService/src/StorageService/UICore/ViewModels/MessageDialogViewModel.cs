/*
 * Turns MessageDlgModel messages into dialogs and reports the user's choice back over the pipe.
 * Each message is keyed by its title and content, and a static set of open keys drops duplicates
 * until OK or Cancel sends the callback ids and frees the key. The title markup and Type choose
 * the dialog class. Texts are looked up as resource keys first, and the owner handle is parsed
 * from text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using StorageService.UICore.ViewModels.Dialogs;
using ZalneLix.Models.Dialog;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Properties;

namespace StorageService.UICore.ViewModels
{
    public class MessageDialogViewModel : BaseViewModel
    {
        private IDialogService _dialogService
            => Ioc.Default.GetRequiredService<IDialogService>();

        private IDialogPipeService _pipeService
            => Ioc.Default.GetRequiredService<IDialogPipeService>();

        public MessageDialogViewModel()
        {
            WeakReferenceMessenger.Default.Register<MessageDlgModel>(this, OnShowMessageDlgReceived);
        }

        private void OnShowMessageDlgReceived(object recipient, MessageDlgModel message)
        {
            // For example, title "A" and content "B" give the key "A:B"; a matching message that
            // arrives while that key is held is ignored.
            var key = string.Concat(message.Title, ":", message.Content);
            if (IsOpened(key)) return;

            BaseDialogViewModel dialog = null;

            // Span markup in the title picks the styled dialog, whatever Type is.
            if (message.Title.Contains("<span") && message.Title.Contains("</span>"))
            {
                dialog = new StyleDialogViewModel((DialogStyle)message.Style);
            }
            else
            {
                switch (message.Type)
                {
                    // Type 1 picks the red-icon dialog; any other value, including the default 0,
                    // gets the base dialog.
                    case 1:
                        dialog = new ErrorRedIconConfirmDialogViewModel((DialogStyle)message.Style, DialogContentStyle.UseContentOnly);
                        break;
                    default:
                        dialog = new BaseDialogViewModel((DialogStyle)message.Style);
                        break;
                }
            }

            // GetString returns null for a name that is not a resource key, so plain text is shown
            // as given.
            dialog.TitleStr = Resources.ResourceManager.GetString(message.Title) ?? message.Title;
            dialog.ContentStr = Resources.ResourceManager.GetString(message.Content) ?? message.Content;
            // The red-icon dialog shows its content list, not ContentStr.
            (dialog as ErrorRedIconConfirmDialogViewModel)?.SetContent(new List<string> { dialog.ContentStr });

            dialog.ExtendedOkCommand = new RelayCommand(() =>
                {
                    // The pressed button's id goes first: ids 7 and 9 send "7,9" on OK and "9,7"
                    // on Cancel.
                    ExecuteCallback($"{message.OkCommandId},{message.CancelCommandId}", key);
                });

            dialog.ExtendedCancelCommand = new RelayCommand(() =>
            {
                ExecuteCallback($"{message.CancelCommandId},{message.OkCommandId}", key);
            });

            // An owner that is not a number, such as the model's default "", means no owner (0).
            long.TryParse(message.OwnerHwnd, out var ownerHwnd);
            var ownerHandle = new IntPtr(ownerHwnd);
            _dialogService.ShowMessageDlg(dialog, message.IsModal, ownerHandle);
        }

        private bool IsOpened(string key)
        {
            // Checks and claims the key in one step, so the first caller for a key gets false.
            if (_dialogOpened.Contains(key)) return true;
            _dialogOpened.Add(key);
            return false;
        }

        private void ExecuteCallback(string callbackIds, string key)
        {
            _pipeService?.ExecuteCallback(callbackIds, key);
            _dialogOpened.Remove(key);
        }

        /// <summary>
        /// Static, so duplicates are tracked across every instance for the life of the process.
        /// </summary>
        private static HashSet<string> _dialogOpened = [];
    }
}
