/*
 * Window that ignores Alt+Space and Alt+F4, and hands its native handle to WindowStyleHelper once
 * that handle exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
namespace CppCLRWrap
{
    public class TipWindow : Window
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Under Alt, WPF reports the key as Key.System and puts the real key in SystemKey, and
            // Modifiers must be exactly Alt.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
            {
                e.Handled = true;
            } //屏蔽了上下文菜单
            else if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }

        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            HwndSource hwnd = PresentationSource.FromVisual(this) as HwndSource;
            if (hwnd != null)
            {
                unsafe
                {
                    WindowStyleHelper.SetExToolStyle((void*)hwnd.Handle); //设置窗口扩展属性不显示任何任务栏范围窗口
                    WindowStyleHelper.SetNullparent((void*)hwnd.Handle);
                }
            }
        }
    }
}
