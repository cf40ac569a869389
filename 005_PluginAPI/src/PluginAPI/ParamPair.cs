using System.Runtime.InteropServices;

namespace PluginAPI
{
    /// <summary>
    /// One key and value of a usage event, passed to DataPlugin as UTF-16 string pointers.
    /// </summary>
    public struct ParamPair
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string Key;

        [MarshalAs(UnmanagedType.LPTStr)]
        public string Value;
    }
}
