/*
 * Shows a small topmost warning near the mouse cursor. On construction it also writes
 * RestoreSystemError into the local-machine GPU settings key. Clicking the text or releasing the
 * mouse on the grid sends a showHomeCmd request with a page argument to the server and closes the
 * window. Losing focus also closes it.
 */
using Microsoft.Win32;
using PluginAPI;
using SmartEngineTray.Helpers;
using System;
using System.Windows;
using System.Windows.Input;
using static SmartEngineTray.APIWraper;

namespace SmartEngineTray.Views.Windows
{
    /// <summary>
    /// WarnWindows.xaml 的交互逻辑
    /// </summary>
    public partial class WarnWindows : Window
    {
        public  WarnWindows()
        {   
            InitializeComponent();
            RECT rc = new RECT();
            GetWindowRect(GetDesktopWindow(), out rc);
            // Scales the cursor coordinates by the ratio of WPF's primary-screen width to the
            // desktop window's width. It then subtracts the window size so the bottom-right corner
            // sits at the cursor. For example, a ratio of 0.5 and cursor X 1800 give Left = 900 −
            // Width.
            double scale = SystemParameters.PrimaryScreenWidth / (rc.Right - rc.Left);
            Point postion = SmartEngineTray.MousePostion.GetCursorPosition();
            Top = postion.Y * scale - Height;
            Left = postion.X * scale - Width;
            Topmost = true;
            ClearGPUOverclockError();
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SendShowHomeCmd();
            Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private  void Window_Deactivated(object sender, EventArgs e)
        {
            try
            {
                // Any exception from Close is swallowed, such as the one raised when the window is
                // already closing.
                this.Close();
            }
            catch
            {
            }
        }
        private void ClearGPUOverclockError()
        {
            string subkey = @"SOFTWARE\Evritra\SmartEngine\ModuleSettings\GPU";
            RegeditHelper.SetLocalMachineRegValue64(subkey, "RestoreSystemError", "1", RegistryValueKind.DWord);
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SendShowHomeCmd();
            Close();
        }

        private void SendShowHomeCmd()
        {
            App.SendMsgToServer("showHomeCmd", "Page=F1003");
        }
    }
}
