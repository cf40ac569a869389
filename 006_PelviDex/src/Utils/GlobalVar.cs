using PelviDex.Models;
using System;
using System.Runtime.InteropServices;

namespace PelviDex.Utils
{
    public class GlobalVar
    {
        /// <summary>
        /// The presence-status key under HKLM and its DWORD value, numbered as
        /// HPDServiceStatusType.
        /// </summary>
        public const string RegPath_HPDStatus = @"SOFTWARE\Evritra\SmartEngine\ModuleSettings\HPD";
        public const string RegKey_HPDStatus = "HPDStatus";

        /// <summary>
        /// Value name of the last pause status, kept by RegistryHelper.WriteRegStatus.
        /// </summary>
        public const string RegKey_LastVideoPauseTime = "LastVideoPauseTime";

        public const string VideoClient_WMPlayer = "wmplayer";

        /// <summary>
        /// The presence status last acted on.
        /// </summary>
        public static HPDServiceStatusType HPDServiceStatus = HPDServiceStatusType.UnKnown;

        public enum ShowCommands : int
        {
            SW_HIDE = 0,
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);
    }
}
