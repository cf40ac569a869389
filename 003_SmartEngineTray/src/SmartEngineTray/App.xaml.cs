/*
 * Runs the tray side of the smart engine. At startup it enforces a single elevated instance,
 * creates the notify icon and sets its image from a mode read from the registry, and registers a
 * callback for messages from other modules. Those messages recolour the icon, show OSD popups or
 * are handed to WinGesture. Background threads wait on named events for uninstall and show-home
 * requests, and dispatcher timers watch for specific timeout processes and periodically trim
 * memory. Most popups are suppressed while an LFHWinClient window exists or the screen is locked.
 * The static notifyIcon and MsgList are shared by these handlers, so InitialNotifyIcon must run
 * before InitialMsgList and before messages arrive.
 */
namespace SmartEngineTray
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Management;
	using System.Windows;
	using System.Windows.Forms;
	using System.Windows.Threading;
	using Newtonsoft.Json.Linq;
	using SmartEngineTray.Helpers;
	using SmartEngineTray.Views;
	using SmartEngineTray.Views.Windows;
	using PluginAPI;
	using SmartGestureOSD;

	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		/// <summary>
		/// Keeps the named "SmartEngineTray" mutex created in Application_Startup referenced for
		/// the life of the application.
		/// </summary>
		private System.Threading.Mutex mutex;

		/// <summary>
		/// Static so HideTray and the uninstall watcher thread can reach it; it stays null until
		/// InitialNotifyIcon runs.
		/// </summary>
		private static System.Windows.Forms.NotifyIcon notifyIcon;

		/// <summary>
		/// 右键菜单
		/// </summary>
		private TrayMenu menu;

		/// <summary>
		/// LFH开启提醒[LFH开启时]
		/// </summary>
		private LFHMessage lFHMessage;

		private APSwitchMsgWindow aPSwitchMsgWindow;

		/// <summary>
		/// RunGCClean passes -1 for both sizes, which asks Windows to trim as much of this
		/// process's working set as it can.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
		public static extern int SetProcessWorkingSetSize(IntPtr hProcess, IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize);

		/// <summary>
		/// Returns true only when the current token is in the Administrators role; under UAC a
		/// non-elevated token returns false even for an admin account.
		/// </summary>
		public static bool IsRunAsAdmin()
		{
			return new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
		}

		/// <summary>
		/// If the service is running, it is sent custom command 149, whose meaning is defined by
		/// the service. Otherwise this executable is relaunched with the "runas" verb, which raises
		/// a UAC prompt. In both cases the current process is then killed.
		/// </summary>
		public static bool CallServiceRunSelf()
		{
			var sc = System.ServiceProcess.ServiceController.GetServices();
			var bHasServ = false;
            foreach (var item in sc)
            {
                
                // Every running service with this name gets the command, and bHasServ records
                // whether any did.
                if (item.ServiceName == "EvritraSmartService" && item.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    item.ExecuteCommand(149);
                    bHasServ = true;
                }
            }
			
            if (!bHasServ)
            {
                System.Diagnostics.ProcessStartInfo processStartInfo;
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                processStartInfo = new System.Diagnostics.ProcessStartInfo();
                processStartInfo.WorkingDirectory = Environment.CurrentDirectory;
                processStartInfo.FileName = System.Windows.Forms.Application.ExecutablePath;
                processStartInfo.UseShellExecute = true;
                processStartInfo.Verb = "runas";// 管理员权限启动
                proc.StartInfo = processStartInfo;
                // If the user declines the UAC prompt, Start throws a Win32Exception before the
                // Kill below, and the catch in Application_Startup logs it.
                proc.Start();
            }
             
            System.Diagnostics.Process.GetCurrentProcess().Kill();
			return bHasServ;
		}

		/// <summary>
		/// Reads Version from the LNBITS\IC key first and falls back to IC. Only when the version
		/// is one of the four listed values does it read CurrentSetting from an MMC key, again
		/// trying the LNBITS path first. Returns -1 when keys are missing, the version is not
		/// listed, or anything throws, including a non-DWORD value failing the int cast.
		/// </summary>
		private int GetITSModeRegValue()
		{
			int mode = -1;
			int bit = -1;
			try
			{
				Microsoft.Win32.RegistryKey rk = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
				string path = @"SYSTEM\CurrentControlSet\Services\LITSSVC\IC";
				string path64 = @"SYSTEM\CurrentControlSet\Services\LITSSVC\LNBITS\IC";
				string valuename = @"Version";
				using (Microsoft.Win32.RegistryKey subKey64 = rk.OpenSubKey(path64, false))
				{
					if (subKey64 != null)
					{
						// The default passed is mode (-1), so a missing value leaves bit at -1 and
						// the check below returns -1.
						bit = (int)subKey64.GetValue(valuename, mode);
					}
					else
					{
						using (Microsoft.Win32.RegistryKey subKey = rk.OpenSubKey(path, false))
						{
							if (subKey != null)
							{
								bit = (int)subKey.GetValue(valuename, mode);
							}
						}
					}
				}

				// For example, a Version of 12345 returns -1 here without opening any MMC key.
				if (28672 != bit && 24576 != bit && 20480 != bit && 16640 != bit)
				{
					return mode;
				}

				string path1 = @"SYSTEM\CurrentControlSet\Services\LITSSVC\IC\MMC";
				string path164 = @"SYSTEM\CurrentControlSet\Services\LITSSVC\LNBITS\IC\MMC";
				string valuename1 = @"CurrentSetting";
				using (Microsoft.Win32.RegistryKey subKey164 = rk.OpenSubKey(path164, false))
				{
					if (subKey164 != null)
					{
						mode = (int)subKey164.GetValue(valuename1, mode);
					}
					else
					{
						using (Microsoft.Win32.RegistryKey subKey = rk.OpenSubKey(path1, false))
						{
							if (subKey != null)
							{
								mode = (int)subKey.GetValue(valuename1, mode);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}

			return mode;
		}

		/// <summary>
		/// Returns the DWORD named by property under HKLM (64-bit view), or -1 when the key or
		/// value is missing or when reading throws, for example on a non-integer value.
		/// </summary>
		private int GetLocalMachineRegValue(string path, string property)
		{

			int value = -1;
			try
			{
				Microsoft.Win32.RegistryKey rk = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
				using (Microsoft.Win32.RegistryKey subKey = rk.OpenSubKey(path, false))
				{
					if (subKey != null)
					{
						value = (int)subKey.GetValue(property, value);
					}
					else
					{
						using (Microsoft.Win32.RegistryKey subKey1 = rk.OpenSubKey(path, false))
						{
							if (subKey1 != null)
							{
								value = (int)subKey.GetValue(property, value);
							}

						}
					}
				}

			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}

			return value;
		}

		/// <summary>
		/// Maps the registry mode to a tray icon: 1 gives equi, 3 beast, 4 geek, and anything else,
		/// including -1, gives auto. If an icon file cannot be loaded, the catch retries
		/// tray_auto.ico. A failure there escapes to InitialNotifyIcon's catch.
		/// </summary>
		private System.Drawing.Icon GetITSStatus()
		{

			int value = GetITSModeRegValue();
			System.Drawing.Icon status;
			try
			{

				LogHelper.WriteLog(string.Format("GetITSModeRegValue = {0}", value));

				switch (value)
				{
					case 1:
						status = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_equi.ico");
						break;
					case 3:
						status = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_beast.ico");
						break;
					case 4:
						status = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_geek.ico");
						break;
					default:
						status = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_auto.ico");
						break;
				}
			}
			catch (Exception ex)
			{
				status = new System.Drawing.Icon(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Res", "Image", "tray_auto.ico"));
				LogHelper.WriteLog("GetITSStatus ERROR -> " + ex.Message);
			}

			return status;
		}

		/// <summary>
		/// Sends the same request that InitialNotifyIcon sends inline; the reply is expected back
		/// through Callback as an F1001 or Tray message.
		/// </summary>
		private void SendGetITSModeCmd()
		{
			string cmd = "get_its_mode_tray";
			LPCMsgHelper.Instance.SendMsgToModule(cmd, PCMMessageModule.ITSMODULE);
			LogHelper.WriteLog("ITS Send Cmd " + cmd);
		}

		/// <summary>
		/// Opens the named auto-reset event, or creates it if no other process has, then waits for
		/// it once on a background thread. When it is signalled, the icon is hidden so it does not
		/// linger in the tray and the process exits with -1. If notifyIcon is still null at that
		/// moment, the thread ends and the event is no longer watched.
		/// </summary>
		private void CreateUninstallEvent()
		{
			System.Threading.EventWaitHandle unInstallEvent;
			if (!System.Threading.EventWaitHandle.TryOpenExisting("SmartEngineUnInstall", out unInstallEvent))
			{
				unInstallEvent = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, "SmartEngineUnInstall");
			}

			System.Threading.Thread unInstallThread = new System.Threading.Thread(() =>
			{
				if (unInstallEvent.WaitOne())
				{
					LogHelper.WriteLog("uninstall smartengine, to hide tary");
					if (notifyIcon != null)
					{
						//刷新系统托盘
						notifyIcon.Visible = false;
						Environment.Exit(-1);
					}
				}
			});

			unInstallThread.IsBackground = true;
			unInstallThread.Start();
		}

		/// <summary>
		/// Opens or creates the named auto-reset event; each Set releases one WaitOne and resets
		/// the event, so the loop below handles one show-home request per signal.
		/// </summary>
		private void CreateShowUIEvent()
		{
			System.Threading.EventWaitHandle eShowHome;
			if (!System.Threading.EventWaitHandle.TryOpenExisting("SmartEngineTrayStartUI", out eShowHome))
			{
				eShowHome = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, "SmartEngineTrayStartUI");
			}

			// Unlike the uninstall watcher, this one keeps waiting, so every SmartEngineTrayStartUI
			// signal is acted on.
			System.Threading.Thread showUIThread = new System.Threading.Thread(() =>
			{
				while (eShowHome.WaitOne())
				{
					LogHelper.WriteLog("show home");
					MakeSureServiceStarted();//确保服务启动
					SendMsgToServer("showHome");
				}
			});

			showUIThread.IsBackground = true;
			showUIThread.Start();
		}

		/// <summary>
		/// Start only requests a start and does not wait for Running; the 100 ms sleep gives the
		/// service a brief head start. Only the first stopped match is started, and nothing happens
		/// when the service is missing or already running.
		/// </summary>
		private static void MakeSureServiceStarted()
		{
			foreach (var item in System.ServiceProcess.ServiceController.GetServices())
			{
				if (item.ServiceName == "EvritraSmartService" && item.Status != System.ServiceProcess.ServiceControllerStatus.Running)
				{
					item.Start();
					System.Threading.Thread.Sleep(100);
					return;
				}
			}
		}

		/// <summary>
		/// Reads installtime as text and accepts only the exact "yyyy-MM-dd HH:mm:ss" form in the
		/// invariant culture. A missing key, a missing value (which becomes "" and fails to parse)
		/// or a malformed string all yield DateTime.Now.
		/// </summary>
		internal static System.DateTime GetInstallTime()
		{
			System.DateTime value = System.DateTime.Now;
			try
			{
				string path = @"SOFTWARE\WOW6432Node\Evritra\SmartEngine";
				string valuename = @"installtime";

				using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(path, false))
				{
					if (subKey != null)
					{
						string datetext = subKey.GetValue(valuename)?.ToString() ?? "";

						if (!DateTime.TryParseExact(datetext, new string[] { "yyyy-MM-dd HH:mm:ss" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out value))
						{
							// TryParseExact sets value to DateTime.MinValue on failure, so it has
							// to be reset to Now here.
							value = System.DateTime.Now;
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}

			return value;
		}

		private void CreateHostMonitor()
		{
			// A DispatcherTimer ticks on the UI thread, so the process scan and WMI query in the
			// tick handler run there once a second.
			hostMonitorTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
			hostMonitorTimer.Tick += HostMonitorTimer_Tick;
			hostMonitorTimer.Start();
		}

		/// <summary>
		/// Asks WMI for the process's command line, then removes every space and lower-cases it;
		/// for example "TIMEOUT.EXE 180 -NoBreak" becomes "timeout.exe180-nobreak". If no row comes
		/// back (the process has exited) or CommandLine is null, the result is "".
		/// </summary>
		private string GetCmdLine(int pID)
		{
			string cmdLine = "";
			using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + pID))
			using (var objects = searcher.Get())
			{
				cmdLine = objects.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString() ?? "";
			}
			return cmdLine.Replace(" ", "").ToLower();
		}

		DispatcherTimer hostMonitorTimer;

		int timeoutTicks = 0;
		private void HostMonitorTimer_Tick(object sender, EventArgs e)
		{

			var processes = System.Diagnostics.Process.GetProcesses();
			// Only the first process named "timeout" is examined, even if several are running.
			var timeoutProcess = processes.FirstOrDefault(s => s.ProcessName == "timeout");
			if (timeoutProcess == null)
			{
				timeoutTicks = 0;
				return;
			}

			var cmdline = GetCmdLine(timeoutProcess.Id);
			// A quoted or full-path command line keeps its quotes and folders, so it does not
			// match either form and resets the count.
			if (!cmdline.Equals("timeout.exe180-nobreak") && !cmdline.Equals("timeout.exe3600-nobreak"))
			{
				timeoutTicks = 0;
				return;
			}

			// timeoutTicks counts consecutive ticks that saw a matching timeout process; a tick
			// without one resets it to 0.
			timeoutTicks++;
			// Ticks 1 to 60 kill the host processes, tick 55 also asks for the plugin capability,
			// and tick 61 resets the counter and the cycle starts again.
			if (timeoutTicks > 0 && timeoutTicks <= 60)
			{
				try
				{
					// hosts is a lazy query over the snapshot array, so Count() and foreach each
					// run the filter again.
					var hosts = processes.Where(s => s.ProcessName == "SmartEngineHost64" || s.ProcessName =="SmartEngineHost");
					LogHelper.WriteLog(string.Format("has host do kill. {0}", hosts.Count()));
					foreach (var item in hosts)
					{
						// If a Kill throws, for example because the process has already exited or
						// access is denied, the rest of this tick's kills are skipped and the
						// catch logs the error.
						item.Kill();
					}

					// processes is a snapshot, so this count still includes the hosts just killed.
					// WMI provider processes are killed only when at least one host was in the
					// snapshot.
					if(hosts.Count() > 0)
					{
						var wmiProcesses = processes.Where(s => s.ProcessName == "WmiPrvSE" || s.ProcessName == "WmiApSrv");
						LogHelper.WriteLog(string.Format("has WmiPrvSE do kill. {0}", wmiProcesses.Count()));
						foreach (var item in wmiProcesses)
						{
							item.Kill();
						}
					}

				}
				catch (Exception ex)
				{
					LogHelper.WriteLog("kill host error." + ex.Message);
				}
			}
			// Worked cycle: tick 55 kills the hosts and then requests capability, and tick 61 does
			// neither but resets, so the next matching tick counts as 1.
			if (timeoutTicks == 55)
			{
				GetPluginCapability();
			}
			else if (timeoutTicks > 60)
			{
				timeoutTicks = 0;
			}
		}

		/// <summary>
		/// Returns the status code from SendMsgToModule; the host monitor ignores it.
		/// </summary>
		public static int GetPluginCapability()
		{
			return LPCMsgHelper.Instance.SendMsgToModule("ability", PCMMessageModule.SERVERMODULE);
		}

		/// <summary>
		/// Any running PelviDex is killed first, so at most one instance started here is running.
		/// The bundled exe is launched only if it exists and the signature check in APIWraper
		/// returns 1; any other result is logged with its code and the launch is skipped.
		/// </summary>
		private void CallVideoPause()
		{
			try {
				StopVideoPause();
				string videoPause = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Views", "VideoPause", "PelviDex.exe");
				
				if (System.IO.File.Exists(videoPause))
				{
					int verify = APIWraper.IsEvritraSignature(videoPause);
					if (verify == 1)
					{
						LogHelper.WriteLog("call videopause success.");
						System.Diagnostics.Process.Start(videoPause);
					}
					else
					{
						LogHelper.WriteLog("PelviDex.exe无签名;result = " + verify + " path=" + videoPause);
					}
				}
                else
                {
					LogHelper.WriteLog("videopause is null.");
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}
		}

		/// <summary>
		/// Kills every process named PelviDex. A failed Kill ends the loop early, and the exception
		/// is logged.
		/// </summary>
		private static void StopVideoPause()
		{
			try
			{
				LogHelper.WriteLog("stop video pause.");
				var process = System.Diagnostics.Process.GetProcessesByName("PelviDex");
				foreach (var item in process)
				{
					item.Kill();
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
			}
		}

		/// <summary>
		/// CallEvent runs first, so command-line requests reach other apps' named events even when
		/// this instance then exits. The mutex check exits only when more than one SmartEngineTray
		/// process exists. A non-admin start hands off to CallServiceRunSelf and exits. After that
		/// the icon, message list, exception handlers, message client and event watchers are set up
		/// in that order.
		/// </summary>
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			bool ret;
			CallEvent(e.Args);
			try
			{
				LogHelper.InitLogWithName("SmartEngineTray");

				//检查是否存在多个实例
				mutex = new System.Threading.Mutex(true, "SmartEngineTray", out ret);


				// GetProcessesByName includes this process, so a count above 1 means another
				// instance is running.
				if (!ret)//如果已经存在
				{
					var processes = System.Diagnostics.Process.GetProcessesByName("SmartEngineTray");
					if (processes != null && processes.Length > 1)
					{
						LogHelper.WriteLog("has process, quit this application");
						Environment.Exit(-1);
						return;
					}

					LogHelper.WriteLog("no process, start tray");
					ret = true;
				}

				try
				{

					//检查是否以管理员身份运行
					if (!IsRunAsAdmin())
					{
						CallServiceRunSelf();
						Environment.Exit(0);
						return;
					}

					
					// TrayMsgHelper is initialised here, before TrayMsgHelper.Instance is used to
					// register the callback below.
					TrayMsgHelper.Initialize("SmartEngineTray");

					LogHelper.InitLogWithName("SmartEngineTray");
					LogHelper.WriteLog("init SmartEngineTray logfile successs");
					// This must precede InitialMsgList, which reads notifyIcon.Icon to capture the
					// icon used for flashing.
					InitialNotifyIcon(true);
					InitialMsgList();

					AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;//解决托盘卡死
					Dispatcher.UnhandledException += Dispatcher_UnhandledException;//解决托盘卡死
					Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

					int res = TrayMsgHelper.Instance.RegisterClient(Callback, PCMMessageModule.UIMODULE);


					CreateUninstallEvent();//创建卸载监听事件

					CreateShowUIEvent();

					// While an LFHWinClient window exists, the gesture module is told to stop and
					// the video pause, host monitor, gesture display and memory timer are never
					// started.
					if (GetLFHStart())
					{
						SendMsgToGesture("stop");
					}
					else
					{
						CallVideoPause();

						CreateHostMonitor();
						WinGesture.GetInstance().MarkSureShow();
						GCClean_Init();

						bool value = TrayMsgHelper.IsOOBEFinishedOneHour();

						LogHelper.WriteLog(string.Format("startup over {0} isafter oobe ={1}", res, value));
					}
				}
				catch (Exception ex)
				{
					LogHelper.Error(ex);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				ret = false;
			}
		}

		/// <summary>
		/// Dispatches on Msgcategory and ignores null or empty categories. OSD payloads are shown
		/// through Dispatcher.Invoke, while the tof_* cases build their own OSD JSON and call
		/// CallOSD directly. Categories not listed here go to WinGesture unless LFH is running or
		/// the screen is locked.
		/// </summary>
		private void Callback(PCMMessage msg)
		{
			if (msg.Msgcategory == null || msg.Msgcategory.Length <= 0)
				return;

			LogHelper.WriteLog("Callback .." + msg.Msgcategory);

			if (msg.Msgcategory == "OSD")//OSD Local pull message
			{
				this.Dispatcher.Invoke(() =>
				{
					CallOSD(System.Text.Encoding.UTF8.GetString(msg.Messageproto));
				});
			}
			else if (msg.Msgcategory == "showTray")
			{

				// If the icon is already visible, this only logs; otherwise it is made visible
				// again, for example after SystemEvents_DisplaySettingsChanged has hidden it.
				if (notifyIcon.Visible == true)
				{
					LogHelper.WriteLog("Receive msg , to show tray.");
					return;
				}
				notifyIcon.Visible = true;
			}
			else if (msg.Msgcategory == "Tray")
			{
				ChangeTrayBrush(System.Text.Encoding.UTF8.GetString(msg.Messageproto));
			}
			else if (msg.Msgcategory == "tof_left")
			{
				// The key is spelled "postion" because CallOSD reads that exact key; each tof_*
				// case uses a fixed position (8, 6 or 7) and no wing.
				Newtonsoft.Json.Linq.JObject jobj = new Newtonsoft.Json.Linq.JObject();
				jobj["osdimage"] = "gesture-left";
				jobj["postion"] = 8;
				jobj["showwing"] = 0;

				string displayosdjson = jobj.ToString();
				CallOSD(displayosdjson);
			}
			else if (msg.Msgcategory == "tof_right")
			{
				Newtonsoft.Json.Linq.JObject jobj = new Newtonsoft.Json.Linq.JObject();
				jobj["osdimage"] = "gesture-right";
				jobj["postion"] = 6;
				jobj["showwing"] = 0;

				string displayosdjson = jobj.ToString();
				CallOSD(displayosdjson);
			}
			else if (msg.Msgcategory == "tof_click")
			{
				Newtonsoft.Json.Linq.JObject jobj = new Newtonsoft.Json.Linq.JObject();
				jobj["osdimage"] = "gesture-click";
				jobj["postion"] = 7;
				jobj["showwing"] = 0;

				string displayosdjson = jobj.ToString();
				CallOSD(displayosdjson);
			}
			else if (msg.Msgcategory == "touch_first_panel")
            {
                
				if (!IsLFHOrLock())
				{
                   
					// ShowDialog is modal, so this callback does not return until the popup is
					// closed.
					TouchScreenOSD ts = new TouchScreenOSD();
					ts.ShowDialog();
				}
				else
				{
					LogHelper.WriteLog("LFH Start Or Lock, no show touch_first_panel");
				}
            }
			 else if (msg.Msgcategory == "touch_first_pad")
			{
				if (!IsLFHOrLock())
				{
					TouchPadOSD ts = new TouchPadOSD();
					ts.ShowDialog();
				}
				else
				{
					LogHelper.WriteLog("LFH Start Or Lock, no show touch_first_pad");
				}
			}
			else if (msg.Msgcategory == "F1001")
			{
				try
				{
					LogHelper.WriteLog("set default tray ico");
					Newtonsoft.Json.Linq.JObject jobj = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(msg.Messageproto));
					// json_int returns 0 for a missing or non-integer its_mode, which selects the
					// auto icon. This mapping uses 2 for beast, whereas GetITSStatus uses 3. This
					// branch does not update currentIcon, so a running flash keeps alternating
					// with the earlier icon.
					int mode = json_int(jobj, "its_mode");

					System.Drawing.Icon icon;
					switch (mode)
					{
						case 2:
							icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_beast.ico");
							break;
						case 1:
							icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_equi.ico");
							break;
						case 4:
							icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_geek.ico");
							break;
						default:
							icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_auto.ico");
							break;
					}

					notifyIcon.Icon = icon;
					LogHelper.WriteLog(string.Format("change tray ico = {0}",mode));
				}
				catch (Exception ex)
				{

					LogHelper.Error(ex);
				}
			}
			else
			{
				if (GetLFHStart() || APIWraper.IsLocked())
				{
					LogHelper.WriteLog("lfh start or screen islock, not show OSD");
					return;
				}

				WinGesture.GetInstance().MessageProc(msg);
			}
		}

		/// <summary>
		/// Returns the value only when the token is a JSON string; a missing key or a value of
		/// another type, such as the number 5, yields "".
		/// </summary>
		string json_string(Newtonsoft.Json.Linq.JToken token, string key)
		{
			var jvalue = token[key];
			if (jvalue != null && jvalue.Type == Newtonsoft.Json.Linq.JTokenType.String)
			{
				return jvalue.Value<string>();
			}
			else
			{
				return string.Empty;
			}

		}

		/// <summary>
		/// Accepts only JSON integers, so "3" as a string or 3.0 as a float yields 0. An integer
		/// outside the int range makes Value&lt;int&gt;() throw, which the calling catch blocks
		/// handle.
		/// </summary>
		int json_int(Newtonsoft.Json.Linq.JToken token, string key)
		{
			var jvalue = token[key];
			if (jvalue != null && jvalue.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
			{
				return jvalue.Value<int>();
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// For example, "gesture-left" becomes "../Res/OSD/gesture-left.png".
		/// </summary>
		string TypeToSource(string type)
		{
			return "../Res/OSD/" + type + ".png";
		}

		/// <summary>
		/// Each call scans the process list through GetLFHStart and also checks the lock state.
		/// </summary>
		bool IsLFHOrLock()
		{
			if (GetLFHStart() || APIWraper.IsLocked())
			{
				LogHelper.WriteLog("lfh is start or screen is lock, not show osd");
				return true;
			}

			return false;
		}

		/// <summary>
		/// Created on the first CallOSD and reused for every later OSD.
		/// </summary>
		private OSDView osd;
		//呼出OSD
		private void CallOSD(string json)
		{
			if (!IsLFHOrLock())
			{
				Newtonsoft.Json.Linq.JObject jobj = null;
				try
				{
					jobj = Newtonsoft.Json.Linq.JObject.Parse(json);
					string type = json_string(jobj, "osdimage");
					string wtext = json_string(jobj, "wingtxt");
					// A missing postion gives 0, and the value is cast to PostionType without a
					// range check.
					int postion = json_int(jobj, "postion");
					bool isShowWing = json_int(jobj, "showwing") == 1 ? true : false;

					if (osd == null)
						osd = new OSDView();

					osd.ShowInOSD(type, TypeToSource(type), wtext, ((SmartEngineTray.Views.PostionType)postion), isShowWing);
				}
				catch (Exception)
				{
					LogHelper.WriteLog("error");
				}
			}
			else
			{
				LogHelper.WriteLog("Status = LFHOrLock; no show OSD; " + json);
			}
		}

		/// <summary>
		/// Maps the "mode" string to an icon and stores it in currentIcon too, so a running flash
		/// alternates with the new icon. If parsing or loading fails, it falls back to
		/// AssistBlue.ico in the base directory, not in Res/Image.
		/// </summary>
		void ChangeTrayBrush(string inJson)
		{
			Newtonsoft.Json.Linq.JObject jobj = null;
			System.Drawing.Icon icon = null;

			try
			{
				jobj = Newtonsoft.Json.Linq.JObject.Parse(inJson);
				string value = json_string(jobj, "mode");

				switch (value)
				{
					case "beast":
						icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_beast.ico");
						break;
					case "equi":
						icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_equi.ico");
						break;
					case "geek":
						icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_geek.ico");
						break;
					default:
						icon = new System.Drawing.Icon(AppDomain.CurrentDomain.BaseDirectory + "Res/Image/tray_auto.ico");
						break;
				}

				notifyIcon.Icon = icon;
				currentIcon = icon;
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog("error " + ex.Message);
				string Icon_Assist_Blue = AppDomain.CurrentDomain.BaseDirectory + "AssistBlue.ico";
				if (System.IO.File.Exists(Icon_Assist_Blue))
					notifyIcon.Icon = new System.Drawing.Icon(Icon_Assist_Blue);
				else
				{
					LogHelper.WriteLog("Error: file not found " + Icon_Assist_Blue);
				}
			}
		}

		/// <summary>
		/// Static so other windows can hide the icon; it also kills any PelviDex process.
		/// </summary>
		public static void HideTray()
		{
			if (notifyIcon != null)
			{
				//刷新系统托盘
				LogHelper.WriteLog("hide tray...");
				notifyIcon.Visible = false;
			}

			StopVideoPause();
		}

		/// <summary>
		/// LFH是否开启
		/// </summary>
		/// <returns></returns>
		public bool GetLFHStart()
		{
			bool isStarted = false;
			LogHelper.WriteLog("checked LFHWinClient window");
			System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("LFHWinClient");
			if (processes != null && processes.Length != 0)
			{
				foreach (var item in processes)
				{
					if (item?.MainWindowHandle != IntPtr.Zero)//窗口句柄, 如果为0 可能是其他未知进程
					{
						LogHelper.WriteLog("lfh process is start, to enable smart engine");
						isStarted = true;
						break;
					}
				}
			}
			else
			{
				isStarted = false;
			}
			
			return isStarted;
		}

		/// <summary>
		/// If the thrown object is not an Exception, ex is null and the log line throws; the empty
		/// catch swallows that. A terminating exception ends the process with -1.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				Exception ex = e.ExceptionObject as Exception;

				string error = "UnhandledException : \n\n";
				LogHelper.WriteLog($" {e.IsTerminating}" + error + ex.Message + Environment.NewLine + ex.StackTrace);
			}
			catch { }


			if (e.IsTerminating)
			{
				Environment.Exit(-1);
			}
		}

		/// <summary>
		/// e.Handled is left false, so WPF still applies its default handling to the exception
		/// after it is logged.
		/// </summary>
		private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			var ex = e.Exception;
			if (ex != null)
			{
				LogHelper.WriteLog(ex.ToString());
			}
		}

		//检测屏幕显示分辨率
		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			//刷新系统托盘
			notifyIcon.Visible = false;
		}

		/// <summary>
		/// These wrappers pass the message to the gesture or server module and return
		/// SendMsgToModule's status code; the second SendMsgToServer overload also carries a
		/// payload string.
		/// </summary>
		public static int SendMsgToGesture(string msg)
		{
			return LPCMsgHelper.Instance.SendMsgToModule(msg, PCMMessageModule.GESTUREMODULE);
		}
		public static int SendMsgToServer(string msg)
		{
			return LPCMsgHelper.Instance.SendMsgToModule(msg, PCMMessageModule.SERVERMODULE);
		}

		public static int SendMsgToServer(string msg, string msgProto)
		{
			return LPCMsgHelper.Instance.SendMsgToModule(msg, msgProto, PCMMessageModule.SERVERMODULE);
		}

		/// <summary>
		/// Wraps the PNG in an in-memory ICO file: a 6-byte header, one 16-byte directory entry,
		/// then the PNG bytes.
		/// </summary>
		public static System.Drawing.Icon GetTrayIcon()
		{
			
			System.Drawing.Image image = System.Drawing.Image.FromFile(AppDomain.CurrentDomain.BaseDirectory + "\\Res\\Image\\AssistBlue.png");

			if (image == null)
				return new System.Drawing.Icon(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Res", "Image", "tray_auto.ico"));
			using (image)
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				using (System.IO.MemoryStream iconstream = new System.IO.MemoryStream())
				{
					image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					using (System.IO.BinaryWriter iconWriter = new System.IO.BinaryWriter(iconstream))
					{
						// Header: reserved 0, type 1 (icon), image count 1.
						iconWriter.Write((short)0);
						iconWriter.Write((short)1);
						iconWriter.Write((short)1);
						// Width and height are cast to byte; 256 becomes 0, which the ICO format
						// reads as 256, while larger sizes wrap.
						iconWriter.Write((byte)image.Width);
						iconWriter.Write((byte)image.Height);
						iconWriter.Write((byte)0);    // number of colors
						iconWriter.Write((byte)0);    // reserved
						iconWriter.Write((short)0);   // color planes
						iconWriter.Write((short)32);  // bits per pixel
						iconWriter.Write((int)ms.Length);
						// The image data offset is 22, which is the 6-byte header plus the 16-byte
						// entry.
						iconWriter.Write(22);
						iconWriter.Write(ms.ToArray());
						iconWriter.Flush();
						// The stream is rewound so the Icon constructor reads from the header.
						iconWriter.Seek(0, System.IO.SeekOrigin.Begin);
						return new System.Drawing.Icon(iconstream);
					}
				}
			}
		}

		/// <summary>
		/// 初始化托盘图标
		/// </summary>
		private void InitialNotifyIcon(bool showTray)
		{
			try
			{
				LogHelper.WriteLog("GetITSStatus");
				// If GetITSStatus or the send below throws, the catch replaces notifyIcon with one
				// using tray_auto.ico.
				notifyIcon = new System.Windows.Forms.NotifyIcon()
				{
					Text = "智能引擎",
					Icon = GetITSStatus(),
				};

				LPCMsgHelper.Instance.SendMsgToModule("get_its_mode_tray", PCMMessageModule.ITSMODULE);
			}
			catch (Exception ex)
			{
				LogHelper.Error(ex);
				string autoIconPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Res", "Image", "tray_auto.ico");
				notifyIcon = new System.Windows.Forms.NotifyIcon()
				{
					Text = "智能引擎",
					Icon = new System.Drawing.Icon(autoIconPath),
				};
			}

			if (notifyIcon != null)
			{
				notifyIcon.MouseClick -= notifyIcon_MouseClick;
				notifyIcon.MouseClick += notifyIcon_MouseClick;
				notifyIcon.Visible = showTray;
			}
		}

		System.Windows.Forms.Timer timer;
		/// <summary>
		/// 初始化列表
		/// </summary>
		private void InitialMsgList()
		{
			// A missing value reads as -1, so the GPU message is queued only when SystemErrorValue
			// is exactly 1 and RestoreSystemError is anything but 1.
			if (GetLocalMachineRegValue(@"SOFTWARE\Evritra\SmartEngine\ModuleSettings\GPU", "SystemErrorValue") == 1
				&& GetLocalMachineRegValue(@"SOFTWARE\Evritra\SmartEngine\ModuleSettings\GPU", "RestoreSystemError") != 1)
			{
				MsgList.Add("GPUOverlockMsg");
			}

			// Any queued message starts a 500 ms flash; currentIcon is captured first so the flash
			// can alternate with it.
			if (MsgList.Count > 0)//图标闪烁
			{
				currentIcon = notifyIcon.Icon;
				timer = new System.Windows.Forms.Timer();
				timer.Interval = 500;
				timer.Tick += Timer_Tick;
				timer.Start();
			}
		}

		private int index = 1;
		private bool flashstatus = false;
		/// <summary>
		/// Loaded once, when the class is initialised.
		/// </summary>
		private static System.Drawing.Icon transparencyTrayIcon = new System.Drawing.Icon(string.Concat(AppDomain.CurrentDomain.BaseDirectory, "Res/Image/tray_transparency.ico"));
		private System.Drawing.Icon currentIcon;
		/// <summary>
		/// Alternates every 500 ms between currentIcon and the transparent icon, so one full blink
		/// takes 1 s. Once MsgList is empty, for example after a left click consumes
		/// GPUOverlockMsg, the timer stops and the icon is re-read from the registry.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e)
		{
			if (MsgList.Count == 0)
			{
				timer.Stop();
				flashstatus = false;
				notifyIcon.Icon = GetITSStatus();
				return;
			}

			if (flashstatus)
			{
				notifyIcon.Icon = currentIcon;

			}
			else
			{
				notifyIcon.Icon = transparencyTrayIcon;
			}

			flashstatus = !flashstatus;
		}


		/// <summary>
		/// Static and shared by InitialMsgList, Timer_Tick and the click handler; only the Remove
		/// in the click handler takes its lock.
		/// </summary>
		private static System.Collections.Generic.List<string> MsgList = new System.Collections.Generic.List<string>();

		/// <summary>
		/// 托盘图标点击
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// While LFH is running, any mouse button shows the LFH message instead of the menu or
			// home screen.
			if (GetLFHStart())
			{
				if (lFHMessage == null)
					lFHMessage = new LFHMessage();

				if (lFHMessage != null)
					lFHMessage?.Hide();

				lFHMessage.ShowMessage();
			}
			else if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				LogHelper.WriteLog("Left click on the tray, show home");
				try
				{
					// A pending GPU message is consumed once: the warning window is shown and
					// SmartAssist is not launched on this click.
					if (MsgList.Count > 0 && MsgList.Last() == "GPUOverlockMsg")
					{
						//增加自动优化提醒窗口
						lock (MsgList)
						{
							MsgList.Remove("GPUOverlockMsg");
						}
						WarnWindows win = new WarnWindows();
						win.Show();
						return;
					}

					bool ret;
					// Getting ownership of the "SmartAssist" mutex means no other process holds
					// it, so the launch animation is shown. The mutex is then disposed at once, so
					// it only serves as a probe, and SmartAssist is launched either way.
					System.Threading.Mutex mutex = new System.Threading.Mutex(true, "SmartAssist", out ret);

					if (ret)
					{
						if (LaunchingView.WinAnimation == null || LaunchingView.WinAnimation?.IsShow != true)
						{
							LaunchingView.WinAnimation = new LaunchingView();
							LaunchingView.WinAnimation.Show();
						}
					}
					mutex.Dispose();
					_start_smartAssist();
				}
				catch (Exception ex)
				{
					LogHelper.WriteLog("tray menu click " + ex.Message);
				}
			}
			else if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				LogHelper.WriteLog("Right click on the tray");
				if (menu == null)
					menu = new TrayMenu();

				if (menu != null)
					menu?.Hide();

				menu.ShowCurrentMenu();
			}
		}

		/// <summary>
		/// Takes the executable path up to the first "SmartEngineTray", for example
		/// C:\App\SmartEngineTray\SmartEngineTray.exe gives C:\App\, and starts SmartAssist.exe
		/// there elevated with "TrayStartUp". If the name is not in the path, Substring throws and
		/// the click handler logs it.
		/// </summary>
		private void _start_smartAssist()
		{
			string path = System.Windows.Forms.Application.ExecutablePath;
			LogHelper.WriteLog("CurrentDirectory: " + Environment.CurrentDirectory + ",ExecutablePath:" + path);
			int trayIndex = path.IndexOf("SmartEngineTray");
			string shortPath = path.Substring(0, trayIndex);

			System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
			startInfo.WorkingDirectory = Environment.CurrentDirectory;
			startInfo.FileName = shortPath + "SmartAssist.exe";
			startInfo.UseShellExecute = true;
			startInfo.Verb = "runas";
			startInfo.Arguments = "TrayStartUp";
			new System.Diagnostics.Process { StartInfo = startInfo }.Start();
		}

		DispatcherTimer timerGC;
		//清理进程内存
		private void GCClean_Init()
		{
			//执行清理进程内存
			if (timerGC == null)
			{
				// The first clean runs on a thread-pool continuation 3 s after start, and then the
				// timer cleans every minute on the UI thread.
				timerGC = new DispatcherTimer();
				timerGC.Tick += GCClean_Tick;
				timerGC.Interval = TimeSpan.FromMinutes(1);
				timerGC.Start();
				//run at startup
				System.Threading.Tasks.Task.Delay(3000).ContinueWith(t =>
				{
					RunGCClean();
				});

			}

		}

		private void GCClean_Tick(object sender, EventArgs e)
		{
			// Each tick cleans twice: once queued at Background priority, so it runs after pending
			// UI work, and once directly.
			Action ac = RunGCClean;
			this.Dispatcher.BeginInvoke(ac, System.Windows.Threading.DispatcherPriority.Background, new object[] { });
			RunGCClean();
		}
		/// <summary>
		/// Forces a full collection and then trims the working set with the -1, -1 convention; any
		/// exception is logged.
		/// </summary>
		public static void RunGCClean()
		{
			try
			{
				GC.Collect();
				SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(ex.ToString());
			}
		}

		/// <summary>
		/// Arguments are compared after ToUpper, so "showhome", "-ShowHome" and "/SHOWHOME" all
		/// match. A single argument naming an existing file also signals SmartHomeEvent. Each event
		/// is set only if another process has already created it; otherwise the argument has no
		/// effect.
		/// </summary>
		void CallEvent(string[] cmds)
		{
			for (int i = 0; i < cmds.Length; i++)
			{
				string cmd = cmds[i].ToUpper();
				if (cmd == "SHOWHOME" || cmd == "-SHOWHOME" || cmd == "/SHOWHOME" || (System.IO.File.Exists(cmd) && cmds.Length <= 1))
				{
					System.Threading.EventWaitHandle mutEvnt;
					if (System.Threading.EventWaitHandle.TryOpenExisting("SmartHomeEvent", out mutEvnt))
					{
						mutEvnt.Set();
					}
				}
				else if (cmd == "SHOWASSIST" || cmd == "-SHOWASSIST" || cmd == "/SHOWASSIST")
				{
					System.Threading.EventWaitHandle mutEvnt;
					if (System.Threading.EventWaitHandle.TryOpenExisting("SmartAssistEvent", out mutEvnt))
					{
						mutEvnt.Set();
					}
				}
			}
		}
	}
}
