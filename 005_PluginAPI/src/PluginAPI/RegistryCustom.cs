/*
 * Reads and writes integer values under HKEY_LOCAL_MACHINE in the 64-bit registry view, logging
 * failures through LogHelper instead of throwing.
 */
using Microsoft.Win32;
using System;

namespace PluginAPI
{
    public class RegistryCustom
    {
        /// <summary>
        /// 指定注册表项写值
        /// </summary>
        public static void SetLocalMachineRegValue(string path, string property, int value)
        {

            try
            {
                // The 64-bit view is used even from a 32-bit process, so values are not redirected
                // under WOW6432Node.
                var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

                using (var key = localKey.OpenSubKey(path, true))
                {
                    if (key != null)
                    {
                        // An int value is stored as REG_DWORD; a denied write is caught and logged
                        // below.
                        key.SetValue(property, value);
                    }
                    else
                    {
                        //建立一个项
                        localKey.CreateSubKey(path)?.Dispose();
                        // The key was just created, so it is reopened writable to store the value.
                        using (var newkey = localKey.OpenSubKey(path, true))
                        {
                            newkey.SetValue(property, value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // LogHelper.Error drops the entry unless the log was initialised earlier.
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// 读取注册表项
        /// </summary>
        public static int GetLocalMachineRegValue(string path, string property)
        {
            // Stays -1 when the key or value is missing or the read fails.
            int localReadValue = -1;


            try
            {
                var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

                // Opened read-only, so a read needs no write access.
                using (var key = localKey.OpenSubKey(path, false))
                {
                    // A value that is not a DWORD makes the cast throw; the catch logs it and -1
                    // is returned.
                    if (key != null)
                    {
                        //读写子项
                        localReadValue = (int)key.GetValue(property, localReadValue);
                    }
                    else
                    {
                        using (var newkey = localKey.OpenSubKey(path, false))
                        {
                            if (newkey != null)
                            {
                                localReadValue = (int)newkey.GetValue(property, localReadValue);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);

            }
            return localReadValue;
        }
    }
}
