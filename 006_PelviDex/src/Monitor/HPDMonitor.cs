/*
 * Watches a registry value that reports whether the user is present and, when it changes, pauses
 * or resumes matched video through SmartVideoPauseService. StartListener starts a thread that runs
 * RegNotify. RegNotify waits on a registry change event and a terminate event, reads the new
 * status value and routes it to LeaveDetectedHandler or PresentDetectedHandler. Session lock and
 * unlock events update isCurrentLocked, which the present handler polls so that playback resumes
 * only after an unlock. GlobalVar.HPDServiceStatus holds the last state, so a repeated
 * notification of the same state is ignored.
 */
using System;
using System.Linq;
using System.Threading;
using PelviDex.SmartVideoPause;
using PelviDex.Utils;
using Microsoft.Win32;
using PluginAPI;
using PelviDex.Models;

namespace PelviDex.Monitor
{
    public class HPDMonitor
    {
        /// <summary>
        /// Guards lazy creation of the shared instance in Instance.
        /// </summary>
        static object syncRoot = new object();
        /// <summary>
        /// Static, so every HPDMonitor shares it; StartListener sets it, StopListener clears it,
        /// and RegNotify's loop ends once it is false.
        /// </summary>
        static bool isListening = false;
        private static HPDMonitor instance;
        private WindowsSession session;
        /// <summary>
        /// Written by session_StateChanged on session lock or unlock, and read by
        /// PresentDetectedHandler's polling loop on the listener thread.
        /// </summary>
        private bool isCurrentLocked;
        /// <summary>
        /// Created inside RegNotify on the listener thread, so it is null until that thread has
        /// started.
        /// </summary>
        private SmartVideoPauseService smartVideoPauseService;
        private int leaveDetectCount;
        /// <summary>
        /// Created in RegNotify only when the key opens; until then it stays IntPtr.Zero, which is
        /// the handle StopListener would signal.
        /// </summary>
        private IntPtr terminateEvent = IntPtr.Zero;

