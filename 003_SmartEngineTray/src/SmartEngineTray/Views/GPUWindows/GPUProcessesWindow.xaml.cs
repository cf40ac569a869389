/*
 * Pops up a window listing processes reported as using the discrete GPU and lets the user end
 * them. ShowMessage places the window at the bottom right and starts a background loop that sends
 * "get_app_run_gpu_tray" about every 5 seconds. The JSON handed to SetProcessesData drives a small
 * state machine held in window_status. In state 1, an empty list closes the window; otherwise the
 * window moves to state 2, which fills the list with icons and names. rightBtn_Click ends the
 * listed processes and moves to state 3. The next update either closes the window or enters state
 * 4, where the button stays disabled until the list comes back empty. CloseWin stops the loop and
 * closes the window, sending "set_dgpu_yes_tray" only when asked to.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using PluginAPI;

namespace SmartEngineTray.Views.GPUWindows
{
    /// <summary>
    /// 占用独显问题弹出窗口
    /// </summary>
    public partial class GPUProcessesWindow : Window
    {
        /// <summary>
        /// Holds the processes matching the list box entries; it is rebuilt on every update in
        /// states 2 and 4 and is what rightBtn_Click kills.
        /// </summary>
        List<Process> lst_process = new List<Process>();
        BrushConverter brushConverter = new BrushConverter();

        /// <summary>
        /// The polling task is created by StartListenerNCStatus and ends when the token below is
        /// cancelled.
        /// </summary>
        Task pollTask;
        CancellationTokenSource _cancelSource;
        CancellationToken _cancelToken;

        /// <summary>
        /// 是否显示
        /// </summary>
        public bool IsShow = false;

        //1 自然显示进程并关闭提示框、2 显示进程并Kill、3 显示进程页面隐藏且提示框存在、4 等待关闭进程后是否无法关闭按钮状态改变
        private int window_status = 1;

        /// <summary>
        /// Serves as an interruptible 5-second sleep: StopListenerNCStatus sets it so the loop
        /// wakes at once and sees the cancellation.
        /// </summary>
        private ManualResetEvent _resetEvent = new ManualResetEvent(false);

        /// <summary>
        /// 构造方法
        /// </summary>
        public GPUProcessesWindow()
        {
            InitializeComponent();

            // Both minimum size and size are multiplied by the returned factor; for example, a
            // width of 400 with a factor of 1.5 becomes 600.
            var scale = AssistTool.GetScaleValue(this);
            MinWidth = Width * scale;
            MinHeight = Height * scale;

            Width = MinWidth;
            Height = MinHeight;
        }

        /// <summary>
        /// 设置进程数据
        /// </summary>
        /// <param name="data">进程数据</param>
        public void SetProcessesData(string data)
        {
            try
            {
                LogHelper.WriteLog($"ShowProcessesWindow SetProcessesData begin: {data}");

                LstApp lstApp = JsonConvert.DeserializeObject<LstApp>(data);

                // True both when the App array is missing and when it is empty.
                bool noData = (lstApp.App == null || lstApp.App?.Count == 0);
                textBlock_no_process.Visibility = noData ? Visibility.Visible : Visibility.Collapsed;

                // The states are tested one after another without else. One call can therefore
                // move from 1 to 2 and fill the list, or from 3 to 4 and rebuild it.
                if (window_status == 1)
                {
                    LogHelper.WriteLog($"ShowProcessesWindow SetProcessesData 1");

                    //自然显示进程并关闭提示框
                    if (noData)
                    {
                        // CloseWin does not return from this method, but window_status stays 1, so
                        // none of the later blocks run.
                        CloseWin(true);
                    }
                    else
                    {
                        window_status = 2;
                    }
                }

                if (window_status == 2)
                {
                    LogHelper.WriteLog($"ShowProcessesWindow SetProcessesData 2");

                    //显示进程并Kill
                    this.Opacity = 1;
                    listBox.Items.Clear();
                    lst_process = new List<Process>();

                    // Only reached when the state was already 2 before this call, since a missing
                    // array in state 1 closes the window. The list stays empty and the button
                    // changes to the confirm text.
                    if (lstApp.App == null)
                    {
                        rightBtn.Content = "确定";
                        text1.Visibility = Visibility.Hidden;
                        text2.Visibility = Visibility.Visible;
                        return;
                    }

                    // Every process is queried through WMI. A process is listed only if its id is
                    // in App and its executable path exists on disk, so processes whose path
                    // cannot be read are skipped.
                    using (var searcher = new ManagementObjectSearcher("select ProcessId, Name, ExecutablePath from Win32_Process"))
                    {
                        using (var collection = searcher.Get())
                        {
                            var items = from p in collection.Cast<ManagementObject>()
                                        select new
                                        {
                                            ProcessId = (uint)p["ProcessId"],
                                            Name = (string)p["Name"],
                                            ExecutablePath = (string)p["ExecutablePath"],
                                        };

                            foreach (var i in items)
                            {
                                if (lstApp.App.Contains((int)i.ProcessId) && File.Exists(i.ExecutablePath))
                                {
                                    ImageSource imageSource;
                                    using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(i.ExecutablePath))
                                    using (var bitmap = icon.ToBitmap())
                                    {
                                        // The GDI bitmap handle from GetHbitmap is freed with
                                        // DeleteObject once the WPF image source has been built
                                        // from it.
                                        IntPtr hBitmap = bitmap.GetHbitmap();
                                        imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                            hBitmap,
                                            IntPtr.Zero,
                                            Int32Rect.Empty,
                                            BitmapSizeOptions.FromEmptyOptions());
                                        APIWraper.DeleteObject(hBitmap);
                                    }
                                    // If the process exits between the query and this call,
                                    // GetProcessById throws. The outer catch then logs the error
                                    // and the remaining entries are not added.
                                    lst_process.Add(Process.GetProcessById((int)i.ProcessId));
                                    listBox.Items.Add(set_list_item(imageSource, i.Name));
                                }
                            }
                        }
                    }
                }

                // State 3 is set only by rightBtn_Click after it kills processes.
                if (window_status == 3)
                {
                    LogHelper.WriteLog($"ShowProcessesWindow SetProcessesData 3");

                    //显示进程页面隐藏且提示框存在
                    if (noData)
                    {
                        CloseWin(true);
                    }
                    else
                    {
                        // Entering state 4 turns the kill button into a disabled confirm button
                        // while processes are still reported.
                        window_status = 4;
                        rightBtn.Content = "确定";
                        rightBtn.IsEnabled = false;
                        text1.Visibility = Visibility.Hidden;
                        text2.Visibility = Visibility.Visible;
                    }
                }

                // Each reply in state 4 rebuilds the list; the button is re-enabled only when a
                // reply reports no processes.
                if (window_status == 4)
                {
                    LogHelper.WriteLog($"ShowProcessesWindow SetProcessesData 4");

                    listBox.Items.Clear();
                    lst_process = new List<Process>();
                    if (noData)
                    {
                        rightBtn.IsEnabled = true;
                    }
                    else
                    {
                        rightBtn.IsEnabled = false;

                        using (var searcher = new ManagementObjectSearcher("select ProcessId, Name, ExecutablePath from Win32_Process"))
                        {
                            using (var collection = searcher.Get())
                            {
                                var items = from p in collection.Cast<ManagementObject>()
                                            select new
                                            {
                                                ProcessId = (uint)p["ProcessId"],
                                                Name = (string)p["Name"],
                                                ExecutablePath = (string)p["ExecutablePath"],
                                            };

                                foreach (var i in items)
                                {
                                    if (lstApp.App.Contains((int)i.ProcessId) && File.Exists(i.ExecutablePath))
                                    {
                                        ImageSource imageSource;
                                        using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(i.ExecutablePath))
                                        using (var bitmap = icon.ToBitmap())
                                        {
                                            IntPtr hBitmap = bitmap.GetHbitmap();
                                            imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                                hBitmap,
                                                IntPtr.Zero,
                                                Int32Rect.Empty,
                                                BitmapSizeOptions.FromEmptyOptions());
                                            APIWraper.DeleteObject(hBitmap);
                                        }
                                        lst_process.Add(Process.GetProcessById((int)i.ProcessId));
                                        listBox.Items.Add(set_list_item(imageSource, i.Name));
                                    }
                                }
                            }
                        }

                        LogHelper.WriteLog($"ShowProcessesWindow SetProcessesData end");
                    }
                }
            }
            catch (Exception ex)
            {
                // Malformed JSON, a null result from deserializing, or a failed process lookup all
                // end here. The state stays whatever it had reached, and the exception is only
                // logged.
                LogHelper.WriteLog($"ShowProcessesWindow SetProcessesData error,ex={ex.Message}");
            }
        }

        /// <summary>
        /// 显示消息框
        /// </summary>
        public void ShowMessage()
        {
            try
            {
                // Places the window 10 px from the right edge and 30 px above the bottom of the
                // work area.
                Left = SystemParameters.WorkArea.Right - Width - 10;
                Top = SystemParameters.WorkArea.Bottom - Height - 30;

                Show();
                Activate();
                IsShow = true;

                // Polling starts only after the window is shown, and each ShowMessage call creates
                // a new token source and task.
                StartListenerNCStatus();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds one list entry: a 64×64 round bordered image filled with the icon, and the name
        /// below it. The name is cut to 8 characters plus "...", so "chrome_helper.exe" shows as
        /// "chrome_h...", while the full name goes in the tooltip.
        /// </summary>
        private ListBoxItem set_list_item(ImageSource s, string str)
        {
            StackPanel stackPanel = new StackPanel() { Margin = new Thickness(5, 20, 5, 20) };
            var brush = (Brush)brushConverter.ConvertFromString("#979797");
            Border border = new Border()
            {
                Width = 64,
                Height = 64,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                CornerRadius = new CornerRadius(32),
                BorderThickness = new Thickness(1),
                BorderBrush = brush,
            };

            ImageBrush imageBrush = new ImageBrush()
            {
                ImageSource = s
            };
            border.Background = imageBrush;
            stackPanel.Children.Add(border);
            TextBlock textBlock = new TextBlock() { Style = this.FindResource("BasedTextBlock") as Style, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Margin = new Thickness(0, 10, 0, 0)  };
            textBlock.Text = str.Length > 8 ? str.Substring(0,8) + "..." : str; 
            stackPanel.Children.Add(textBlock);

            return new ListBoxItem() { ToolTip = str, Content = stackPanel, Width = 124, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center };
        }

        /// <summary>
        /// 关闭按钮点击事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseWin(false);
        }

        /// <summary>
        /// 结束进程按钮/确定按钮点击事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void rightBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // States 1 and 2 end processes and ask for a fresh list; states 3 and 4 close the
                // window with the confirmation message.
                if (window_status <= 2)
                {
                    foreach (var p in lst_process)
                    {
                        LogHelper.WriteLog(string.Format("Kill ID:{0}, ProcessName:{1}", p.Id, p.ProcessName));
                        // ProcessName has no extension, so ".exe" is appended before the whitelist
                        // check. If any Kill throws, the rest of the loop, the refresh request and
                        // the move to state 3 are all skipped.
                        if (!WhitelistProgram(p.ProcessName + ".exe"))  p.Kill();
                    }

                    SendGetApp();
                    window_status = 3;
                }
                else
                {
                    CloseWin(true);
                }
            }
            catch (Exception ex)
            {
                //杀死进程失败、没权限
                LogHelper.WriteLog("Kill Exception");
            }
        }

        /// <summary>
        /// 白名单程序判定： 智能引擎 SmartEngineTray.exe
        /// 笔记本管家 SmartEngineHost.exe,SmartEngineHost64.exe
        /// 智能助手 SmartAssist.exe
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool WhitelistProgram(string name)
        {
            // Uses case-sensitive substring matching, so any name that contains one of these names
            // also matches, for example "MySmartAssist.exe".
            bool b = false;
            if (name.Contains("SmartEngineTray.exe"))
            {
                b = true;
            }
            else if (name.Contains("SmartEngineHost.exe"))
            {
                b = true;
            }
            else if (name.Contains("SmartEngineHost64.exe"))
            {
                b = true;
            }
            else if (name.Contains("SmartAssist.exe"))
            {
                b = true;
            }

            return b;
        }

        /// <summary>
        /// 开启检测线程
        /// </summary>
        private void StartListenerNCStatus()
        {
            _cancelSource = new CancellationTokenSource();
            _cancelToken = _cancelSource.Token;

            // Each pass sends a request at once and then waits up to 5 seconds. The event is reset
            // after the wait so the next pass sleeps again.
            pollTask = new Task(() =>
            {
                Console.Write("线程: " + Thread.GetDomainID().ToString() + " 开始");
                while (!_cancelToken.IsCancellationRequested)
                {
                    SendGetApp();
                    _resetEvent.WaitOne(5000);
                    _resetEvent.Reset();
                }
            }, _cancelToken);
            pollTask.Start();
        }

        private void StopListenerNCStatus()
        {
            try
            {
                // Cancel comes before Set so that the woken loop sees the cancellation and exits.
                // If polling was never started, _cancelSource is null and the exception is
                // swallowed.
                _cancelSource.Cancel();
                _resetEvent.Set();
            }
            catch
            {

            }
        }

        /// <summary>
        /// 关闭程序
        /// </summary>
        private void CloseWin(bool b)
        {
            // True sends the confirmation message to the module; false, used by the close button,
            // only logs. Both paths stop polling and close the window.
            if (b)
            {
                //LPC通知
                LPCMsgHelper.Instance.SendMsgToModule("set_dgpu_yes_tray", PCMMessageModule.SmartEngine);
                LogHelper.WriteLog("GPU Send Cmd set_dgpu_yes_tray");
            }
            else
            {
                LogHelper.WriteLog("DGPU click no");
            }

            StopListenerNCStatus();

            IsShow = false;
            Close();
        }

        private void SendGetApp()
        {
            // Only sends the request; the reply comes back separately and is passed to
            // SetProcessesData.
            LPCMsgHelper.Instance.SendMsgToModule("get_app_run_gpu_tray", PCMMessageModule.SmartEngine);
            LogHelper.WriteLog("GPU Send Cmd get_app_run_gpu_tray");

        }

        /// <summary>
        /// 鼠标左键按下事件
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }

    /// <summary>
    /// Shape of the JSON read by SetProcessesData; App holds the process ids to list.
    /// </summary>
    public class LstApp
    {
        public string Cmd { get; set; }
        public List<int> App { get; set; }
    }
}
