/*
 * Shows a scaled splash window whose storyboards run in stages. A background task polls until the
 * named mutex "SmartAssist" exists, and another process can also end the wait with a "stop"
 * WM_COPYDATA message. Either signal goes through LaunchingViewClose, which sets isLoadedUI on the
 * UI thread. Each storyboard's completion handler then either starts the next stage or jumps to
 * exitStory3, whose completion clears IsShow and closes the window. StoryUI records the running
 * stage so that a late signal can still start the exit.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace SmartEngineTray.Views
{
    /// <summary>
    /// LaunchingView.xaml 的交互逻辑
    /// </summary>
    public partial class LaunchingView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Offsets exposed through the Move* properties, set once in the constructor from the
        /// scaled window size.
        /// </summary>
        private double _moveIconXPoint;
        private double _moveIconYPoint;
        private double _moveTitleXPoint;
        private double _moveTitleYPoint;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged so that bindings on DataContext, which the constructor sets to
        /// the window itself, read the new value.
        /// </summary>
        protected internal virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public double MoveIconXPoint
        {
            get { return _moveIconXPoint; }
            set { _moveIconXPoint = value; OnPropertyChanged("MoveIconXPoint"); }
        }

        public double MoveIconYPoint
        {
            get { return _moveIconYPoint; }
            set { _moveIconYPoint = value; OnPropertyChanged("MoveIconYPoint"); }
        }


        public double MoveTitleXPoint
        {
            get { return _moveTitleXPoint; }
            set { _moveTitleXPoint = value; OnPropertyChanged("MoveTitleXPoint"); }
        }

        public double MoveTitleYPoint
        {
            get { return _moveTitleYPoint; }
            set { _moveTitleYPoint = value; OnPropertyChanged("MoveTitleYPoint"); }
        }

        private static LaunchingView win_animation;

        public static LaunchingView WinAnimation
        {
            get { return win_animation; }
            set { win_animation = value; }
        }

        /// <summary>
        /// True from construction until the final exit storyboard completes and the window closes;
        /// read through IsShow.
        /// </summary>
        private bool m_is_show;

        /// <summary>
        /// 启动界面是否显示
        /// </summary>
        public bool IsShow
        {
            get { return m_is_show;}
        }
        
        private Storyboard zoomStory;
        private Storyboard rotateStory;
        private Storyboard exitStory1;
        private Storyboard exitStory2;
        private Storyboard exitStory3;
        private bool isLoadedUI;

        private Task t_task;

        /// <summary>
        /// Stage marker: 1 rotate, 2 zoom, 3 exitStory1, 4 exitStory2, 5 exitStory3. Only the value
        /// 4 matters to LaunchingViewClose, because this class has no completion handler for
        /// exitStory2.
        /// </summary>
        private int StoryUI = 1;

        public LaunchingView()
        {
            InitializeComponent();

            exitStory1 = this.FindResource("ExitStory1") as Storyboard;
            exitStory2 = this.FindResource("ExitStory2") as Storyboard;
            exitStory3 = this.FindResource("ExitStory3") as Storyboard;
            zoomStory = this.FindResource("ZoomStory") as Storyboard;
            rotateStory = this.FindResource("RotateStory") as Storyboard;
            this.DataContext = this;

			// Multiplies the XAML size by the factor from AssistTool.GetScaleValue and pins
			// MinWidth and MinHeight to the result, so the window cannot shrink below the scaled
			// size.
			double scale = PluginAPI.AssistTool.GetScaleValue(this);
            double width = this.Width * scale;
            double height = this.Height * scale;
            this.MinWidth = this.Width * scale;
            this.MinHeight = this.Height * scale;
            this.Width = this.MinWidth;
            this.Height = this.MinHeight;

            // Negative half-size offsets, with the title shifted 96 units right. For a scaled
            // width of 400 and height of 300, title X = -(200 - 96) = -104 and Y = -150, while
            // icon X = -200 and Y = -150.
            MoveTitleXPoint = ((width / 2.0 - 96) * -1);
            MoveTitleYPoint = ((height / 2.0 - 0.0) * -1);

            MoveIconXPoint = ((width / 2.0 - 0.0) * -1);
            MoveIconYPoint = ((height / 2.0 - 0.0) * -1);

            this.m_is_show = true;

            this.Loaded += LaunchingView_Loaded;
        }

        private void LaunchingView_Loaded(object sender,RoutedEventArgs e)
        {
            rotateStory.Begin();

            // Every 2 s this creates the named mutex "SmartAssist", checks whether this call
            // created it and releases it at once, so the tray never holds the name. The loop only
            // ends once the name already exists. If it never appears, only a "stop" WM_COPYDATA
            // message can close the splash.
            t_task = new Task(() =>
            {
                // SmartEngine版本服务启动要大于2s
                bool created = false ;
                 do
                {
                    Thread.Sleep(2000);
                     new Mutex(true, "SmartAssist", out created).Dispose();
                } while (created);

                // Runs on the task's thread, which is why LaunchingViewClose goes through the
                // dispatcher.
                LaunchingViewClose();
            });
            t_task.Start();
        }
        
        /// <summary>
        /// Callable from any thread because it uses Dispatcher.Invoke. In stage 4 nothing else
        /// would start the exit, so exitStory3 begins here. In earlier stages the next completion
        /// handler sees isLoadedUI and starts it.
        /// </summary>
        public void LaunchingViewClose()
        {
            this.Dispatcher.Invoke(() =>
            {
                isLoadedUI = true;


                if (StoryUI == 4)
                {
                	exitStory3.Begin();
                }
            });

        }
        
        /// <summary>
        /// Each completion handler checks isLoadedUI first. Once it is set, the chain skips
        /// straight to exitStory3 (stage 5); otherwise it moves on, here from rotate to zoom.
        /// </summary>
        private void RotateStory_Storyboard_Completed(object sender, EventArgs e)
        {
            if (isLoadedUI)
            {
                StoryUI = 5;
        		exitStory3.Begin();
            }
            else
            {
                StoryUI = 2;
        		zoomStory.Begin();            
            }
        }
        
        private void ZoomStory_Storyboard_Completed(object sender, EventArgs e)
        {
            if (isLoadedUI)
            {
		        StoryUI = 5;
				exitStory3.Begin();
            }
            else
            {
		        StoryUI = 3;
				exitStory1.Begin();
            }
            // The rotating image is hidden after the zoom stage, whichever branch ran.
            RotateImg.Visibility = System.Windows.Visibility.Collapsed;
        }
        
        private void ExitStory1_Storyboard_Completed(object sender, EventArgs e)
        {
            if (isLoadedUI)
            {
		        StoryUI = 5;
				exitStory3.Begin();
            }
            else
            {
		       	StoryUI = 4;
		        exitStory2.Begin();
            }
        }
        
        /// <summary>
        /// End of every path: logs, clears IsShow and closes the window.
        /// </summary>
        private void ExitStory3_Storyboard_Completed(object sender, EventArgs e)
        {
            PluginAPI.LogHelper.WriteLog("ExitStory3_Storyboard_Completed");
            m_is_show = false;
            Close();
        }

        /// <summary>
        /// Re-places the window through AssistTool.SetWindowLocationInScreen each time the grid's
        /// size changes.
        /// </summary>
        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
			PluginAPI.AssistTool.SetWindowLocationInScreen(this);
        }

		#region 处理来自其他进程发来的消息
		/// <summary>
		/// The window handle exists only from this point, so the message hook is attached here.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			HwndSource hWndSource = PresentationSource.FromVisual(this) as HwndSource;
			if (hWndSource != null)
			{
				hWndSource.AddHook(new HwndSourceHook(WndProc));
			}
		}
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// 0x004A is WM_COPYDATA. The payload's lpData is compared with "stop", and any other
			// content is ignored.
			if (msg == 0x004A)
			{
				COPYDATASTRUCT cDataInCurrentProcess = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));

				if(cDataInCurrentProcess.lpData == "stop")
				{
					this.Dispatcher.Invoke(() =>
					{
						LaunchingViewClose();
					});
				}
			}
			// handled is never set, so every message, including "stop", still goes on to the
			// window's normal processing.
			return hwnd;
		}
		#endregion
    }
}
