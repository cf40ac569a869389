// Stand-in for the product's Windows service (EvritraSmartService), which can't be had: a console
// program that routes PCMMessages between the clients of a local named pipe and commands nothing.
// Usage: MessageService [PIPE_NAME]   (default: LPCMsgHelper's pipe name)
// A client's "register" message makes it the client of that message's module; every other message
// goes to the client registered for its Msgmodule. A line typed on standard input,
// "MODULE CATEGORY [PAYLOAD]", is sent to that module's client with the payload as UTF-8.
using PluginAPI;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;

namespace MessageService
{
    class Program
    {
        static readonly Dictionary<PCMMessageModule, Stream> clients = new Dictionary<PCMMessageModule, Stream>();

        static void Main(string[] args)
        {
            string pipeName = args.Length > 0 ? args[0] : LPCMsgHelper.PipeName;
            var listener = new Thread(() => Listen(pipeName));
            listener.IsBackground = true;
            listener.Start();
            Console.WriteLine("listening on pipe " + pipeName);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                PCMMessageModule module;
                if (parts.Length < 2 || !Enum.TryParse(parts[0], out module))
                {
                    Console.WriteLine("usage: MODULE CATEGORY [PAYLOAD], MODULE one of " + string.Join(", ", Enum.GetNames(typeof(PCMMessageModule))));
                    continue;
                }
                Route(new PCMMessage
                {
                    Msgmodule = module,
                    Msgcategory = parts[1],
                    Messageproto = Encoding.UTF8.GetBytes(parts.Length > 2 ? parts[2] : ""),
                });
            }
        }

        static void Listen(string pipeName)
        {
            while (true)
            {
                var client = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                client.WaitForConnection();
                var reader = new Thread(() => Serve(client));
                reader.IsBackground = true;
                reader.Start();
            }
        }

        static void Serve(Stream client)
        {
            try
            {
                PCMMessage msg;
                while ((msg = Serializer.DeserializeWithLengthPrefix<PCMMessage>(client, PrefixStyle.Base128)) != null)
                {
                    if (msg.Msgcategory == "register")
                    {
                        lock (clients)
                        {
                            clients[msg.Msgmodule] = client;
                        }
                        Console.WriteLine("registered " + msg.Msgmodule);
                    }
                    else
                    {
                        Route(msg);
                    }
                }
            }
            catch (IOException)
            {
            }
            lock (clients)
            {
                foreach (var module in clients.Where(c => c.Value == client).Select(c => c.Key).ToList())
                {
                    clients.Remove(module);
                    Console.WriteLine("unregistered " + module);
                }
            }
        }

        static void Route(PCMMessage msg)
        {
            lock (clients)
            {
                Stream client;
                if (clients.TryGetValue(msg.Msgmodule, out client))
                {
                    try
                    {
                        Serializer.SerializeWithLengthPrefix(client, msg, PrefixStyle.Base128);
                        client.Flush();
                        Console.WriteLine("routed " + msg.Msgcategory + " to " + msg.Msgmodule);
                        return;
                    }
                    catch (IOException)
                    {
                    }
                }
                Console.WriteLine("dropped " + msg.Msgcategory + " for " + msg.Msgmodule + ": no client");
            }
        }
    }
}
