/*
 * Shows a timed progress value rather than measured work. The constructor starts a dispatcher
 * timer that adds 1 to ProgressValue every 40 ms and stops at 100, which takes about 4 seconds.
 * CompleteProgress jumps straight to 100 and stops the timer early.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using StorageService.UICore.Common;

namespace StorageService.UICore.ViewModels
{
    public partial class ProgressViewModel : BaseViewModel
    {
        /// <summary>
        /// Ticks from a DispatcherTimer run on the dispatcher thread that created it, so
        /// ProgressValue changes are raised on that thread.
        /// </summary>
        DispatcherTimer _timer;
        [ObservableProperty]
        private int progressValue;
        public ProgressViewModel()
        {            
            _timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(40)
            };
            _timer.Tick += OnUpdateProgress;
            _timer.Start();
        }
        private void OnUpdateProgress(object sender, EventArgs e)
        {
            this.ProgressValue += 1;
            // The exact check for 100 works because each tick adds only 1. CompleteProgress also
            // stops the timer, so no further tick can push the value past 100.
            if (ProgressValue == 100)
            {
                _timer.Stop();
            }
        }

        public void CompleteProgress()
        {
            this.ProgressValue = 100;
            _timer.Stop();
        }
    }
}
