using ProtoBuf;
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace PluginAPI
{
    /// <summary>
    /// Messaging with the service over a local named pipe. Each message is one PCMMessage written
    /// with protobuf-net's length prefix. Every method returns 0 on success and -1 when the service
    /// is not there.
    /// </summary>
    public class LPCMsgHelper
    {
        /// <summary>
        /// The service's pipe.
        /// </summary>
        public static string PipeName = "SmartEngineMsg";

        private const int ConnectTimeout = 1000; // ms

        public static LPCMsgHelper Instance { get; } = new LPCMsgHelper();

        /// <summary>
        /// The name this process gave Initialize.
        /// </summary>
        protected static string ClientName;

        private NamedPipeClientStream pipe;
        private readonly object sendLock = new object();

        protected LPCMsgHelper()
        {
        }

        public static int Initialize(string name)
        {
            ClientName = name;
            lock (Instance.sendLock)
            {
                return Instance.Connect();
            }
        }

        private int Connect()
        {
            if (pipe != null && pipe.IsConnected)
            {
                return 0;
            }
            try
            {
                // Asynchronous, so the reading thread and a writer can use the pipe at once.
                var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                client.Connect(ConnectTimeout);
                pipe = client;
                return 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("LPC connect " + PipeName + " failed: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Registers this client as module, then hands every message the service sends to
        /// callback, through the SynchronizationContext current now when there is one, else on
        /// the reading thread.
        /// </summary>
        public int RegisterClient(Action<PCMMessage> callback, PCMMessageModule module)
        {
            if (SendMessage(new PCMMessage { Msgmodule = module, Msgcategory = "register" }) != 0)
            {
                return -1;
            }
            var context = SynchronizationContext.Current;
            var stream = pipe;
            var reader = new Thread(() =>
            {
                try
                {
                    PCMMessage msg;
                    while ((msg = Serializer.DeserializeWithLengthPrefix<PCMMessage>(stream, PrefixStyle.Base128)) != null)
                    {
                        if (context != null)
                        {
                            context.Post(m => callback((PCMMessage)m), msg);
                        }
                        else
                        {
                            callback(msg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("LPC read failed: " + ex.Message);
                }
                LogHelper.WriteLog("LPC connection closed");
            });
            reader.IsBackground = true;
            reader.Start();
            return 0;
        }

        public int SendMessage(PCMMessage msg)
        {
            lock (sendLock)
            {
                if (Connect() != 0)
                {
                    return -1;
                }
                try
                {
                    Serializer.SerializeWithLengthPrefix(pipe, msg, PrefixStyle.Base128);
                    pipe.Flush();
                    return 0;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("LPC send " + msg.Msgcategory + " failed: " + ex.Message);
                    return -1;
                }
            }
        }

        public int SendMsgToModule(string command, PCMMessageModule module)
        {
            return SendMsgToModule(command, "", module);
        }

        /// <summary>
        /// Sends command with payload as UTF-8 bytes; without a payload the bytes are empty, never
        /// null.
        /// </summary>
        public int SendMsgToModule(string command, string payload, PCMMessageModule module)
        {
            return SendMessage(new PCMMessage
            {
                Msgmodule = module,
                Msgcategory = command,
                Messageproto = Encoding.UTF8.GetBytes(payload ?? ""),
            });
        }
    }
}
