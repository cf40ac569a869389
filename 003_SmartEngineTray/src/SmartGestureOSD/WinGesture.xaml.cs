/*
 * Shows a level bar on a singleton overlay window covering the work area when a "ges_light"
 * message arrives, and fades it out later. MessageProc extracts the value and calls ValueShow.
 * ValueShow clamps it, shows the window without activating it, readies and fills the horizontal
 * bar on Windows 11 or the VTrack bar otherwise, and restarts a countdown. A 200 ms
 * DispatcherTimer counts down, then a 400 ms opacity storyboard runs, and its completion collapses
 * the bar, restores its opacity and hides the window. A new value arriving during the countdown or
 * the fade restarts the countdown and stops the fade.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;


using System.Windows.Media.Animation;
using System.Windows.Threading;
using SmartGestureOSD.Controls;

using System.Timers;

using System.Windows.Interop;


using Microsoft.Win32;

using PluginAPI;

namespace SmartGestureOSD
{
    /// <summary>
    /// WinGesture.xaml 的交互逻辑
    /// </summary>
    public partial class WinGesture : Window
    {
        /// <summary>
        /// Set in Window_Loaded; before that, MessageProc drops messages and Quit does nothing.
        /// </summary>
        private bool ready = false;

        private DispatcherTimer dispTimer;
        /// <summary>
        /// Remaining display time in ms. Each 200 ms tick subtracts 200, so 1500 reaches -100 on
        /// the eighth tick, about 1.6 s after the last update, and then the fade starts.
        /// </summary>
        private const int DISP_TIME = 1500;
        private int dispTimer_Total = DISP_TIME;

        private bool animation_running = false;
        private Storyboard story;

        private DateTime dtLastUpdte = DateTime.MinValue;

        private static WinGesture _instance = null;
        private static object instanceLock = new object();
        private bool isshow = false;
        /// <summary>
        /// Stays false unless MarkSureShow sets it. It picks which bar ValueShow fills and which
        /// one the fade storyboard targets.
        /// </summary>
        private bool isWin11 = false;

        protected WinGesture()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The Show here raises Window_Loaded, which sets ready and hides the window again, so
        /// messages are accepted only after some Show has run. Windows 11 is detected first, so the
        /// bar choice is fixed before any value arrives.
        /// </summary>
        public void MarkSureShow()
        {
            if (!isshow)
            {
                isWin11 = IsWindows11();
                LogHelper.WriteLog($"==== is win11 {isWin11}");
                Show();
            }
        }

        /// <summary>
        /// Clamps to 0..100, e.g. 130 becomes 100 and -5 becomes 0, keeping VTrack heights and the
        /// horizontal width in range.
        /// </summary>
        public void ValueShow(int val)
        {
            val = Math.Min(Math.Max(0, val), 100);
            ShowActivated = false;

            Show();

            //重新刷新为最顶层
            if ((DateTime.Now - dtLastUpdte).TotalSeconds > 0.8)
            {
                // Runs only when more than 0.8 s have passed since the previous update, e.g. a
                // value 0.3 s after the last one skips it. Toggling Topmost off and on makes the
                // window take the top of the topmost order again.
                Topmost = false;
                Topmost = true;
            }
            dtLastUpdte = DateTime.Now;


            // Stopping a fade in progress reverts the bar's opacity to its unanimated value, so
            // the new value is shown undimmed.
            if (Animation_IsRunning())
            {
                Animation_Stop();
            }

            //准备动画对象
            Animatable_Ready();

            //设置数据
            Animatable_SetVal(val);

            //延迟计时开始
            timer_reset(ref dispTimer, DISP_TIME);
        }

        private void Animatable_SetVal(int val)
        {
            if (isWin11)
            {
                SetHValue(val);
            }
            else
            {
                grdbright_track.Value = val;
            }
        }

        private void Animatable_Ready()
        {
            if (isWin11)
            {
                if (grdbrightH.Visibility == Visibility.Collapsed)
                {
                    grdbrightH.BeginAnimation(UIElement.OpacityProperty, null);
                    grdbrightH.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (grdbright.Visibility == Visibility.Collapsed)
                {
                    grdbright.BeginAnimation(UIElement.OpacityProperty, null);
                    grdbright.Visibility = Visibility.Visible;
                }
            }
        }

        private void SetHValue(int val)
        {
            grdbright_trackH2.Width = bgborder.Width * (val / 100.0);
        }
        /// <summary>
        /// Double-checked locking creates one window. Since a WPF window belongs to the dispatcher
        /// of the thread that creates it, the first call decides that thread.
        /// </summary>
        public static WinGesture GetInstance()
        {
            if (_instance == null)
            {
                lock (instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new WinGesture();
                    }
                }
            }
            return _instance;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowsStyleAPI.SetExPopupStyle(this);
            HwndSource hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            hwndSource.AddHook(WpfHandleWindowMsg);
        }
        /// <summary>
        /// Marks message 274 with wParam 61472 as handled so WPF's default processing skips it; all
        /// other messages pass through, and zero is returned either way.
        /// </summary>
        public IntPtr WpfHandleWindowMsg(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 274:
                    switch (wParam.ToInt32())
                    {
                        case 61472:
                            handled = true;
                            break;
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadWindowSize();
            ready = true;
            Hide();
        }

        private void ReloadWindowSize()
        {
            Left = 0;
            Top = 0;

            Width = SystemParameters.WorkArea.Width;
            Height = SystemParameters.WorkArea.Height;
        }

        /// <summary>
        /// For "ges_light" the value is Identiy, unless Messageproto has bytes, which are read as a
        /// UTF-8 decimal string, e.g. the bytes of "75" give 75. Text that int.Parse rejects throws
        /// to the caller. Other categories, and any message before ready, are ignored.
        /// </summary>
        public void MessageProc(PCMMessage msg)
        {
            if (!ready) { return; }

            if (msg.Msgcategory == "ges_light")
            {
                int val = msg.Identiy;
                if (msg.Messageproto.Length != 0)
                {
                    val = int.Parse(Encoding.UTF8.GetString(msg.Messageproto));
                }
                ValueShow(val);
            }
        }

        /// <summary>
        /// Builds the 200 ms timer on first use and resets the remaining time to v. A timer that is
        /// already running keeps its phase, so the first tick after a reset can come in under 200
        /// ms.
        /// </summary>
        private void timer_reset(ref System.Windows.Threading.DispatcherTimer dispTimer, int v)
        {
            if (dispTimer == null)
            {
                dispTimer = new DispatcherTimer();
                dispTimer.Interval = TimeSpan.FromMilliseconds(200.0);
                dispTimer.Tick += DispTimer_Tick;
            }
            dispTimer_Total = v;

            if (!dispTimer.IsEnabled)
            {
                dispTimer.Start();
            }
        }

        /// <summary>
        /// The timer stops before the fade starts so no further ticks restart it; a ValueShow
        /// before the count reaches zero resets dispTimer_Total and delays the fade.
        /// </summary>
        private void DispTimer_Tick(object sender, EventArgs e)
        {
            dispTimer_Total -= 200;
            if (dispTimer_Total <= 0)
            {
                dispTimer.Stop();


                Animation_Begin();
            }
        }


        private bool Animation_IsRunning()
        {
            return animation_running;
        }

        /// <summary>
        /// The storyboard is built on the first fade, targeting the bar that isWin11 selects at
        /// that moment, and is reused afterwards; Animation_Completed collapses that bar and hides
        /// the window.
        /// </summary>
        private void Animation_Begin()
        {
            if (story == null)
            {
                if (isWin11)
                {
                    DoubleAnimation da = new DoubleAnimation();
                    da.From = 1;
                    da.To = 0;
                    da.Duration = new Duration(TimeSpan.FromMilliseconds(400.0));
                    story = new Storyboard();
                    story.Completed += Animation_Completed;
                    story.Children.Add(da);
                    Storyboard.SetTarget(da, grdbrightH);
                    Storyboard.SetTargetProperty(da, new PropertyPath(UIElement.OpacityProperty));
                }
                else
                {
                    DoubleAnimation da = new DoubleAnimation();
                    da.From = 1;
                    da.To = 0;
                    da.Duration = new Duration(TimeSpan.FromMilliseconds(400.0));
                    story = new Storyboard();
                    story.Completed += Animation_Completed;
                    story.Children.Add(da);
                    Storyboard.SetTarget(da, grdbright);
                    Storyboard.SetTargetProperty(da, new PropertyPath(UIElement.OpacityProperty));
                }

            }

            //执行动画
            story.Begin();
            animation_running = true;
        }

        private void Animation_Completed(object sender, EventArgs e)
        {
            if (isWin11)
            {
                this.grdbrightH.Visibility = Visibility.Collapsed;
                this.grdbrightH.Opacity = 1;
            }
            else
            {
                this.grdbright.Visibility = Visibility.Collapsed;
                this.grdbright.Opacity = 1;
            }
            animation_running = false;
            Hide();
        }
        /// <summary>
        /// Stopping the storyboard removes its effect on Opacity, so the bar is drawn at its
        /// unanimated opacity again.
        /// </summary>
        private void Animation_Stop()
        {
            if (story != null)
            {
                story.Stop();
            }
            animation_running = false;
        }

        public void Quit()
        {
            try
            {
                if (!ready) { return; }

                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Treats a CurrentBuild of 22000 or more as Windows 11, e.g. 22621 gives true and 19045
        /// false. A missing key or value, or a non-numeric string, throws inside the try and leaves
        /// the result false.
        /// </summary>
        public static bool IsWindows11()
        {
            bool result = false;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
                {
                    result = int.Parse((string)key.GetValue("CurrentBuild")) >= 22000;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return result;
        }
    }



}
