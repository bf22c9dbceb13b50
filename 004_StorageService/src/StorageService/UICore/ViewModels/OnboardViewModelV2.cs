/*
 * Supplies the onboarding window's two pages with titles, image paths, text and commands. Each
 * header/content pair comes from one resource string split on CRLF. The page commands only send
 * messages through the weak-reference messenger, one to move to page 2 and one to finish. When an
 * OnboardWindowOpened message arrives, the view model asks the onboard pipe service to close the
 * onboard dialog on a background task.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Models.Messages;
using StorageService.UICore.Common;
using StorageService.UICore.Models.Enum;
using StorageService.UICore.Services;
using StorageService.UICore.Services.Interface;
using System;
using System.Text;
using System.Threading.Tasks;

namespace StorageService.UICore.ViewModels
{
    public partial class OnboardViewModelV2 : BaseViewModel
    {
        public string WindowTitle =>LocalizedString.GetAppTitle();
        public string OnboardImagePage1 => GetOnboardImagePage1Path();
        public string OnboardImagePage2 => "/Resources/Images/onboard_page2.svg";

        /// <summary>
        /// The header is the text before the first CRLF, and the matching Content property takes
        /// the text after it. For example, "A\r\nB\r\nC" gives header "A" and content "B", and "C"
        /// is dropped. A string with no CRLF becomes the whole header with empty content. The split
        /// is redone on every get, and the same pattern repeats for each Page/Sub pair below.
        /// </summary>
        public string Page1_Sub1Header { get{ string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle1_sub1.Split("\r\n"); return subtitelSplit.Length > 0 ? subtitelSplit[0] : string.Empty; } }
        public string Page1_Sub1Content { get { string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle1_sub1.Split("\r\n"); return subtitelSplit.Length > 1 ? subtitelSplit[1] : string.Empty; } }

        public string Page1_Sub2Header { get { string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle1_sub2.Split("\r\n"); return subtitelSplit.Length > 0 ? subtitelSplit[0] : string.Empty; } }
        public string Page1_Sub2Content { get { string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle1_sub2.Split("\r\n"); return subtitelSplit.Length > 1 ? subtitelSplit[1] : string.Empty; } }

        public string Page1_Sub3Header { get { string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle1_sub3.Split("\r\n"); return subtitelSplit.Length > 0 ? subtitelSplit[0] : string.Empty; } }
        public string Page1_Sub3Content { get { string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle1_sub3.Split("\r\n"); return subtitelSplit.Length > 1 ? subtitelSplit[1] : string.Empty; } }

        public string Page2_Sub1Header { get { string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle2_sub1.Split("\r\n"); return subtitelSplit.Length > 0 ? subtitelSplit[0] : string.Empty; } }
        public string Page2_Sub1Content { get { string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle2_sub1.Split("\r\n"); return subtitelSplit.Length > 1 ? subtitelSplit[1] : string.Empty; } }
        
        public string Page2_Sub2Header { get { string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle2_sub2.Split("\r\n"); return subtitelSplit.Length > 0 ? subtitelSplit[0] : string.Empty; } }
        public string Page2_Sub2Content { get { string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle2_sub2.Split("\r\n"); return subtitelSplit.Length > 1 ? subtitelSplit[1] : string.Empty; } }

        public string Page2_Sub3Header { get { string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle2_sub3.Split("\r\n"); return subtitelSplit.Length > 0 ? subtitelSplit[0] : string.Empty; } }
        public string Page2_Sub3Content { get { string[] subtitelSplit = Properties.Resources.popup_onboard_subtitle2_sub3.Split("\r\n"); return subtitelSplit.Length > 1 ? subtitelSplit[1] : string.Empty; } }

        public string CompleteOnboardStr => LocalizedString.GetString("popup_onboard_start_button");

        /// <summary>
        /// The service is looked up in the Ioc container on every access. GetService returns null
        /// when nothing is registered, which the null-conditional call in OnOnboardWindowOpened
        /// relies on.
        /// </summary>
        private IOnboardPipeService _onboardPipeService => Ioc.Default.GetService<IOnboardPipeService>();

        /// <summary>
        /// The toolkit generates a public Brand property with change notification from this field,
        /// and it is set once from ProductUtil when the object is created.
        /// </summary>
        [ObservableProperty]
        private Brand _brand = ProductUtil.GetBrandName();
        public OnboardViewModelV2()
        {
            // The messenger keeps only a weak reference to this recipient, so this registration
            // does not keep the view model alive.
            WeakReferenceMessenger.Default.Register<OnboardWindowOpened>(this, OnOnboardWindowOpened);
        }

        [RelayCommand]
        private void MoveToSecondPage()
        {
            // The target page is sent as the enum member's name, here "Page2", not as the enum
            // value.
            WeakReferenceMessenger.Default.Send(new OnboardNavigationMessage(OnboardPageType.Page2.ToString()));
        }

        [RelayCommand]
        private void CompleteOnboard()
        {
            WeakReferenceMessenger.Default.Send(new OnboardCompleteMessage());
        }

        /// <summary>
        /// Task.Run moves the pipe call off the thread that delivered the message, so that sender
        /// does not wait for the dialog to close.
        /// </summary>
        private void OnOnboardWindowOpened(object sender, OnboardWindowOpened e)
        {
            Task.Run(() =>
            {
                _onboardPipeService?.CloseOnboardDialog();
            });
        }

        private static string GetOnboardImagePage1Path()
        {
            // ZENDAVO is checked before NW, and anything else maps to "lw". The next line returns an
            // empty path unless one of the three brands matches.
            string brandName = ProductUtil.IsZENDAVO() ? "ncs" : ProductUtil.IsNW() ? "nw" : "lw";
            return ProductUtil.IsZENDAVO() || ProductUtil.IsNW() || ProductUtil.IsLW() ? $"/Resources/Images/{brandName}_onboard_page1.svg" : "";
        }
    }
}
