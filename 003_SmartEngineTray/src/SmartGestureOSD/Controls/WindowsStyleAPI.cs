/*
 * Wraps the Win32 window-long functions so a WPF window's style bits can be read and rewritten.
 * SetWindowLong picks the 32-bit or pointer-sized native entry point from IntPtr.Size, and it
 * turns a zero result with a nonzero last error into a Win32Exception. SetExPopupStyle uses it on
 * a window's handle. It turns the window into a popup without a system menu and into a tool window
 * kept off the taskbar, reading each style word before changing only the bits it needs.
 */
using System;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Interop;
using System.ComponentModel;


namespace SmartGestureOSD.Controls
{
    public class WindowsStyleAPI
    {
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int IntSetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);


        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);

        /// <summary>
        /// Negative indexes select window data such as the style words rather than offsets into
        /// extra window memory.
        /// </summary>
        public enum GetWindowLongFields
        {
            GWL_EXSTYLE = -20,
            GWLP_HINSTANCE = -6,
            GWLP_HWNDPARENT = -8,
            GWLP_USERDATA = -21,
            GWLP_WNDPROC = -4,
            GWL_STYLE = -16
        }

        [DllImport("user32.dll", EntryPoint = "GetWindow", SetLastError = true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, GetWindowType uCmd);
        public enum GetWindowType : uint
        {
            /// <summary>
            /// 返回内容与指定窗口的 Z-Order最高的同级窗口的句柄；
            /// 如果指定窗口是最高的顶级窗口，则返回 NULL；            
            /// </summary>
            GW_HWNDFIRST = 0,

            /// <summary>
            /// 返回内容与指定窗口的Z-Order最低的同级窗口的句柄；
            /// 如果指定窗口是最低的顶级窗口，则返回 NULL；            
            /// </summary>
            GW_HWNDLAST = 1,

            /// <summary>
            /// 指定 窗口的Z-Order低于 指定窗口的下一个同级窗口的句柄；
            /// 如果指定窗口是最低的窗口，则返回 NULL；             
            /// </summary>
            GW_HWNDNEXT = 2,

            /// <summary>
            /// 指定 窗口的Z-Order高于 指定窗口的下一个同级窗口的句柄；
            /// 如果指定窗口是最高的窗口，则返回 NULL；
            /// </summary>
            GW_HWNDPREV = 3,

            /// <summary>
            /// 返回内容与指定窗口的所有者窗口的句柄以上GW_HWNDFIRST和GW_HWNDNEXT可用于枚举具有共同所有者窗口的窗口。
            /// </summary>
            GW_OWNER = 4,

            /// <summary>
            /// 指定窗口顶部的第一个子窗口，如果无子窗口则返回 NULL；            
            /// 可用于枚举一个父窗口的所有子窗口，                
            /// 顺序从下向上（请参见上面的 GW_HWNDNEXT 定义）。            
            /// </summary>
            GW_CHILD = 5,

            /// <summary>
            /// 属于指定窗口的所有者的可见窗口的句柄
            /// 搜索采用GW_HWNDNEXT方式
            /// 如果函数成功，返回内容是一个窗口句柄。
            /// 如果指定窗口没有启动的弹出窗口，返回内容则是指定窗口的句柄。
            /// 如果失败，返回NULL
            /// </summary>
            GW_ENABLEDPOPUP = 6
        }


        /// <summary>
        /// WS_POPUP and WS_SYSMENU are ordinary styles for GWL_STYLE, listed beside the extended
        /// ones for GWL_EXSTYLE. The unchecked cast on WS_POPUP stores its top bit as a negative
        /// int.
        /// </summary>
        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_APPWINDOW = 0x40000,
            WS_EX_NOACTIVATE = 0x08000000,

            // 窗口A创建窗口B，如果在WS_EX_NOPARENTNOTIFY状态下
            // 点击窗口B，则父窗口不会收到任何影响
            // 如果没有使用这个参数，则窗口A会接收到一条 WM_PARENTNOTIFY
            WS_EX_NOPARENTNOTIFY = 0x00000004,


            // 使用 WS_EX_APPWINDOW 来强制一个顶级窗口到任务条
            // 如果隐藏窗口，你要先隐藏。调用ShowWindow就可以了，不要用SetWindowPos
            // 否则任务条中有新图标，但是不会自动将它移除
            WS_POPUP = unchecked((int)0x80000000L),
            WS_SYSMENU = 0x80000,
        }


        /// <summary>
        /// Returns the previous value. A previous value of zero is legitimate, so the last error is
        /// cleared first, and only a zero result paired with a nonzero error throws Win32Exception.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            // IntPtr.Size is 4 in a 32-bit process, where user32 exports only SetWindowLong and
            // the new value is cut to 32 bits. 64-bit processes call SetWindowLongPtr with the
            // full value.
            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                Int32 tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                // Read right after the call, before another interop call can overwrite the
                // thread's last error; SetLastError = true on the import makes it available.
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        /// <summary>
        /// Keeps the low 32 bits without overflow checks, e.g. 0x100000005 becomes 5 and 0xFFFFFFFF
        /// becomes -1.
        /// </summary>
        private static int IntPtrToInt32(IntPtr intPtr)
        {
            return unchecked((int)intPtr.ToInt64());
        }


        /// <summary>
        /// Needs an existing HWND, which is why WinGesture calls it from OnSourceInitialized;
        /// before that, WindowInteropHelper.Handle is zero.
        /// </summary>
        internal static void SetExPopupStyle(Window mainWindow)
        {
            var hwnd = new WindowInteropHelper(mainWindow).Handle;

            int style;

            // Each pass reads the current word and changes only its own bits: this one clears the
            // system menu and sets popup.
            style = (int)GetWindowLong(hwnd, (int)GetWindowLongFields.GWL_STYLE);
            style &= ~((int)ExtendedWindowStyles.WS_SYSMENU); // remove sys menu
            style |= (int)ExtendedWindowStyles.WS_POPUP;
            SetWindowLong(hwnd, (int)GetWindowLongFields.GWL_STYLE, (IntPtr)style);

            // Clearing the app-window bit and setting the tool-window bit keeps the window off the
            // taskbar.
            style = (int)GetWindowLong(hwnd, (int)GetWindowLongFields.GWL_EXSTYLE);
            style &= ~((int)ExtendedWindowStyles.WS_EX_APPWINDOW); // task bar
            style |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW; // tool window
            SetWindowLong(hwnd, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)style);
        }
    }
}
