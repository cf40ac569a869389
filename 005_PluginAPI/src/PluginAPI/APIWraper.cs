using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace PluginAPI
{
    /// <summary>
    /// P/Invoke declarations for the native helper library and user32/kernel32, plus a helper that
    /// restyles WPF windows as popups.
    /// </summary>
    public class APIWraper
    {
        public const string WrapPlugin = "WrapPlugin.dll";

        /// <summary>
        /// Strings go to the helper as UTF-16 because of CharSet.Unicode. The helper exports are
        /// declared Cdecl, so the native build must use the same convention or the stack is
        /// unbalanced.
        /// </summary>
        [DllImport("WrapPlugin.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Initialize([In][MarshalAs(UnmanagedType.LPTStr)] string module);

        [DllImport("WrapPlugin.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsEvritraSignature([In][MarshalAs(UnmanagedType.LPTStr)] string strAppPath);

        /// <summary>
        /// The StringBuilder's capacity must be at least len, since the native side writes into
        /// that buffer.
        /// </summary>
        [DllImport("WrapPlugin.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetAppChannel(StringBuilder ret, int len);

        [DllImport("WrapPlugin.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetMemoryRatio();

        [DllImport("WrapPlugin.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetMachineType(StringBuilder buff, int buff_len);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetDllDirectory(string lpPathName);

        [DllImport("kernel32.dll")]
        public static extern int SetProcessWorkingSetSize(int hProcess, int dwMinimumWorkingSetSize,
            int dwMaximumWorkingSetSize);

        /// <summary>
        /// Callers that omit the file read this ini path. Win32 returns nDefault when the section
        /// or key is absent.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault,
            string lpFileName = @"C:\programdata\evritra\SmartEngine\config\config.ini");

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern int ChangeWindowMessageFilter(uint msg, uint flag);

        
        public struct POINT
        {
            public int x;
            public int y;
        }


        internal const uint WM_CLOSE_WIN = 0x00_00_47_51;





        [DllImport("user32.dll", SetLastError = true)]
        public static extern System.IntPtr FindWindow(string lpWindowClass, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern System.IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(System.IntPtr hWnd, int nIndex, System.IntPtr dwNewLong);

        [DllImport("user32.dll")]
        public static extern System.IntPtr GetWindowLong(System.IntPtr hWnd, int nIndex);



        /// <summary>
        /// Indexes for GetWindowLong/SetWindowLong. Each negative offset selects the style,
        /// extended style or another window field.
        /// </summary>
        public enum GetWindowLongFields : int
        {
            GWL_STYLE = (-16),
            GWL_EXSTYLE = (-20),
            GWLP_HINSTANCE = (-6),
            GWLP_HWNDPARENT = (-8),
            GWLP_USERDATA = (-21),
            GWLP_WNDPROC = (-4)
        }

        public const int GWL_HWNDPARENT = -8;


        /// <summary>
        /// Normal styles (WS_SYSMENU, WS_POPUP) and extended styles share this enum. Apply each
        /// only through its matching GWL index.
        /// </summary>
        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_SYSMENU = 0x00080000,
            /// <summary>
            /// unchecked is needed because 0x80000000 does not fit a positive Int32, so the value
            /// is negative as an int.
            /// </summary>
            WS_POPUP = unchecked((Int32)0x80000000),


            // Removes the window from the alt-tab list and application's top-left corner context menu,
            // and display individually on the taskbar if it was previously minimized.
            WS_EX_TOOLWINDOW = 0x00000080,
            // Places the window in the top left corner of the taskbar and forces the display of a sizable taskbar button representing the window
            // even if the window is owned.
            WS_EX_APPWINDOW = 0x00040000,
            WS_EX_NOACTIVATE = 0x08000000,

            WS_EX_NOPARENTNOTIFY = 0x00000004,
        }
 


        /// <summary>
        /// Postion Windows In Screen
        /// </summary>
        /// <param name="hwnd">Window Handle</param>
        /// <param name="lpRect">out Rect</param>
        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        public static extern int GetWindowRect(System.IntPtr hwnd, out RECT lpRect);

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// 获取整个屏幕句柄
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetDesktopWindow")]
        public static extern System.IntPtr GetDesktopWindow();

        /// <summary>
        /// 获取当前活动窗口句柄
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetForegroundWindow")]
        public static extern System.IntPtr GetForegroundWindow();

        /// <summary>
        /// 获取窗口标题
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetWindowText")]
        public static extern int GetWindowText(IntPtr handle, StringBuilder text, int MaxLen);

        /// <summary>
        /// 获取窗口类型
        /// </summary>
        [DllImport("User32.Dll")]
        public static extern void GetClassName(IntPtr hwnd, StringBuilder s, int nMaxCount);

        /// <summary>
        /// Points native DLL lookup at the parent of the app base folder. Trimming the trailing
        /// backslash first makes GetDirectoryName return the parent, e.g. C:\App\bin\ becomes
        /// C:\App.
        /// </summary>
        public static void SetParentDllDir()
        {
            SetDllDirectory(System.IO.Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory.Trim(new char[] { '\\' })));
        }

        #region setcapability
        /// <summary>
        /// Makes the window a popup tool window with no system menu, so it stays out of the taskbar
        /// and Alt+Tab. WindowInteropHelper.Handle is zero until the window's handle exists, so
        /// call this once it has been created.
        /// </summary>
        internal static void SetExPopupStyle(Window mainWindow)
        {
            WindowInteropHelper wdow = new WindowInteropHelper(mainWindow);
            // 添加WS_POPUP 样式，移除WS_SYSMENU样式
            int tmpstyle = (int)GetWindowLong(wdow.Handle, (int)APIWraper.GetWindowLongFields.GWL_STYLE);
            // WS_SYSMENU   = 0x80000 Specifies a window that has a window menu on its title bar. The WS_CAPTION style must also be specified.
            // WS_POPUP     = 0x80000000 , 已弹出的窗口
            tmpstyle &= ~(int)ExtendedWindowStyles.WS_SYSMENU;
            // Read-modify-write keeps every other style bit already on the window.
            tmpstyle |= (int)ExtendedWindowStyles.WS_POPUP;
            SetWindowLong(wdow.Handle, (int)APIWraper.GetWindowLongFields.GWL_STYLE, (System.IntPtr)tmpstyle);


            // 添加WS_EX_TOOLWINDOW样式,移除 WS_EX_APPWINDOW 样式
            int tmpstyleex = (int)GetWindowLong(wdow.Handle, (int)APIWraper.GetWindowLongFields.GWL_EXSTYLE);

            //WS_EX_TOOLWINDOW    Creates a tool window; that is, a window intended to be used for floating toolbars.
            //A tool window has a title bar that is shorter than a normal title bar,
            //and the window title is drawn using a smaller font. A tool window does not appear in the taskbar or
            //in the dialog that appears when the user presses ALT + TAB. If a tool window has a system menu,
            //its icon is not displayed on the title bar. However, you can display the system menu by right-clicking or by typing ALT + SPACE.

            //WS_EX_APPWINDOW     Forces a top-level window onto the taskbar when the window is visible.

            tmpstyleex &= ~(int)ExtendedWindowStyles.WS_EX_APPWINDOW;
            // The extended style lives at GWL_EXSTYLE, so it needs its own read and write.
            tmpstyleex |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW; //懸浮式的工具視窗， 不会出现在任务栏
            SetWindowLong(wdow.Handle, (int)APIWraper.GetWindowLongFields.GWL_EXSTYLE, (System.IntPtr)tmpstyleex);
        }
        #endregion
    }
}
