using PelviDex.Monitor;
using PluginAPI;

namespace PelviDex
{
    class Program
    {
        /// <summary>
        /// The listener thread started here keeps the process alive.
        /// </summary>
        static void Main()
        {
            LogHelper.InitLogWithName("PelviDex");
            HPDMonitor.Instance.StartListener();
        }
    }
}
