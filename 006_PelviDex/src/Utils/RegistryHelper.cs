using Microsoft.Win32;
using PluginAPI;
using System;
using System.Runtime.InteropServices;

namespace PelviDex.Utils
{
    /// <summary>
    /// Win32 registry change notification and events, and the last pause status kept in the
    /// registry.
    /// </summary>
    public class RegistryHelper
    {
        /// <summary>
        /// Where the pause status is kept: outside the watched presence-status key, so writing it
        /// wakes no listener.
        /// </summary>
        private const string RegPath_VideoPauseStatus = @"SOFTWARE\Evritra\SmartEngine\VideoPause";

        public static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));

        public const int REG_NOTIFY_CHANGE_NAME = 0x1;
        public const int REG_NOTIFY_CHANGE_ATTRIBUTES = 0x2;
        public const int REG_NOTIFY_CHANGE_LAST_SET = 0x4;
        public const int REG_NOTIFY_CHANGE_SECURITY = 0x8;

        public enum RegOption
        {
            NonVolatile = 0x0,
        }

        [Flags]
        public enum RegSAM
        {
            Read = 0x20019,
            WOW64_64Key = 0x0100,
        }

        /// <summary>
        /// Returns 0 on success.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyExW")]
        public static extern uint RegOpenKeyEx(IntPtr hKey, string subKey, RegOption ulOptions, RegSAM samDesired, ref IntPtr hkResult);

        [DllImport("advapi32.dll")]
        public static extern int RegNotifyChangeKeyValue(IntPtr hKey, bool bWatchSubtree, int dwNotifyFilter, IntPtr hEvent, bool fAsynchronous);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "CreateEventW")]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("kernel32.dll")]
        public static extern bool SetEvent(IntPtr hEvent);

        /// <summary>
        /// Returns the index of the signalled handle.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool bWaitAll, uint dwMilliseconds);

        public static void WriteRegStatus(string name, string text)
        {
            RegeditHelper.SetLocalMachineRegValue64(RegPath_VideoPauseStatus, name, text, RegistryValueKind.String);
        }

        /// <summary>
        /// The value written by WriteRegStatus, or default (null) when absent.
        /// </summary>
        public static T GetRegStatus<T>(string name)
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(RegPath_VideoPauseStatus))
            {
                return key == null ? default(T) : (T)key.GetValue(name, default(T));
            }
        }
    }
}
