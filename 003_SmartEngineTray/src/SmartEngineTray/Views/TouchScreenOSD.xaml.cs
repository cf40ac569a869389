/*
 * Shows a full-screen, topmost overlay on the primary screen that plays the "lightStory"
 * storyboard once and closes when the play ends. A click on the image or any key press closes it
 * sooner.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Interop;

namespace SmartEngineTray.Views
{
    /// <summary>
    /// TouchScreenOSD.xaml 的交互逻辑
    /// </summary>
    public partial class TouchScreenOSD : Window
    {
        private Storyboard storyboard;
        private int index = 0;

        public TouchScreenOSD()
        {
            InitializeComponent();
            this.Loaded += TouchScreenOSD_Loaded;
        }

        private void TouchScreenOSD_Loaded(object sender, RoutedEventArgs e)
        {
            // HWND_TOPMOST places the window above non-topmost windows, and SWP_SHOWWINDOW shows
            // it at the primary screen's full size.
            SetWindowPos(new WindowInteropHelper(this).Handle, HWND_TOPMOST, 0, 0,
                System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height, SWP_SHOWWINDOW);
            this.storyboard = this.FindResource("lightStory") as Storyboard;
            this.storyboard?.Begin();
        }

        [DllImport("user32.dll")]
        private static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private const int SWP_SHOWWINDOW = 0x0040;

        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void lightitem_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            // The first finished play ends the overlay, because nothing here restarts the
            // storyboard.
            this.Close();
        }

        /// <summary>
        /// PreviewKeyDown tunnels from the window down, so it fires for a key press even when a
        /// child element would handle that key.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            this.Close();
        }
    }
}
