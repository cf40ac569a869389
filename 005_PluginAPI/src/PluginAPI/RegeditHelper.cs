using Microsoft.Win32;
using System;

namespace PluginAPI
{
    /// <summary>
    /// RegistryCustom's HKLM helpers plus the current user's values and typed writes to HKLM's
    /// 64-bit view. Failures are logged and swallowed.
    /// </summary>
    public class RegeditHelper : RegistryCustom
    {
        /// <summary>
        /// 读取当前用户注册表项. A missing key or value gives defaultValue.
        /// </summary>
        public static object GetCurrentUserRegValue(string path, string property, object defaultValue)
        {
            object value = defaultValue;
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(path, false))
                {
                    if (key != null)
                    {
                        value = key.GetValue(property, defaultValue);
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
        /// 当前用户注册表项写值, creating the key when it is missing.
        /// </summary>
        public static void SetCurrentUserRegValue(string path, string property, object value, RegistryValueKind valueKind)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(path))
                {
                    key.SetValue(property, value, valueKind);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// 指定注册表项写值 in HKLM's 64-bit view, creating the key when it is missing. The value
        /// is converted to valueKind, so the string "1" is stored as the DWORD 1.
        /// </summary>
        public static void SetLocalMachineRegValue64(string path, string property, object value, RegistryValueKind valueKind)
        {
            try
            {
                var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                using (var key = localKey.CreateSubKey(path))
                {
                    key.SetValue(property, value, valueKind);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }
}
