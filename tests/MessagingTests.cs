/*
 * Starts MessageService.exe under Mono on a pipe name unique to the test, registers two clients in
 * this process, and checks that the service routes typed stdin lines and module-to-module sends to
 * the right client callback. The service's standard output paces the test: each step waits for the
 * line the service prints before going on. Two more facts check that sending fails when no service
 * is listening, and that PCMMessage survives protobuf-net length-prefixed framing.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using PluginAPI;
using ProtoBuf;
using Xunit;

namespace Tests
{
    public class MessagingTests
    {
        /// <summary>
        /// A second client in this process, beside LPCMsgHelper.Instance.
        /// </summary>
        class OtherClient : LPCMsgHelper
        {
        }

        /// <summary>
        /// ReadLine returns null once the service exits or closes its output, and the assertion
        /// then fails the test instead of looping forever; no timeout applies while the service
        /// stays silent.
        /// </summary>
        static void WaitForLine(Process service, string line)
        {
            string read;
            while ((read = service.StandardOutput.ReadLine()) != line)
            {
                Assert.NotNull(read);
            }
        }

        [Fact]
        public void ServiceRoutesTypedLinesAndModuleMessages()
        {
            // PipeName is static, so each test sets a fresh name before any client connects, and
            // runs cannot reach another test's service.
            LPCMsgHelper.PipeName = "SmartEngineMsgTest" + Guid.NewGuid().ToString("N");
            var start = new ProcessStartInfo("mono", "MessageService.exe " + LPCMsgHelper.PipeName)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var service = Process.Start(start))
            {
                try
                {
                    WaitForLine(service, "listening on pipe " + LPCMsgHelper.PipeName);
                    var ui = new BlockingCollection<PCMMessage>();
                    var server = new BlockingCollection<PCMMessage>();
                    Assert.Equal(0, LPCMsgHelper.Initialize("Tests"));
                    // Each module has its own queue, so a message sent to the wrong callback shows
                    // up as a timeout on the expected queue.
                    Assert.Equal(0, LPCMsgHelper.Instance.RegisterClient(ui.Add, PCMMessageModule.UIMODULE));
                    WaitForLine(service, "registered UIMODULE");
                    Assert.Equal(0, new OtherClient().RegisterClient(server.Add, PCMMessageModule.SERVERMODULE));
                    WaitForLine(service, "registered SERVERMODULE");

                    // The line gives the target module, then the category, then the payload; the
                    // UI client must receive the category in Msgcategory and the payload as UTF-8
                    // bytes in Messageproto.
                    service.StandardInput.WriteLine("UIMODULE OSD {\"osdimage\":\"sr_ok\"}");
                    PCMMessage typed;
                    Assert.True(ui.TryTake(out typed, 10000));
                    Assert.Equal("OSD", typed.Msgcategory);
                    Assert.Equal("{\"osdimage\":\"sr_ok\"}", Encoding.UTF8.GetString(typed.Messageproto));

                    Assert.Equal(0, LPCMsgHelper.Instance.SendMsgToModule("showHomeCmd", "Page=F1001", PCMMessageModule.SERVERMODULE));
                    PCMMessage sent;
                    Assert.True(server.TryTake(out sent, 10000));
                    Assert.Equal("showHomeCmd", sent.Msgcategory);
                    Assert.Equal("Page=F1001", Encoding.UTF8.GetString(sent.Messageproto));
                }
                finally
                {
                    service.Kill();
                }
            }
        }

        [Fact]
        public void WithoutTheServiceSendingFails()
        {
            LPCMsgHelper.PipeName = "SmartEngineMsgTest" + Guid.NewGuid().ToString("N");

            // Nothing listens on this fresh pipe name, so the send is expected to return -1.
            Assert.Equal(-1, new OtherClient().SendMsgToModule("ability", PCMMessageModule.SERVERMODULE));
        }

        [Fact]
        public void PCMMessageSurvivesLengthPrefixedFraming()
        {
            var sent = new PCMMessage
            {
                Msgmodule = PCMMessageModule.WirelessMgmtProtoType,
                Msgcategory = "connect_best_ap",
                Messageproto = Encoding.UTF8.GetBytes("{\"isconnect\":2}"),
                Identiy = 7,
            };
            var stream = new MemoryStream();
            // Base128 writes each message's length as a varint before its bytes, so two messages
            // can share one stream and each read stops at the end of its own message.
            Serializer.SerializeWithLengthPrefix(stream, sent, PrefixStyle.Base128);
            Serializer.SerializeWithLengthPrefix(stream, new PCMMessage { Msgmodule = PCMMessageModule.UIMODULE }, PrefixStyle.Base128);
            stream.Position = 0;

            var first = Serializer.DeserializeWithLengthPrefix<PCMMessage>(stream, PrefixStyle.Base128);
            var second = Serializer.DeserializeWithLengthPrefix<PCMMessage>(stream, PrefixStyle.Base128);

            Assert.Equal(PCMMessageModule.WirelessMgmtProtoType, first.Msgmodule);
            Assert.Equal("connect_best_ap", first.Msgcategory);
            Assert.Equal("{\"isconnect\":2}", Encoding.UTF8.GetString(first.Messageproto));
            Assert.Equal(7, first.Identiy);
            Assert.Equal(PCMMessageModule.UIMODULE, second.Msgmodule);
        }
    }
}
