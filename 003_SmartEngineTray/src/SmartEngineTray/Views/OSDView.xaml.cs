/*
 * Shows a short notification window at a chosen screen position, with a title, text and image.
 * ShowInOSD places the window through SetPostion and reports known commands through SendBigData,
 * then takes one of two paths. Commands starting with "sr_" are handed to the srOsdView control.
 * All other commands run this window's own storyboards: fade-in, then spread-wings when wings are
 * requested, then fade-out, whose completion hides the window. IsShowWing is shared state:
 * SetPostion uses it to lay out the wing column, and the fade-in handler uses it to decide whether
 * the wing stage runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using SmartEngineTray.Views.Controls;
using SmartGestureOSD.Controls;

namespace SmartEngineTray.Views
{
    /// <summary>
    /// Interaction logic for OSDView.xaml
    /// </summary>
    public partial class OSDView : Window
    {
        #region Private members
        private string srOsdCmd;
        private Storyboard fadeIn;
        private Storyboard fadeOut;
        private Storyboard spreadwings;
        private bool IsShowWing;
 
        #region 
 
        /// <summary>
        /// Offsets from the primary screen edges used by SetPostion. OFFIST_RIGHT is also the width
        /// given to the wing column, and OFFIST_CENTER_H works out to 170.
        /// </summary>
        private const double OFFIST_LEFT = 0;
        private const double OFFIST_TOP = 50;
        private const double OFFIST_RIGHT = 300;
        private const double OFFIST_BOTTOM = 185;
        private const double OFFIST_CENTER_H = 425.0 / 2.5;
        private const double OFFIST_CENTER_V = 70;

        #endregion
        #endregion
 
        #region DependencyProperty
        /// <summary>
        /// Bound image and text of the notification. OSDText defaults to the same text that
        /// ShowInOSD falls back to on failure.
        /// </summary>
        public static readonly DependencyProperty OSDSourceProperty =
            DependencyProperty.Register("OSDSource",
                                        typeof(ImageSource),
                                        typeof(OSDView),
                                        new PropertyMetadata(null));

        public ImageSource OSDSource
        {
            get { return (ImageSource)GetValue(OSDSourceProperty); }
            set { SetValue(OSDSourceProperty, value); }
        }

        public static readonly DependencyProperty OSDTextProperty =
            DependencyProperty.Register("OSDText",
                                        typeof(string),
                                        typeof(OSDView),
                                        new PropertyMetadata("散热-安静模式"));

        public string OSDText
        {
            get { return (string)GetValue(OSDTextProperty); }
            set { SetValue(OSDTextProperty, value); }
        }
        #endregion
        #region Construction Logic

        public OSDView()
        {
            InitializeComponent();

            fadeIn = this.FindResource("FadeIn_Storyboard") as Storyboard;
            fadeOut = this.FindResource("FadeOut_Storyboard") as Storyboard;
            spreadwings = this.FindResource("SpreadWings_Storyboard") as Storyboard;
            // Only fade-out is hooked up in code. Its completion hides the window, which ends both
            // the plain chain and the wing chain.
            fadeOut.Completed += FadeOut_Completed;

            // The tracking library is given its key and initialised here, before SendBigData can
            // call LM_TrackEvent.
            APIWraper.LM_SetAppKey("YOUR_APP_KEY");
            APIWraper.LM_Init();
        }


        private void Spreadwings_Completed(object sender, EventArgs e)
        {
            fadeOut?.Begin();
        }


        private void FadeOut_Completed(object sender, EventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// The window handle exists only from here, so the extended popup style is applied now.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowsStyleAPI.SetExPopupStyle(this);
        }
        #endregion
        /// <summary>
        /// Always returns true. Positioning and tracking happen before the try, so a failure in
        /// SetPostion or SendBigData reaches the caller. A failure inside the try, such as a null
        /// cmdSource failing StartsWith, sets the default text and image without calling Show.
        /// </summary>
        public bool ShowInOSD(string cmdSource, string imgSource, string osdText, PostionType pos = PostionType.BottomRight, bool isShowWing = false)
        {
            this.IsShowWing = isShowWing;
            this.SetPostion(pos);
            SendBigData(cmdSource);

            try
            {
                // Commands starting with "sr_" are drawn by srOsdView. The fade storyboards are
                // stopped and not started for them, so hiding is left to that control.
                if (cmdSource.StartsWith("sr_"))
                {
                    OSD_View.Visibility = Visibility.Collapsed;
                    srView.Visibility = Visibility.Visible;
                    this.Dispatcher.Invoke(() =>
                    {
                        title.Text = "智能引擎提醒您：";
                        OSDText = osdText;
                        OSDSource = new BitmapImage(new Uri(imgSource, UriKind.Relative));
                        
                        // Turning Topmost off and on again pushes the window back above other
                        // topmost windows.
                        this.Topmost = false;
                        this.Topmost = true;
                    });

                    srOsdView.InitOSDSetting(cmdSource, pos, isShowWing);
                    srOsdView.ShowInOSD();

                    this.fadeIn?.Stop();
                    this.spreadwings?.Stop();
                    this.fadeOut?.Stop();

                    this.Show();
                }
                else
                {
                    OSD_View.Visibility = Visibility.Visible;
                    srView.Visibility = Visibility.Collapsed;
                    this.Dispatcher.Invoke(() =>
                    {
                        title.Text = "智能引擎提醒您：";

                        OSDText = osdText;

                        OSDSource = new BitmapImage(new Uri(imgSource, UriKind.Relative));
						
						this.Topmost = false;
						this.Topmost = true;
                    });
                   
                    this.Show();

                    // Stopping all three storyboards first restarts the chain from fade-in, so a
                    // fade-out left over from an earlier call cannot hide this new message
                    // part-way through.
                    this.fadeIn?.Stop();
                    this.spreadwings?.Stop();
                    this.fadeOut?.Stop();

                    this.fadeIn?.Begin();
                }
            }
            catch (Exception e)
            {
                // Fallback content only; this branch does not show the window.
                this.Dispatcher.Invoke(() =>
                {
                    title.Text = "智能引擎提醒您：";

                    OSDText = "散热-安静模式";

                    OSDSource = new BitmapImage(new Uri("../Images/OSD/F1001_1.png",UriKind.Relative));
                });
            }

            return true;
        }

        /// <summary>
        /// Returns true in every case. Starting from the primary screen size, it picks a corner, an
        /// edge or the centre. On a 1920x1080 screen, BottomRight gives left 1920 - 300 = 1620 and
        /// top 1080 - 185 = 895, and Center gives 960 - 170 = 790 and 540 - 70 = 470.
        /// </summary>
        private bool SetPostion(PostionType pos)
        {
            double left = SystemParameters.PrimaryScreenWidth;
            double top = SystemParameters.PrimaryScreenHeight;
            bool isLeft = true;

            switch (pos)
            {
                case PostionType.Left:
                    left = OFFIST_LEFT;
                    top = (top / 2) - OFFIST_CENTER_V;
                    break;
                case PostionType.TopLeft:
                    left = OFFIST_LEFT;
                    top = OFFIST_TOP;
                    break;
                case PostionType.Top:
                    left = (left / 2) - OFFIST_CENTER_H;
                    top = OFFIST_TOP;
                    break;
                case PostionType.TopRight:
                    left = left - OFFIST_RIGHT;
                    top = OFFIST_TOP;
                    isLeft = false;
                    break;
                case PostionType.Right:
                    left = left - OFFIST_RIGHT;
                    top = (top / 2) - OFFIST_CENTER_V;
                    isLeft = false;
                    break;
                case PostionType.Bottom:
                    left = (left / 2) - OFFIST_CENTER_H;
                    top = top - OFFIST_BOTTOM;
                    break;
                case PostionType.BottomLeft:
                    left = OFFIST_LEFT;
                    top = top - OFFIST_BOTTOM;
                    break;
                case PostionType.Center:
                    left = (left / 2) - OFFIST_CENTER_H;
                    top = (top / 2) - OFFIST_CENTER_V;
                    break;
                // default covers BottomRight and any unlisted value. Other leaves left and top at
                // the full screen width and height.
                case PostionType.BottomRight:
                default:
                    left = left - OFFIST_RIGHT;
                    top = top - OFFIST_BOTTOM;
                    isLeft = false;
                    break;
                case PostionType.Other:
                    break;
            }

            // With wings, the body and the wing swap columns by side. Right-side positions move
            // 200 further left, so 1620 becomes 1420. Left-side positions all start at x = 100,
            // whatever pos was.
            if (this.IsShowWing)
            {
                if (isLeft)
                {
                    left = 100;
                    this.LeftColumn.Width = new GridLength(0, GridUnitType.Auto);
                    this.RightColumn.Width = new GridLength(OFFIST_RIGHT);
                    this.osd_wing.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    Grid.SetColumn(this.osd_body, 0);
                    Grid.SetColumn(this.osd_wing, 1);
                }
                else
                {
                    left -= 200;
                    this.LeftColumn.Width = new GridLength(OFFIST_RIGHT);
                    this.RightColumn.Width = new GridLength(0, GridUnitType.Auto);
                    this.osd_wing.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    Grid.SetColumn(this.osd_body, 1);
                    Grid.SetColumn(this.osd_wing, 0);
                }
            }
            this.Left = left;
            this.Top = top;
            return true;
        }

        private void FadeIn_Storyboard_Completed(object sender, EventArgs e)
        {
            // 如果显示左侧或者右侧的OSD, 则再开始翅膀动画. 否则开始隐藏

            if (IsShowWing)
            {
                this.spreadwings?.Begin();
            }
            else
            {
                this.fadeOut?.Begin();
            }
        }

        /// <summary>
        /// Like Spreadwings_Completed, this follows the wing stage with fade-out.
        /// </summary>
        private void SpreadWings_Storyboard_Completed(object sender, EventArgs e)
        {
            this.fadeOut?.Begin();
        }

        private void osd_setting_Click(object sender, RoutedEventArgs e)
        {
			// The settings button only forwards a message; nothing in this window changes.
			App.SendMsgToServer("showHome");
        }

		/// <summary>
		/// Maps a command to one event type and one event number, then sends a single Show event
		/// for it. The three status commands share one number. Any unlisted or null command leaves
		/// eventType empty, so nothing is sent.
		/// </summary>
		private void SendBigData(string cmdSource)
		{			
			string eventNo = "";
			string eventType = "";

			switch (cmdSource)
			{
				case "gesture-click":
					{
						eventType = "F4004";
						eventNo = "F4004E0004";
						break;
					}
				case "gesture-left":
					{
						eventType = "F4004";
						eventNo = "F4004E0002";
						break;
					}
				case "gesture-right":
					{
						eventType = "F4004";
						eventNo = "F4004E0003";
						break;
					}  
				case "sr_ok":
					{
						eventType = "F2001";
						eventNo = "F2002E0001";
						break;
					} 
				case "sr_itsmode_status":
				case "sr_cputhermal_status":
				case "sr_power_status":
					{
						eventType = "F2001";
						eventNo = "F2002E0002";
						break;
					}  
				default:
					break;
			}
			if (eventType != "")
			{
				// One key/value pair: the event type is the key and the event number is the value.
				APIWraper.ParamPair[] paramPair = new APIWraper.ParamPair[1];
				paramPair[0].Key = eventType;
				paramPair[0].Value = eventNo;
				APIWraper.LM_TrackEvent("Show", "SE1005", "SmartEngine", 1, paramPair.Length, paramPair);
			}
		}
    }
}
