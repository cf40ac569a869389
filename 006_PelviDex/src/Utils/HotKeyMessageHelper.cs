using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PelviDex.Utils
{
    /// <summary>
    /// Sends a player its pause/play key.
    /// </summary>
    public class HotKeyMessageHelper
    {
        private const uint WM_KEYDOWN = 0x0100;
        private const uint WM_KEYUP = 0x0101;
        private const byte VK_SPACE = 0x20;
        private const byte VK_CONTROL = 0x11;
        private const byte VK_P = 0x50;
        private const uint KEYEVENTF_KEYUP = 0x2;

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        /// <summary>
        /// Posts Space to the window's queue.
        /// </summary>
        public static void PostHotKeyMessageSpace(IntPtr hwnd)
        {
            PostMessage(hwnd, WM_KEYDOWN, (IntPtr)VK_SPACE, IntPtr.Zero);
            PostMessage(hwnd, WM_KEYUP, (IntPtr)VK_SPACE, IntPtr.Zero);
        }

        /// <summary>
        /// Posts Ctrl+P to the window's queue.
        /// </summary>
        public static void PostHotKeyMessageCtrlP(IntPtr hwnd)
        {
            PostMessage(hwnd, WM_KEYDOWN, (IntPtr)VK_CONTROL, IntPtr.Zero);
            PostMessage(hwnd, WM_KEYDOWN, (IntPtr)VK_P, IntPtr.Zero);
            PostMessage(hwnd, WM_KEYUP, (IntPtr)VK_P, IntPtr.Zero);
            PostMessage(hwnd, WM_KEYUP, (IntPtr)VK_CONTROL, IntPtr.Zero);
        }

        /// <summary>
        /// Types Ctrl+P as keyboard input, which goes to the foreground window: hwnd once
        /// SetFocusActiveWindowProcess has activated it.
        /// </summary>
        public static void PostHotKeyMessageCtrlP1(IntPtr hwnd)
        {
            keybd_event(VK_CONTROL, 0, 0, UIntPtr.Zero);
            keybd_event(VK_P, 0, 0, UIntPtr.Zero);
            keybd_event(VK_P, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }

        /// <summary>
        /// Runs the command line with no window; true when it started.
        /// </summary>
        public static bool SendCmdCommand(string command)
        {
            var startInfo = new ProcessStartInfo("cmd.exe", "/c " + command)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
            };
            return Process.Start(startInfo) != null;
        }
    }
}
