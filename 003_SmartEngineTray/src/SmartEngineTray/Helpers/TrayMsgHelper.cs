using System;
using PluginAPI;

namespace SmartEngineTray.Helpers
{
    /// <summary>
    /// The tray's messaging with the service: LPCMsgHelper's, plus the tray's own checks.
    /// </summary>
    public class TrayMsgHelper : LPCMsgHelper
    {
        /// <summary>
        /// True once an hour has passed since the install time.
        /// </summary>
        public static bool IsOOBEFinishedOneHour()
        {
            return DateTime.Now - App.GetInstallTime() >= TimeSpan.FromHours(1);
        }
    }
}
