/*
 * Writes and reads values through RegeditHelper in the current-user and local-machine hives, and
 * checks the fallback each getter returns for a missing value or key. A further fact points the
 * program-data folder elsewhere and checks that LogEncryption writes a readable line into its log
 * there.
 */
using System;
using System.IO;
using Microsoft.Win32;
using PluginAPI;
using Xunit;

namespace Tests
{
    public class PluginApiTests
    {
        /// <summary>
        /// A new GUID subkey per run keeps values left from earlier runs from satisfying the reads.
        /// </summary>
        static readonly string KeyPath = @"SOFTWARE\Evritra\SmartEngineTests\" + Guid.NewGuid().ToString("N");

        [Fact]
        public void CurrentUserValueReadsBackAndMissingGivesTheDefault()
        {
            RegeditHelper.SetCurrentUserRegValue(KeyPath, "se_apswitch_notips", "2026-12-14", RegistryValueKind.String);

            Assert.Equal("2026-12-14", RegeditHelper.GetCurrentUserRegValue(KeyPath, "se_apswitch_notips", "2022-11-10"));
            Assert.Equal("2022-11-10", RegeditHelper.GetCurrentUserRegValue(KeyPath, "absent", "2022-11-10"));
            Assert.Equal("2022-11-10", RegeditHelper.GetCurrentUserRegValue(KeyPath + @"\absent", "se_apswitch_notips", "2022-11-10"));
        }

        [Fact]
        public void LocalMachineDwordWrittenFromAStringReadsBack()
        {
            // The value is passed as the string "1" with kind DWord and must read back as the
            // integer 1, while an absent value reads as -1.
            RegeditHelper.SetLocalMachineRegValue64(KeyPath, "RestoreSystemError", 1.ToString(), RegistryValueKind.DWord);

            Assert.Equal(1, RegeditHelper.GetLocalMachineRegValue(KeyPath, "RestoreSystemError"));
            Assert.Equal(-1, RegeditHelper.GetLocalMachineRegValue(KeyPath, "absent"));
        }

        [Fact]
        public void PlainLogLineStandsInTheLogFile()
        {
            string programData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The name LogEncryption reads; Windows ignores its case.
            Environment.SetEnvironmentVariable("Programdata", programData);
            // The static flag is set to 0 before the logger is built, and with it at 0 the test
            // expects the logged text to be readable in the file.
            LogEncryption.g_evritra_log_encryped = 0;
            int errorcode = 0;
            var log = new LogEncryption(ref errorcode, "PluginApiTests");

            Assert.Equal(0, log.Info("tray started"));

            Assert.StartsWith(Path.Combine(programData, "Evritra", "SmartEngine", "logs"), log.GetLogPath());
            Assert.Contains("tray started", File.ReadAllText(log.GetLogPath()));
        }
    }
}
