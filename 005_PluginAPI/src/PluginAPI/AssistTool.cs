/*
 * WPF window helpers. One picks a size factor from the window's DPI and the primary screen's pixel
 * count. The other centres a window in the work area. Both read display settings at call time.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace PluginAPI
{
    public class AssistTool
    {
        private const Int32 DpiPercent = 96;

        /// <summary>
        /// Looks up the smaller DPI scale against five pixel-count bands. In the first four bands a
        /// scale below 1.25 keeps the default 1.0, and the last band always returns 0.7. Worked
        /// case: 1920×1080 at 144 DPI gives dpix 1.5 and 2,073,600 pixels, which falls in the
        /// fourth band and returns 0.8.
        /// </summary>
        public static double GetScaleValue(Window windows)
        {
            var graphics = Graphics.FromHwnd(new WindowInteropHelper(windows).Handle);
            // Dividing by 96, the 100% DPI, turns DPI into a scale factor: 144 DPI gives 1.5.
            double dpix = graphics.DpiX / DpiPercent;
            double dpiy = graphics.DpiY / DpiPercent;
            graphics.Dispose();
            LogHelper.WriteLog(string.Format("缩放比 dpix: {0}  dpiy: {1}", dpix, dpiy));

            dpix = Math.Min(dpix, dpiy);

            var size = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size;
            // This is the primary screen's pixel count, not that of the monitor the window is on;
            // 1920×1080 gives 2,073,600.
            double sc = size.Height * size.Width;

            double rate = 1.0d;
            //屏幕分辨率比例 >= 2560*1440
            if (sc >= 8.2944E+06)
            {
                // In this band the first test is a separate if. A scale of 3 or more sets 0.7 and
                // no later branch matches. Exactly 2.5 gets 0.75 because the next test includes
                // 2.5.
                if (dpix >= 3)
                {
                    rate = 0.7;
                }

                if (dpix >= 2.5 && dpix < 3)
                {
                    rate = 0.75;
                }
                else if (dpix <= 2.5 && dpix > 2.25)
                {
                    rate = 0.8;
                }
                else if (dpix <= 2.25 && dpix > 2)
                {
                    rate = 0.85;
                }
                else if (dpix <= 2 && dpix >= 1.25)
                {
                    rate = 0.8;
                }
            }
            //2133*1200 <  屏幕分辨率比例 < 2560*1440
            else if (sc > 5.4144E+06 && sc < 8.2944E+06)
            {
                if (dpix >= 3)
                {
                    rate = 0.7;
                }
                else if (dpix < 3 && dpix > 2.5)
                {
                    rate = 0.75;
                }
                else if (dpix <= 2.5 && dpix > 2)
                {
                    rate = 0.85;
                }
                else if (dpix <= 2 && dpix >= 1.25)
                {
                    rate = 0.8;
                }
            }
            //1366*768 < 屏幕分辨率比例 <= 2133*1200
            else if (sc <= 5.4144E+06 && sc > 2.0736E+06)
            {
                if (dpix > 2.5)
                {
                    rate = 0.75;
                }
                else if (dpix <= 2.5 && dpix >= 2)
                {
                    rate = 0.8;
                }
                else if (dpix < 2 && dpix >= 1.75)
                {
                    rate = 0.85;
                }
                else if (dpix >= 1.25)
                {
                    rate = 0.95;
                }
            }
            //1280*720 < 屏幕分辨率比例 <= 1366*768
            else if (sc <= 2.0736E+06 && sc > 983040)
            {
                if (dpix >= 3)
                {
                    rate = 0.7;
                }
                else if (dpix < 3 && dpix > 2.5)
                {
                    rate = 0.75;
                }
                else if (dpix <= 2.5 && dpix > 2)
                {
                    rate = 0.85;
                }
                else if (dpix <= 2 && dpix >= 1.25)
                {
                    rate = 0.8;
                }
            }
            //屏幕分辨率比例 <= 1280*720
            else
            {
                rate = 0.7;
            }

            return rate;
        }

        /// <summary>
        /// Centres the window in the primary screen's work area.
        /// </summary>
        public static void SetWindowLocationInScreen(Window parentWindow)
        {
            var workArea = SystemParameters.WorkArea;
            // ActualWidth and ActualHeight are zero until layout has run; before that, the
            // window's top-left corner, not its centre, lands at the middle of the work area.
            parentWindow.Left = workArea.Left + (workArea.Width - parentWindow.ActualWidth) / 2;
            parentWindow.Top = workArea.Top + (workArea.Height - parentWindow.ActualHeight) / 2;
        }
    }
}
