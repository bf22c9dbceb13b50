/*
 * A test window whose button handlers each open one of the application's windows or dialogs, or
 * publish a message, so layouts can be checked against sample text. Windows come mostly from the
 * Ioc.Default container and a few from App.Current.Services; they are shown modeless with Show or
 * modal with ShowDialog. Dialogs are built from view models filled with sample strings, then
 * handed either to the dialog service with this window as owner or to the dialog's own constructor
 * with a null owner. Other handlers only broadcast models through WeakReferenceMessenger.Default
 * and do nothing visible unless a recipient is registered for that message type. Both services are
 * resolved once in the constructor and shared by the handlers, and closing this window ends the
 * whole application.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using StorageService.UICore.ViewModels.Dialogs;
using StorageService.UICore.ViewModels.Settings;
using StorageService.UICore.ViewModels.Settings.Sync11;
using StorageService.UICore.ViewModels.SyncOff;
using StorageService.UICore.Models;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Models.Messages;
using StorageService.UICore.Models.Settings;
using StorageService.UICore.Services;
using StorageService.DalsaNix.Views.ConditionalAccessPolicy;
using StorageService.DalsaNix.Views.Dialogs;
using StorageService.DalsaNix.Views.Notice;
using StorageService.DalsaNix.Views.Progress;
using StorageService.DalsaNix.Views.Settings;
using StorageService.DalsaNix.Views.SyncOff;
using StorageService.DalsaNix.Services;
using StorageService.DalsaNix.Views.Settings.Sync11;

namespace StorageService.DalsaNix.Views
{
    /// <summary>
    /// Interaction logic for GuiTestWindow.xaml
    /// </summary>
    public partial class GuiTestWindow : Window
    {
        /// <summary>
        /// Set in the constructor through GetRequiredService, so after construction it is non-null
        /// unless reassigned. The ??= fallbacks in the message handlers therefore normally never
        /// run.
        /// </summary>
        private IDialogService _dialogService;
        private IWindowService _windowService;

        /// <summary>
        /// GetRequiredService throws if a service is not registered, so a missing dialog or window
        /// service makes construction fail instead of leaving later clicks to fail.
        /// </summary>
        public GuiTestWindow()
        {
            InitializeComponent();
            _dialogService = Ioc.Default.GetRequiredService<IDialogService>();
            _windowService = Ioc.Default.GetRequiredService<IWindowService>();
        }

        /// <summary>
        /// Shutdown ends the application, not just this window, so every window or dialog opened
        /// from this harness closes with it.
        /// </summary>
        private void Window_Closed(object sender, System.EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void ShowCapWnd(object sender, RoutedEventArgs e)
        {
            // GetService returns null for an unregistered type, and the null-conditional Show
            // turns the button into a no-op in that case. The same pattern is used for the notice
            // and progress windows below.
            var capWnd = Ioc.Default.GetService<ConditionalAccessPolicyWindow>();
            capWnd?.Show();
        }

        private void ShowSendlogWnd(object sender, RoutedEventArgs e)
        {
            // The null-conditional call only guards against the field being null. It does not
            // guard against failures inside the window service.
            _windowService?.ShowSendlogWindow();
        }

        private void ShowOnboardWnd(object sender, RoutedEventArgs e)
        {
            // The onboarding window opens with Brand.NW. The V2 button below uses
            // Brand.ZENDAVO, so brand-specific layout can be compared.
            _windowService?.ShowOnboardWindow(Brand.NW);
        }
        
        private void ShowNoticeWnd(object sender, RoutedEventArgs e)
        {
            var noticeWnd = Ioc.Default.GetService<NoticeWindow>();
            noticeWnd?.Show();
        }

        private void ShowNoticeDetailWnd(object sender, RoutedEventArgs e)
        {
            var noticeWnd = Ioc.Default.GetService<NoticeDetailWindow>();
            noticeWnd?.Show();
        }

        private void ShowProgressWnd(object sender, RoutedEventArgs e)
        {
            var progressWnd = Ioc.Default.GetService<ProgressWindow>();
            progressWnd?.Show();
        }

        private void ShowDriveSetting(object sender, RoutedEventArgs e)
        {
            // Status is assigned before the window is resolved and shown, so anything that reads
            // it while the window loads already sees Login. Reversing the order would let the
            // window start in whatever state the view model had before.
            var settingsViewModel = Ioc.Default.GetRequiredService<SettingsViewModel>();
            settingsViewModel.Status = SettingsViewModel.UserStatus.Login;
            
            var settingsWindow = Ioc.Default.GetRequiredService<SettingsWindow>();
            settingsWindow.Show();
        }

        private void ShowMsgWtihContent(object sender, RoutedEventArgs e)
        {
            // Cancel/Ok dialog with both a title and a content string, shown modally through the
            // dialog service with this window as owner, so the call blocks this window until the
            // dialog closes.
            var dlg = new BaseDialogViewModel(DialogStyle.UseBtnCancelOk);

            dlg.TitleStr = "로그를 전송하시겠습니까?";
            dlg.ContentStr = "전송하는 로그에는 사용자 ID, 로컬 데이터 등이 포함되며, 오류 확인 즉시 파기합니다.";

            // Assigns a new dialog service only when the field is null and keeps it for later
            // clicks.
            _dialogService ??= new DalsaNixDialogService();

            _dialogService.ShowModalDialog(dlg, this);
        }

        private void ShowMsgNoContent(object sender, RoutedEventArgs e)
        {
            // Same dialog style with no ContentStr, to check title-only layout; the embedded
            // newline forces the title onto two lines.
            var dlg = new BaseDialogViewModel(DialogStyle.UseBtnCancelOk);

            dlg.TitleStr = "프록시 설정이 변경되었습니다.\n변경된 설정을 적용하지 않고 나가시겠습니까?";

            _dialogService ??= new DalsaNixDialogService();

            _dialogService.ShowModalDialog(dlg, this);
        }

        private void ShowDialogIconWithContentAndHyperlink(object sender, RoutedEventArgs e)
        {
            // The dialog is built in steps: the button style and content style come from the
            // constructor, then title, content lines and hyperlink are set before the service
            // shows it.
            var dialogViewModel = new ErrorRedIconConfirmDialogViewModel(DialogStyle.UseBtnCancelOk, DialogContentStyle.UseContentAndHyperlink);
            dialogViewModel.SetTitle("로그 전송");
            dialogViewModel.SetContent(new List<string>
            {
                "탐색기 사용 중 오류 발생 시 문제 해결을 위한", "로그 정보를 전송합니다.",
                " 로그 전송 후 반드시 고객센터를 통해 문의해주세요."
            });
            dialogViewModel.SetHyperlink("고객센터 문의하기", "https://support.example/home");
            // The red-icon dialog with UseContentAndHyperlink style shows the content lines followed
            // by the link text, which opens the given address.
            _dialogService.ShowRedIconDialog(dialogViewModel, this);
        }

        private void ShowDialogIconWithContentOnly(object sender, RoutedEventArgs e)
        {
            // UseContentOnly with a long title and one short content line checks how the title wraps
            // above minimal content.
            var dialogViewModel = new ErrorRedIconConfirmDialogViewModel(DialogStyle.UseBtnCancelOk, DialogContentStyle.UseContentOnly);
            dialogViewModel.SetTitle("일정 시간 앱을 사용하지 않았거나, 비밀번호 변경등의 사유로 로그아웃 되었습니다.");
            dialogViewModel.SetContent(new List<string>
            {
                "다시 로그인해 주세요."
            });
            _dialogService.ShowRedIconDialog(dialogViewModel, this);
        }

        /// <summary>
        /// Uses the bulleted content style with three short content lines, so bullet spacing can be
        /// compared with the plain content-only dialog above.
        /// </summary>
        private void ShowErrorConfirmationWithBulleted(object sender, RoutedEventArgs e)
        {
            var dialogViewModel = new ErrorRedIconConfirmDialogViewModel(DialogStyle.UseBtnCancelOk, DialogContentStyle.UseContentOnlyWithButlleted);
            dialogViewModel.SetTitle("아래와 같은 사유로 사용자 계정이 로그아웃되었습니다.");
            dialogViewModel.SetContent(new List<string>
            {
                "일정 시간 이상 앱을 사용하지 않는 경우", "비밀번호 변경/ 만료", "계정 정지 등"
            });
            _dialogService.ShowRedIconDialog(dialogViewModel, this);
        }

        private void ShowCommonDialogWithTitleBar(object sender, RoutedEventArgs e)
        {
            // Unlike the modal message dialogs, this goes through ShowCommonDialogWithTitleBar,
            // giving the same Cancel/Ok view model the title-bar dialog layout. The second handler
            // below repeats it without content.
            var baseDlg = new BaseDialogViewModel(DialogStyle.UseBtnCancelOk);

            baseDlg.TitleStr = "동기화 설정은 최대 20건까지 가능합니다.";
            baseDlg.ContentStr = "현재 동기화 설정 추가가 불가능합니다. \n1:1 폴더 동기화 목록에서 설정 내용을 확인하여 주십시오.";

            _dialogService.ShowCommonDialogWithTitleBar(baseDlg, this);
        }

        private void ShowCommonMsgNoContent(object sender, RoutedEventArgs e)
        {
            var baseDlg = new BaseDialogViewModel(DialogStyle.UseBtnCancelOk);

            baseDlg.TitleStr = "동기화 해제 및 1:1 폴더 동기화 목록에서 삭제되었습니다.";

            _dialogService.ShowCommonDialogWithTitleBar(baseDlg, this);
        }

        private void ShowSyncSettingErrors(object sender, RoutedEventArgs e)
        {
            // This dialog takes three separate string collections: first content, second content
            // and a block below them, each set by its own method before the service shows the
            // dialog.
            var dialogViewModel = new SyncSettingsErrorDialogViewModel(DialogStyle.UseBtnCancelOk);
            dialogViewModel.SetTitle("연결이 해제되었습니다.");
            dialogViewModel.SetFirstContent(new ObservableCollection<string>
            {
                "- 내 컴퓨터 폴더 : test",
                "- DalsaNix 폴더 : 새폴더"
            });
            dialogViewModel.SetSecondContent(new ObservableCollection<string>
            {
                "해제 사유 : 접근 권한이 변경되었거나 삭제된 항목입니다.",
                "동기화 설정 목록에서 제외하시겠습니까?"
            });
            dialogViewModel.SetBelowContent(new ObservableCollection<string>
            {
                "동기화가 자동으로 해제된 것은 내 컴퓨터의 폴더와 WORKS Drive의 폴더의 " +
                "동기화가 사용자의 환경이나, WORKS Drive의 조건 (설정, 경로 등)의 변경으로 " +
                "더 이상 동기화 할 수 없음을 의미합니다.",
                "동기화가 자동으로시 동기화 실행이 가능한 조건으로 변경되어도 자동으로" +
                "\u00a0" + " 동기화가 실행되지 않습니다. 이런 경우, 동기화를 수동으로 실행하실 수 있습니다." +
                "\u00a0" + " (동기화 설정 목록에 자동 해제된 채로 설정 항목이 남겨져 있는 것을 전제로 합니다.)",
                "동기화 수동 실행 방법 : 연결 설정된 항목의 토글 버튼을 OFF에서 ON으로 바꾸어 동기화 실행을 시도할 수 있습니다." +
                "\u00a0" + " 동기화 시도를 하여도 동기화가 다시 해제된다면, " +
                "해제 사유 확인 후 새롭게 동기화 설정을 진행하여 주십시오."
            });
            _dialogService.ShowSyncSettingErrorDialog(dialogViewModel, this);
        }

        private void ShowSyncErrorWnd(object sender, RoutedEventArgs e)
        {
            // Called without a null check, unlike the other window-service calls, so it relies on
            // the constructor having set the field.
            _windowService.ShowSyncErrorWindow();
        }

        private void ShowAuthenticateDialog(object sender, RoutedEventArgs e)
        {
            // Resolved from App.Current.Services rather than Ioc.Default; the null-conditionals
            // cover both a missing provider and a missing registration. ShowDialog blocks until
            // the window is closed.
            var window = App.Current.Services?.GetService<AuthenticationWindow>();
            window?.ShowDialog();
        }

        private void VirtualDrive(object sender, RoutedEventArgs e)
        {
            // Same resolution path as the authentication window, also opened modally.
            var window = App.Current.Services?.GetService<VirtualDriveWindows>();
            window?.ShowDialog();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ioc 에서 MainWindowModel을 가지고 오지 않으면
            // Messenger로 보낸 메시지 수신측에서 리스닝 못 하고 무시함
            Ioc.Default.GetRequiredService<BasicSettingsViewModel>();

            // The selected combo index picks a sample login list. Index 0 sends a null list. Index
            // 1 sends one entry with an overlong DateTime to test overflow. Index 2 sends two
            // ordinary entries. Index 3 sends two entries whose first DateTime is overlong.
            // SelectedIndex is -1 when nothing is selected, which falls to default and sends null
            // like index 0.
            switch (LoginList.SelectedIndex)
            {
                case 0:
                    WeakReferenceMessenger.Default.Send(new UpdateLoginListMessages(null));
                    break;
                
                case 1:
                    UpdateLoginListMessages messages = new UpdateLoginListMessages(new List<LoginData>(){
                        new LoginData() {
                            // Every sample entry leaves ClientKey empty. Only IP and DateTime vary
                            // between cases.
                            ClientKey = string.Empty,
                            IP = "AA.AA.AA.AA",
                            DateTime = "ggggggggggggggggggg ggggggggggggggggggggggg"
                        }
                    });
                    WeakReferenceMessenger.Default.Send(messages);
                    break;
                
                case 2:                                    
                    WeakReferenceMessenger.Default.Send(new UpdateLoginListMessages(new List<LoginData>(){
                        new LoginData() {
                            ClientKey = string.Empty,
                            IP = "BB.BB.BB.BB",
                            DateTime = "2022.8.25 10:25"
                        },
                        new LoginData() {
                            ClientKey = string.Empty,
                            IP = "CC.CC.CC.CC",
                            DateTime = "2022.8.25 10:25"
                        }
                    }));
                    break;
                
                case 3:
                    UpdateLoginListMessages msg = new UpdateLoginListMessages(new List<LoginData>(){
                        new LoginData() {
                            ClientKey = string.Empty,
                            IP = "EE.EE.EE.EE",
                            DateTime = "hhhhhhhhhhhhhhhhhhhhhhhhhhhhhhhhhhh"
                        },
                        new LoginData() {
                            ClientKey = string.Empty,
                            IP = "DD.DD.DD.DD",
                            DateTime = "2022.8.25 10:25"
                        }
                    });
                    WeakReferenceMessenger.Default.Send(msg);
                    break;
                
                default:
                    WeakReferenceMessenger.Default.Send(new UpdateLoginListMessages(null));
                    break;
            }
        }

        private void SendBasicSetting(object sender, RoutedEventArgs e)
        {            
            // The settings model itself is the message. WeakReferenceMessenger delivers by message
            // type, so only recipients registered for BasicSettngsModel receive it.
            BasicSettngsModel settingsModel = new()
            {
                IsAutoLogin = true,
                IsAutoLogout = false,
                IsAutoStartUp = false,
                IsUserVirtualDrive = true,
                DriveLetter = "L:",
                DriveName = "Drive Name",
                ShowAutoLogin = true
            };
            WeakReferenceMessenger.Default.Send(settingsModel);
        }

        private void ShowDomainAclAlert(object sender, RoutedEventArgs e)
        {            
            // Sent as a DomainAclModel message with only Description filled in. Whether an alert
            // appears depends entirely on a registered recipient.
            DomainAclModel domainAcl = new() { Description = "10.01.198.66" };
            
            WeakReferenceMessenger.Default.Send(domainAcl);
        }

        private void ShowCommonDlg(object sender, RoutedEventArgs e)
        {
            // Builds CommonDialogWithTitleBar directly with a null second argument and shows it
            // modeless, bypassing the dialog service. The service-based version above passes this
            // window instead.
            var baseDlg = new BaseDialogViewModel(DialogStyle.UseBtnCancelOk);

            baseDlg.TitleStr = "Test Show Common With Title Bar Dlg";
            baseDlg.ContentStr = "현재 동기화 설정 추가가 불가능합니다. \n1:1 폴더 동기화 목록에서 설정 내용을 확인하여 주십시오.";

            var dlg = new CommonDialogWithTitleBar(baseDlg, null);
            dlg.Show();
        }
        private void ShowModelessCommonDlg(object sender, RoutedEventArgs e)
        {
            var baseDlg = new BaseDialogViewModel(DialogStyle.UseBtnCancelOk);

            baseDlg.TitleStr = "Test Show Common Dlg";
            baseDlg.ContentStr = "현재 동기화 설정 추가가 불가능합니다. \n1:1 폴더 동기화 목록에서 설정 내용을 확인하여 주십시오.";

            // The same kind of view model drives ModelConfirmDialog, also created directly and
            // shown with Show, so this window stays usable while it is open.
            var dialog = new ModelConfirmDialog(baseDlg, null);
            dialog.Show();
        }

        private void ShowModelessErrorIconDlg(object sender, RoutedEventArgs e)
        {
            // Reuses the bulleted red-icon content from the modal example so the modeless dialog
            // can be compared with it side by side.
            var dialogViewModel = new ErrorRedIconConfirmDialogViewModel(DialogStyle.UseBtnCancelOk, DialogContentStyle.UseContentOnlyWithButlleted);
            dialogViewModel.SetTitle("아래와 같은 사유로 사용자 계정이 로그아웃되었습니다.");
            dialogViewModel.SetContent(new List<string>
            {
                "일정 시간 이상 앱을 사용하지 않는 경우", "비밀번호 변경/ 만료", "계정 정지 등"
            });
            // Constructed with a null second argument and false as the third, then shown modeless
            // instead of through ShowRedIconDialog.
            var dialog = new ErrorRedIconConfirmDialog(dialogViewModel, null, false);
            dialog.Show();
        }

        private void ShowModelessSyncSettingErrDlg(object sender, RoutedEventArgs e)
        {
            // Same three-part content as ShowSyncSettingErrors, but the dialog is created directly
            // with a null second argument and shown modeless.
            var dialogViewModel = new SyncSettingsErrorDialogViewModel(DialogStyle.UseBtnCancelOk);
            dialogViewModel.SetTitle("연결이 해제되었습니다.");
            dialogViewModel.SetFirstContent(new ObservableCollection<string>
            {
                "- 내 컴퓨터 폴더 : test",
                "- DalsaNix 폴더 : 새폴더"
            });
            dialogViewModel.SetSecondContent(new ObservableCollection<string>
            {
                "해제 사유 : 접근 권한이 변경되었거나 삭제된 항목입니다.",
                "동기화 설정 목록에서 제외하시겠습니까?"
            });
            dialogViewModel.SetBelowContent(new ObservableCollection<string>
            {
                "동기화가 자동으로 해제된 것은 내 컴퓨터의 폴더와 WORKS Drive의 폴더의 " +
                "동기화가 사용자의 환경이나, WORKS Drive의 조건 (설정, 경로 등)의 변경으로 " +
                "더 이상 동기화 할 수 없음을 의미합니다.",
                "동기화가 자동으로시 동기화 실행이 가능한 조건으로 변경되어도 자동으로" +
                "\u00a0" + " 동기화가 실행되지 않습니다. 이런 경우, 동기화를 수동으로 실행하실 수 있습니다." +
                "\u00a0" + " (동기화 설정 목록에 자동 해제된 채로 설정 항목이 남겨져 있는 것을 전제로 합니다.)",
                "동기화 수동 실행 방법 : 연결 설정된 항목의 토글 버튼을 OFF에서 ON으로 바꾸어 동기화 실행을 시도할 수 있습니다." +
                "\u00a0" + " 동기화 시도를 하여도 동기화가 다시 해제된다면, " +
                "해제 사유 확인 후 새롭게 동기화 설정을 진행하여 주십시오."
            });
            var dialog = new SyncSettingsErrorDialog(dialogViewModel, null);
            dialog.Show();
        }

        private void ShowSync11OffWindow(object sender, RoutedEventArgs e)
        {
            // The window is shown before the items are added, so the list only fills in if the
            // view updates when the collection changes. If the container returns the same view
            // model on every call, each click appends another ten items.
            var lSync11OffWindow = Ioc.Default.GetRequiredService<Sync11OffWindow>();
            lSync11OffWindow.Show();

            var lSync11OffVM = Ioc.Default.GetRequiredService<Sync11OffViewModel>();

            // Each item takes a local folder name and path, a remote folder name and path, three
            // flags (the same false, false, true on every item here) and an error message. Only
            // the names and messages vary.
            lSync11OffVM.AutoOffSync11ListItems.Add(new Sync11ItemViewModel("New folder (1)", @"\a\b\c\New folder", "Remote folder", "/a/b/c/Remote folder", false, false, true, "One line error"));

            lSync11OffVM.AutoOffSync11ListItems.Add(new Sync11ItemViewModel("New folder (2)", @"\a\b\c\New folder", "Remote folder", "/a/b/c/Remote folder", false, false, true, "This folder does not exist. Please check the folder and try again."));

            lSync11OffVM.AutoOffSync11ListItems.Add(new Sync11ItemViewModel("New folder (3)", @"\a\b\c\New folder", "Remote folder", "/a/b/c/Remote folder", false, false, true, "존재하지 않는 폴더입니다. 폴더를 확인한 후 다시 시도해주세요."));

            lSync11OffVM.AutoOffSync11ListItems.Add(new Sync11ItemViewModel("New folder (4)", @"\a\b\c\New folder", "Remote folder", "/a/b/c/Remote folder", false, false, true, "One line error"));

            // Long local names and error texts of one, two or three lines of English and Korean
            // exercise wrapping and row height in the list.
            lSync11OffVM.AutoOffSync11ListItems.Add(new Sync11ItemViewModel("This local folder name is very long This local folder name is very long", @"\a\b\c\New folder", "Remote folder", "/a/b/c/Remote folder", false, false, true, "Three lines error Two lines error Three lines error Three lines error Three lines error Two lines error Three lines error Three lines error"));
            lSync11OffVM.AutoOffSync11ListItems.Add(new Sync11ItemViewModel("New folder 6", @"\a\b\c\New folder", "This remote folder name is very long This remote folder name is very long", "/a/b/c/Remote folder", false, false, true, "Two lines error Two lines error Two lines error Two lines error"));

            lSync11OffVM.AutoOffSync11ListItems.Add(new Sync11ItemViewModel("New folder 7", @"\a\b\c\New folder", "Remote folder", "/a/b/c/Remote folder", false, false, true, "One line error"));

            lSync11OffVM.AutoOffSync11ListItems.Add(new Sync11ItemViewModel("New folder 8", @"\a\b\c\New folder", "Remote folder", "/a/b/c/Remote folder", false, false, true, "One line error"));

            // Upper-case long names on both sides test the widest glyphs, while the short error
            // message keeps the row height low.
            lSync11OffVM.AutoOffSync11ListItems.Add(new Sync11ItemViewModel("THIS LOCAL FOLDER NAME IS VERY LONG THIS LOCAL FOLDER NAME IS VERY LONG", @"\a\b\c\New folder", "THIS REMOTE FOLDER NAME IS VERY LONG THIS REMOTE FOLDER NAME IS VERY LONG", "/a/b/c/Remote folder", false, false, true, "abcd abcd abcd abcd "));

            lSync11OffVM.AutoOffSync11ListItems.Add(new Sync11ItemViewModel("NEW FOLDER NAME 10", @"\a\b\c\New folder", "Remote folder", "/a/b/c/Remote folder", false, false, true, "Three lines error Two lines error Three lines error Three lines error Three lines error Two lines error Three lines error Three lines error"));
        }

        private void ShowOnboardWindowV2(object sender, RoutedEventArgs e)
        {
            // Same call as ShowOnboardWnd with the other brand value, so the two onboarding
            // layouts can be opened one after the other.
            _windowService?.ShowOnboardWindow(Brand.ZENDAVO);
        }
    }
}
