using System;
using System.Windows;

namespace SmartEngineTray.Views
{
    /// <summary>
    /// TrayMenu.xaml 的交互逻辑
    /// </summary>
    public partial class TrayMenu : Window
    {
        /// <summary>
        /// Points at the last menu constructed; each new instance replaces it.
        /// </summary>
        public static TrayMenu currentMenu;
        public TrayMenu()
        {
            InitializeComponent();
            currentMenu = this;
        }

        public void ShowCurrentMenu()
        {
            try
            {
                APIWraper.RECT rc = new APIWraper.RECT();
                APIWraper.GetWindowRect(APIWraper.GetDesktopWindow(), out rc);
                // Ratio of WPF units to desktop pixels, e.g. 1536 / 1920 = 0.8 at 125% scaling,
                // applied to the cursor position below.
                double scale = SystemParameters.PrimaryScreenWidth / (rc.Right - rc.Left);

                Point postion = SmartEngineTray.MousePostion.GetCursorPosition();

                // The bottom-right corner sits at the cursor, and clamping keeps Top and Left from
                // going negative.
                double posY = postion.Y * scale - Height;
                double posx = postion.X * scale - Width;
                Top = Math.Max(0, Math.Min(SystemParameters.PrimaryScreenHeight, posY));
                Left = Math.Max(0, Math.Min(SystemParameters.PrimaryScreenWidth, posx));
                Topmost = true;
                Show();
                Activate();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One quit dialog at a time: it is hidden when it loses focus and shown again on the next
        /// click, and a new one is made only after cancel closed it.
        /// </summary>
        private QuitMessage quitMessage;

        private void quit_Click(object sender, RoutedEventArgs e)
        {
            if (quitMessage == null)
            {
                quitMessage = new QuitMessage();
                quitMessage.Closed += (s, args) => quitMessage = null;
            }
            quitMessage.ShowMessage();
        }

        /// <summary>
        /// Hidden rather than closed so this instance can be shown again.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            Hide();
        }
    }
}
