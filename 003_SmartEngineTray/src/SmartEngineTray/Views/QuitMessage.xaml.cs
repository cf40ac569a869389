/*
 * Confirmation popup shown at the mouse cursor. Confirming removes the tray and exits the process,
 * cancelling closes the popup, and losing focus hides it once it has been shown.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Interop;
using System.Collections.Concurrent;
using System.Threading;

namespace SmartEngineTray.Views
{
    /// <summary>
    /// QuitMessage.xaml 的交互逻辑
    /// </summary>
    public partial class QuitMessage : Window
    {
        public bool isshowmessage = false;
        public QuitMessage()
        {
            InitializeComponent();
        }

        public void ShowMessage()
        {
            try
            {
                isshowmessage = true;
                APIWraper.RECT desktopRect = new APIWraper.RECT();
                APIWraper.GetWindowRect(APIWraper.GetDesktopWindow(), out desktopRect);
                // Scale from physical pixels to WPF units: primary screen width over desktop
                // window width.
                double scale= SystemParameters.PrimaryScreenWidth / (desktopRect.Right - desktopRect.Left);

                Point p = MousePostion.GetCursorPosition();
                double moveY = p.Y * scale - this.Height;
                double moveX = p.X * scale - this.Width;

                // Clamps the popup's corner to the range from 0 to the primary screen size. For
                // example, at scale 1 with Height 150, cursor Y 50 gives moveY -100, so Top
                // becomes 0.
                this.Top = Math.Max(0,Math.Min(SystemParameters.PrimaryScreenHeight,moveY));
                this.Left = Math.Max(0,Math.Min(SystemParameters.PrimaryScreenWidth,moveX));

                this.Show();              
                this.Activate();
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Only hides the popup, so the same instance can be shown again by ShowMessage.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if(isshowmessage)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// The confirm button is wired here. The steps run in order on the UI thread: hide, remove
        /// the tray, send "closeHome", then pause 300 ms. Only after that does the process end with
        /// exit code -1.
        /// </summary>
        private void sure_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                this.Hide();
                App.HideTray();
                App.SendMsgToServer("closeHome");
                System.Threading.Thread.Sleep(300);
            });
            Environment.Exit(-1);
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Close, unlike the hide on deactivation, ends this window instance.
            this.Close();
        }

        /// <summary>
        /// 鼠标左键点击拖动
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

    }
}
