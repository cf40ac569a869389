/*
 * Asks the user whether to move from the current Wi-Fi network to a better one and sends the
 * answer as a wireless-management message. The constructor fills in the prompt text and restores
 * the "don't remind" checkbox from a per-user registry value. The OK and cancel buttons each send
 * a connect_best_ap message with a different isconnect value and then close the window. Ticking or
 * clearing the checkbox writes either today's date or a fixed fallback value back to the registry.
 */
using Microsoft.Win32;
using PluginAPI;
using SmartEngineTray.Helpers;
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace SmartEngineTray.Views.Windows
{
    /// <summary>
    /// APSwitchMsgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class APSwitchMsgWindow : Window
    {
        private const string regPath = @"SOFTWARE\Evritra\SmartEngine\Configs";
        private const string property = "se_apswitch_notips";
        public APSwitchMsgWindow(string nwlan, string owlan)
        {
            this.InitializeComponent();
            var v = RegeditHelper.GetCurrentUserRegValue(regPath, property, "2022-11-10")?.ToString() ?? "";
            // The box is ticked only when the stored value equals today's date in yyyy-MM-dd form,
            // so a tick lasts only for the day it was set. A missing value falls back to the same
            // fixed value that clearing the box writes.
            this.cbx_NotTip.IsChecked = v == DateTime.Now.ToString("yyyy-MM-dd");
            text.Text = $"发现当前WIFI（{owlan}）网络波动较大，有更好的WIFI（{nwlan}） 可用，是否切换到WIFI（{nwlan}）？（切换过程会带来短时间网络断开）";
        }
        public void ShowMessage()
        {
            try
            {
                // Places the window at the bottom-right of the work area, 10 units in from the
                // right edge and 30 above the bottom.
                Left = SystemParameters.WorkArea.Right - Width - 10;
                Top = SystemParameters.WorkArea.Bottom - Height - 30;
                Show();
            }
            catch (Exception)
            {
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.SendAPSwitch(1);
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void SendAPSwitch(int isConnect = 2)
        {
            LogHelper.WriteLog("send msg to 3001, do ap switch.");
            var apSwitchMsg = new PCMMessage();
            apSwitchMsg.Msgmodule = PCMMessageModule.WirelessMgmtProtoType;
            apSwitchMsg.Msgcategory = "connect_best_ap";
            // Doubled braces escape literal braces, so isConnect 2 yields {"isconnect":2}. Cancel
            // sends 1 and OK sends 2.
            string msgString = string.Format("{{\"isconnect\":{0}}}", isConnect);
            apSwitchMsg.Messageproto = Encoding.UTF8.GetBytes(msgString);
            apSwitchMsg.Identiy = 7;
            SmartEngineTray.Helpers.TrayMsgHelper.Instance.SendMessage(apSwitchMsg);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.SendAPSwitch(2);
            this.Close();
        }

        private void cbx_NotTip_Click(object sender, RoutedEventArgs e)
        {
            if (this.cbx_NotTip.IsChecked == true)
            {
                RegeditHelper.SetCurrentUserRegValue(APSwitchMsgWindow.regPath, APSwitchMsgWindow.property, DateTime.Now.ToString("yyyy-MM-dd"), RegistryValueKind.String);
                return;
            }
            // Clearing the box stores the fallback value, which never equals today's date, so the
            // next window shows the box unticked.
            RegeditHelper.SetCurrentUserRegValue(APSwitchMsgWindow.regPath, APSwitchMsgWindow.property, "2022-11-10", RegistryValueKind.String);
        }
    }
}
