using Microsoft.Win32;
using System;

namespace PelviDex.Monitor
{
    /// <summary>
    /// Follows the Windows session's switches (lock, unlock, logon...) and remembers whether it
    /// was last seen locked.
    /// </summary>
    public class WindowsSession : IDisposable
    {
        private bool isLocked;

        public event SessionSwitchEventHandler StateChanged;

        public WindowsSession()
        {
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                isLocked = true;
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                isLocked = false;
            }
            StateChanged?.Invoke(this, e);
        }

        public bool IsLocked()
        {
            return isLocked;
        }

        public void Dispose()
        {
            SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
        }
    }
}
