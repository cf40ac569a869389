using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Interop;
using System.Collections.Concurrent;

namespace SmartEngineTray.Views
{
    /// <summary>
    /// LFHMessage.xaml 的交互逻辑
    /// </summary>
    public partial class LFHMessage : Window
    {
        public bool isshowmessage = false;
        public LFHMessage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// scale converts cursor pixels to WPF units by comparing the primary screen width with
        /// the desktop window width. For example, 1536 / 1920 = 0.8, so a cursor at X 1000 maps to 800.
        /// The popup's bottom-right corner lands on the cursor. Any exception is swallowed and the
        /// popup stays hidden.
        /// </summary>
        public void ShowMessage()
        {
            try
            {
                isshowmessage = true;
                APIWraper.RECT desktopRect = new APIWraper.RECT();
                APIWraper.GetWindowRect(APIWraper.GetDesktopWindow(), out desktopRect);
                double scale= SystemParameters.PrimaryScreenWidth / (desktopRect.Right - desktopRect.Left);

                Point p = MousePostion.GetCursorPosition();
                this.Top = p.Y*scale - this.Height;
                this.Left = p.X*scale - this.Width;

                this.Show();              
                this.Activate();
            }
            catch(Exception)
            {

            }

        }

        /// <summary>
        /// Losing focus hides the popup only while the shown flag is set. Cancel clears that flag.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if(isshowmessage)
            {
                this.Hide();
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        { 
            isshowmessage = false;
            this.Hide();
        }
        /// <summary>
        /// 鼠标左键点击拖动
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

    }
}
