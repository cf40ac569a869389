using System;
using PluginAPI;

namespace CppCLRWrap
{
    /// <summary>
    /// Window style helpers that were native functions of the C++/CLI wrapper, over PluginAPI's
    /// user32 declarations.
    /// </summary>
    public static unsafe class WindowStyleHelper
    {
        /// <summary>
        /// 设置窗口扩展属性不显示任何任务栏范围窗口: adds WS_EX_TOOLWINDOW and removes
        /// WS_EX_APPWINDOW.
        /// </summary>
        public static void SetExToolStyle(void* hwnd)
        {
            var handle = new IntPtr(hwnd);
            int exStyle = (int)APIWraper.GetWindowLong(handle, (int)APIWraper.GetWindowLongFields.GWL_EXSTYLE);
            exStyle &= ~(int)APIWraper.ExtendedWindowStyles.WS_EX_APPWINDOW;
            exStyle |= (int)APIWraper.ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            APIWraper.SetWindowLong(handle, (int)APIWraper.GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);
        }

        /// <summary>
        /// Clears the window's parent (owner).
        /// </summary>
        public static void SetNullparent(void* hwnd)
        {
            APIWraper.SetWindowLong(new IntPtr(hwnd), APIWraper.GWL_HWNDPARENT, IntPtr.Zero);
        }
    }
}
