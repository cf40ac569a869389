/*
 * Checks the built-in list of video players in SmartVideoPauseService, and its matching of running
 * processes against that list. It also checks that the status enum numbering lines up with the
 * stored registry values. The matching test starts a real process named like a listed player and
 * expects the service to find that exact process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PelviDex.Models;
using PelviDex.SmartVideoPause;
using Xunit;

namespace Tests
{
    public class PelviDexTests
    {
        [Fact]
        public void BuiltInListHasTheSixSupportedPlayers()
        {
            var players = new SmartVideoPauseService().VideoClientList;

            // Each entry is rendered as process name and window process name joined by a slash, so
            // an empty window name leaves a trailing slash.
            Assert.Equal(
                new[] { "LePlayer/", "YoukuNplayerEvritra/YoukuDesktopEvritra", "YoukuNplayer/YoukuDesktop", "YoukuNplayer/YoukuMini", "realplay/", "KMPlayer64/" },
                players.Select(p => p.ProcessName + "/" + p.WindowProcessName));
            Assert.True(players[0].SpecialPlayer);
            Assert.All(players, p => Assert.Equal("0x20", p.HotkeyPause));
        }

        [Fact]
        public void RunningPlayerIsMatchedWithItsProcess()
        {
            string realplay = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "realplay");
            Directory.CreateDirectory(Path.GetDirectoryName(realplay));
            // A copy of /bin/sleep named realplay is a harmless process whose name matches a list
            // entry; it needs chmod +x to start, and sleeping 60 seconds keeps it alive while the
            // service scans.
            File.Copy("/bin/sleep", realplay);
            using (var player = Process.Start(new ProcessStartInfo("/bin/chmod", "+x " + realplay) { UseShellExecute = false }))
            {
                player.WaitForExit();
            }
            using (var player = Process.Start(new ProcessStartInfo(realplay, "60") { UseShellExecute = false }))
            {
                try
                {
                    var matched = new SmartVideoPauseService().GetMatchedBackgroundVideoProcessList();

                    // Exactly one realplay match is allowed, and it must wrap the process started
                    // here, not another of the same name.
                    var client = Assert.Single(matched, c => c.ProcessName == "realplay");
                    Assert.Equal(player.Id, client.Process.Id);
                }
                finally
                {
                    player.Kill();
                }
            }
        }

        [Fact]
        public void StatusNumberingMeetsTheRegistryValues()
        {
            // HPDMonitor reads 0 not supported, 1 locking, 3 back, 4 left; the pause service casts
            // the same value.
            Assert.Equal(HPDServiceStatusType.NotSupport, (HPDServiceStatusType)0);
            Assert.Equal(HPDServiceStatusType.LockScreen, (HPDServiceStatusType)1);
            Assert.Equal(HPDServiceStatusType.PresentDetect, (HPDServiceStatusType)3);
            Assert.Equal(HPDServiceStatusType.LeaveDetect, (HPDServiceStatusType)4);
            Assert.Equal(HPDServiceStatusType.UnKnown, (HPDServiceStatusType)(int)VideoStateType.UnKnown);
        }
    }
}
