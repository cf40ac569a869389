/*
 * Shows a pop-up notice for one status command by making that command's panel visible. It picks
 * one of two wing animations and places the wing on the left or right of the body. InitOSDSetting
 * must run before ShowInOSD, because it loads the storyboards and sets IsShowWing. ShowInOSD
 * starts a chain: fade-in, then the wing animation if enabled, then fade-out. The buttons send
 * messages to the server to open the home view or a given page.
 */
using PluginAPI;
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;

namespace SmartEngineTray.Views.Controls
{
    /// <summary>
    /// SROSDView.xaml 的交互逻辑
    /// </summary>
    public partial class SROSDView : UserControl
    {
        #region 全局变量
        /// <summary>
        /// Set by InitOSDSetting and read by SetPostion and by the fade-in completion handler, so
        /// it decides both the layout and whether the wing stage plays.
        /// </summary>
        private bool IsShowWing;
        /// <summary>
        /// Loaded from resources in InitOSDSetting and null before that, which is why ShowInOSD and
        /// the completion handlers use null-conditional calls.
        /// </summary>
        private Storyboard fadeIn, fadeOut, spreadwings;
        #endregion

        public static readonly DependencyProperty OSDTitleProperty = DependencyProperty.Register("OSDTitle", typeof(string), typeof(OSDView), new PropertyMetadata("智能引擎提醒您："));

        public string OSDTitle
        {
            get { return (string)GetValue(OSDTitleProperty); }
            set { SetValue(OSDTitleProperty, value); }
        }

        public SROSDView()
        {
            InitializeComponent();
        }

        public void InitOSDSetting(string osdCmd, PostionType pos, bool showWing)
        {
            LogHelper.WriteLog(string.Format("SR Rec OSDCmd: {0} pos: {1} showwing: {2}", osdCmd, pos, showWing));
            IsShowWing = showWing;

            fadeIn = this.FindResource("FadeIn_Storyboard") as Storyboard;
            fadeOut = this.FindResource("FadeOut_Storyboard") as Storyboard;
            // The three status commands named here use the second wing storyboard; "sr_ok" and any
            // unknown command use the first.
            spreadwings = this.FindResource((osdCmd == "sr_cputhermal_status" || osdCmd == "sr_itsmode_status" || osdCmd == "sr_power_status") ? "SpreadWings_Storyboard2" : "SpreadWings_Storyboard") as Storyboard;

            // All four panels are hidden and the wing height is reset to 80, so a panel or the
            // height of 100 from an earlier call does not carry over when the control is reused.
            srCPU.Visibility = Visibility.Collapsed;
            srITS.Visibility = Visibility.Collapsed;
            srOK.Visibility = Visibility.Collapsed;
            srPower.Visibility = Visibility.Collapsed;
            osd_wing_height.Height = 80;

            // SetPostion reads IsShowWing, so it must run after IsShowWing is assigned above.
            SetPostion(pos);

            switch (osdCmd)
            {
                case "sr_ok":
                    {
                        srOK.Visibility = Visibility.Visible;
                        break;
                    }
                case "sr_power_status":
                    {
                        srPower.Visibility = Visibility.Visible;
                        break;
                    }
                case "sr_cputhermal_status":
                    {
                        srCPU.Visibility = Visibility.Visible;
                        break;
                    }
                case "sr_itsmode_status":
                    {
                        srITS.Visibility = Visibility.Visible;
                        osd_wing_height.Height = 100;
                        break;
                    }
                // An unknown command leaves every panel collapsed and the wing height at 80.
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// RightDown and RightTop put the wing in column 0 and the body in column 1; every other
        /// position does the reverse. For example, RightTop with the wing on gives a 300-wide left
        /// column holding the wing. Without the wing, the columns are left as they were. The method
        /// always returns true.
        /// </summary>
        private bool SetPostion(PostionType pos)
        {
            bool isLeft = true;
            switch (pos)
            {
                case PostionType.RightDown:
                case PostionType.RightTop:
                    {
                        isLeft = false;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            if(IsShowWing)
            {
                if(isLeft)
                {
                    //在OSD左侧
                    LeftColumn.Width = GridLength.Auto;
                    RightColumn.Width = new GridLength(300);
                    osd_wing.HorizontalAlignment = HorizontalAlignment.Left;
                    
                    Grid.SetColumn(osd_body, 0);
                    Grid.SetColumn(osd_wing, 1);
                }
                else
                {
                    //在OSD右侧
                    LeftColumn.Width = new GridLength(300);
                    RightColumn.Width = GridLength.Auto;
                    osd_wing.HorizontalAlignment = HorizontalAlignment.Right;

                    Grid.SetColumn(osd_body, 1);
                    Grid.SetColumn(osd_wing, 0);
                }
            }

            return true;
        }

        /// <summary>
        /// Both storyboards are stopped before fade-in begins, so calling this again mid-sequence
        /// restarts the chain from the start.
        /// </summary>
        public void ShowInOSD()
        {
            fadeIn?.Stop();
            fadeOut?.Stop();
            fadeIn?.Begin();
        }

        /// <summary>
        /// Runs when fade-in finishes. With the wing, the wing storyboard plays next and its own
        /// completion starts fade-out; without it, fade-out starts at once.
        /// </summary>
        private void FadeIn_Storyboard_Completed(object sender, EventArgs e)
        {
            if (IsShowWing)
            {
                spreadwings?.Begin();
            }
            else
            {
                fadeOut?.Begin();
            }
        }

        private void SpreadWings_Storyboard_Completed(object sender, EventArgs e)
        {
            fadeOut?.Begin();
        }

        private void osd_setting_Click(object sender, RoutedEventArgs e)
        {
            App.SendMsgToServer("showHome");
        }

        private void callSRView_Click(object sender, RoutedEventArgs e)
        {
            //F2001 智能响应
            App.SendMsgToServer("showHomeCmd", "Page=F2001");
        }

        private void callITS_Click(object sender, RoutedEventArgs e)
        {
            //F1001 用户模式
            App.SendMsgToServer("showHomeCmd", "Page=F1001");
        }
    }
}