        public static HPDMonitor Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from creating two
                // instances.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new HPDMonitor();
                    }
                }
                return instance;
            }
        }

        public HPDMonitor()
        {
            session = new WindowsSession();
        }

        public void StartListener(int threadId = 0)
        {
            // isListening stops a second listener thread from starting until StopListener runs.
            if (isListening)
            {
                return;
            }
            isListening = true;

            // RegNotify blocks in an infinite wait, so it runs on its own thread and StartListener
            // returns at once.
            var t = new Thread(() =>
            {
                RegNotify();
            });
            t.Start();

            // Subscribed after the thread starts, so a lock that happens before this line is not
            // recorded in isCurrentLocked.
            session.StateChanged += session_StateChanged;
        }

        /// <summary>
        /// isListening is cleared before terminateEvent is signalled. The woken loop then sees the
        /// flag and exits instead of re-arming the notification.
        /// </summary>
        public void StopListener()
        {
            isListening = false;
            RegistryHelper.SetEvent(terminateEvent);
            session.Dispose();
        }

        private void RegNotify()
        {
            // The service and the plugin data channel are set up on this thread before any status
            // change can be handled.
            smartVideoPauseService = new SmartVideoPauseService();
            PluginAPI.BDataMethod.Init();
            int nCount = 0;
            IntPtr hpdStateEvent = IntPtr.Zero;
            IntPtr[] listenEvents = null;

            IntPtr hKey = IntPtr.Zero;
            // Opens the status key in the 64-bit view and yields hKey for the notification. A
            // nonzero result leaves nCount at 0, so the loop below exits on its first pass.
            if (RegistryHelper.RegOpenKeyEx(RegistryHelper.HKEY_LOCAL_MACHINE, GlobalVar.RegPath_HPDStatus,
                                                                RegistryHelper.RegOption.NonVolatile, RegistryHelper.RegSAM.WOW64_64Key | RegistryHelper.RegSAM.Read, ref hKey) == 0)
            {
                // Both events are auto-reset and start unsignalled, so each signal wakes one wait
                // and then clears itself.
                hpdStateEvent = RegistryHelper.CreateEvent(IntPtr.Zero, false, false, null);
                terminateEvent = RegistryHelper.CreateEvent(IntPtr.Zero, false, false, null);
                nCount = 1;

                // Order matters: the wait returns 0 for hpdStateEvent and 1 for terminateEvent,
                // and only 0 leads to a registry read.
                listenEvents = new IntPtr[] { hpdStateEvent, terminateEvent };
                LogHelper.WriteLog("HPD video RegNotify RegOpenKeyEx success");
            }

            // Notifies when subkeys are added or deleted and when attributes, values or security
            // change.
            int nFilter = RegistryHelper.REG_NOTIFY_CHANGE_NAME |
                            RegistryHelper.REG_NOTIFY_CHANGE_ATTRIBUTES |
                            RegistryHelper.REG_NOTIFY_CHANGE_LAST_SET |
                            RegistryHelper.REG_NOTIFY_CHANGE_SECURITY;

            while (true)
            {
                try
                {
                    // Checked at the top of each pass, so after StopListener the loop ends the
                    // next time the wait wakes.
                    if ((nCount == 0) || (!isListening))
                    {
                        LogHelper.WriteLog("HPDStatusmMonitor: can not start");
                        break;
                    }
                    // A registry change notification fires only once, so it is re-armed on every
                    // pass before waiting. The true arguments watch the whole subtree and signal
                    // hpdStateEvent without blocking.
                    RegistryHelper.RegNotifyChangeKeyValue(hKey, true, nFilter, hpdStateEvent, true);

                    // The result is the index of the signalled handle. Any result other than 0,
                    // including a stop, is only logged before the loop checks isListening again.
                    uint nTrigger = RegistryHelper.WaitForMultipleObjects(2, listenEvents, false, uint.MaxValue); //INFINITE
                    if (nTrigger == 0)
                    {
                        // Reads through the 64-bit view, matching the WOW64_64Key access used for
                        // the notification, so the value read is the one being watched.
                        RegistryKey regHKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                        if (nCount == 1)
                        {
                            using (RegistryKey regSubKey = regHKLM.OpenSubKey(GlobalVar.RegPath_HPDStatus))
                            {
                                // GetValue returns -1 when the value is absent; -1, and any value
                                // other than 0, 1, 3 or 4, falls through every branch and changes
                                // nothing.
                                int nValue = (int)(regSubKey?.GetValue(GlobalVar.RegKey_HPDStatus, -1));
                                if (nValue == 0)
                                {
                                    // 0 marks the feature as not supported; no video action
                                    // follows.
                                    GlobalVar.HPDServiceStatus = HPDServiceStatusType.NotSupport;
                                }
                                else if (nValue == 3)
                                {
                                    // Reports the presence change before handling it: 1 when the
                                    // user is back, 0 when the user has left.
                                    PluginAPI.BDataMethod.reportEvent("SA0005", "Value", "1");
                                    LogHelper.WriteLog("people is come back...");
                                    // Runs synchronously on this thread, so while it waits for an
                                    // unlock no further registry notification is handled.
                                    PresentDetectedHandler();
                                }
                                else if (nValue == 4)
                                {
                                    PluginAPI.BDataMethod.reportEvent("SA0005", "Value", "0");
                                    LogHelper.WriteLog("people is leave...");
                                    LeaveDetectedHandler();
                                }
                                else if (nValue == 1)
                                {
                                    // 1 is only logged; HPDServiceStatus keeps its previous value.
                                    LogHelper.WriteLog("windows is locking...");
                                }
                                regSubKey.Close();
                            }
                        }
                        regHKLM.Close();
                    }
                    else
                    {
                        // Reached on terminateEvent (index 1) or on any other wait result; the
                        // loop then checks isListening again.
                        LogHelper.WriteLog("trigger:" + nTrigger);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop goes on, re-arming the notification on the
                    // next pass.
                    LogHelper.WriteLog("HPDMonitor RegNotify Error: " + ex.Message);
                }
                finally
                {
                    leaveDetectCount = 0;
                }
            }
        }

        private void session_StateChanged(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            // Only lock and unlock change isCurrentLocked; other reasons, such as logon or remote
            // connect, are only logged.
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    {
                        isCurrentLocked = true;
                    }
                    break;
                case SessionSwitchReason.SessionUnlock:
                    {
                        isCurrentLocked = false;
                    }
                    break;
                default:
                    {

                    }
                    break;
            }
            LogHelper.WriteLog($"HPDServiceStatus: session changed {e.Reason}, GlobalVar.HPDServiceStatus= {GlobalVar.HPDServiceStatus}, isCurrentLocked: {isCurrentLocked}");
        }

        private void LeaveDetectedHandler()
        {
            try
            {
                // Acts only on a transition into LeaveDetect, so a repeated leave notification
                // does nothing. The status is set before pausing, so it stays set even if the
                // pause throws.
                if (GlobalVar.HPDServiceStatus != HPDServiceStatusType.LeaveDetect)
                {
                    GlobalVar.HPDServiceStatus = HPDServiceStatusType.LeaveDetect;
                    smartVideoPauseService.SetAllMatchedVideoPause();
                }
            }
            catch (Exception ex)
            {

                LogHelper.WriteLog("HPDMonitor LeaveDetectedHandler Error: " + ex.Message);
            }
        }

        void PresentDetectedHandler()
        {
            try
            {
                // Acts only on a transition into PresentDetect; a repeated present notification
                // only logs the current status.
                if (GlobalVar.HPDServiceStatus != HPDServiceStatusType.PresentDetect)
                {
                    GlobalVar.HPDServiceStatus = HPDServiceStatusType.PresentDetect;
                    session.IsLocked();
                    // While the session is locked, playback waits: the loop polls isCurrentLocked
                    // every 500 ms until session_StateChanged records an unlock, then waits one
                    // more second before resuming.
                    if (isCurrentLocked)
                    {
                        int nCount = 0;

                        while (true)
                        {
                            if (!isCurrentLocked)
                            {
                                Thread.Sleep(1000);
                                smartVideoPauseService.SetAllMatchedVideoPlay();
                                break;
                            }
                            Thread.Sleep(500);
                            nCount++;
                        }
                    }
                    else
                    {
                        // The session is unlocked, so playback resumes at once.
                        smartVideoPauseService.SetAllMatchedVideoPlay();
                    }

                }
                else
                {
                    LogHelper.WriteLog("people is bomb " + GlobalVar.HPDServiceStatus.ToString());
                }


            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("HPDMonitor PresentDetectedHandler Error: " + ex.Message);
            }
            finally
            {

            }
        }

        private void GetHPDRegStatus()
        {
            try
            {
                var regKey = Registry.LocalMachine.OpenSubKey(GlobalVar.RegPath_HPDStatus, true);
                if (regKey != null)
                {
                    var result = regKey.GetValueNames().Where(x =>
                    {
                        var nValue = (String)(regKey.GetValue(x));
                        return nValue == GlobalVar.RegKey_HPDStatus;
                    }).FirstOrDefault();
                    regKey.Close();
                }

            }
            catch (Exception ex)
            {

            }

        }
    }
}
