/*
 * Shows a full-screen, topmost overlay that plays the "lightStory" storyboard three times and then
 * closes. Loaded starts the first play. Each time a play ends, Storyboard_Completed counts it in
 * index and either restarts the storyboard or closes the window. A click on the image or a key
 * press closes the overlay sooner.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Threading.Tasks;

namespace SmartEngineTray.Views
{
    /// <summary>
    /// 【触控板】手势操作OSD
    /// </summary>
    public partial class TouchPadOSD : Window
    {
        private Storyboard storyboard;
        private int index = 0;

        public TouchPadOSD()
        {
            InitializeComponent();
            this.Loaded += TouchPadOSD_Loaded;
        }

        private void TouchPadOSD_Loaded(object sender, RoutedEventArgs e)
        {
            // HWND_TOPMOST lifts the window above non-topmost windows, and the primary screen's
            // bounds size it to cover that screen.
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
            // Shows the animated element's height as a whole number. Convert.ToInt32 rounds halves
            // to even, so a height of 42.5 shows 42.
            volumenum.Text = Convert.ToInt32(lightitem.Height).ToString();
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            this.storyboard?.Stop();
            new Task(() =>
            {
                this.index++;
                // Begin and Close must run on the UI thread, so the follow-up goes through the
                // dispatcher. Trace: play 1 starts in Loaded; the first two completions set index
                // to 1 and 2 and restart the storyboard; the third sets it to 3 and closes the
                // window.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (this.index < 3)
                    {
                        this.storyboard.Begin();
                    }
                    else
                    {
                        this.index = 0;
                        this.storyboard.Stop();
                        this.Close();
                    }
                }));
            }).Start();
        }

        private void Grid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            this.Close();
        }
    }
}
