/*
 * Hides a TextBox's selection highlight while the hosting window's IME is in Hangul mode. On each
 * text change it reads the IME mode of the window and sets SelectionOpacity to 0 for Hangul or
 * HangulFull, and to 1 for any other mode. Any key press or mouse press on the box sets the
 * opacity back to 1, so the highlight returns as soon as the user acts on the box again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Xaml.Behaviors;
using ImeContext = System.Windows.Forms.ImeContext;
using ImeMode = System.Windows.Forms.ImeMode;
using MessageBox = System.Windows.MessageBox;

namespace StorageService.DalsaNix.Behaviors
{
    /// <summary>
    /// Tb 에서 한글 입력 시 선택 색상 비 활성화
    /// </summary>
    public class TextBoxSelectionColorBehaivor : Behavior<TextBox>
    {
        /// <summary>
        /// Cached native handle of the hosting window; 0 means it has not been fetched yet.
        /// </summary>
        private nint handle = 0;

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;

            this.AssociatedObject.TextChanged += AssociatedObject_TextChanged;

            this.AssociatedObject.PreviewMouseDown += AssociatedObject_PreviewMouseDown;
        }

        private void AssociatedObject_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not TextBox tb)
                return;

            tb.SelectionOpacity = 1;
        }

        private void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is not TextBox tb)
                return;

            // The handle is looked up once and then reused. If the window has no native handle
            // yet, the helper returns 0, so the lookup simply runs again on the next text change.
            if (handle == 0)
            {
                var window = Window.GetWindow(tb);
                // A TextBox that is not inside a window keeps its current opacity.
                if (window == null)
                    return;

                handle = new WindowInteropHelper(window).Handle;
            }

            var mode = ImeContext.GetImeMode(handle);

            // Both Hangul modes hide the selection; every other mode, including Disable or
            // NoControl, shows it.
            if (mode == ImeMode.Hangul || mode == ImeMode.HangulFull)
            {
                tb.SelectionOpacity = 0;
            }
            else
            {
                tb.SelectionOpacity = 1;
            }
        }

        /// <summary>
        /// 선택된 알파값을 복구한다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox tb)
                return;

            tb.SelectionOpacity = 1;
        }
    }
}
