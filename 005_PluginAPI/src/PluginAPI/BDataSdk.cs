/*
 * P/Invoke declarations for the native DataPlugin.dll analytics library, using cdecl and UTF-16
 * strings.
 */
using System.Runtime.InteropServices;

namespace PluginAPI
  {
        public class BDataSdk
        {
            public const string Bigdata = "DataPlugin.dll";

            [DllImport(Bigdata, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern int LM_SetAppKey(string appkey);
            /// <summary>
            /// The managed name LM_Init binds to the exported entry LM_Initd.
            /// </summary>
            [DllImport(Bigdata, EntryPoint = "LM_Initd", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern int LM_Init();

            [DllImport(Bigdata, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern int LM_Finish();

            /// <summary>
            /// This overload passes a single pair by reference. BDataMethod uses the array overload
            /// below and passes the array length as pairCount.
            /// </summary>
            [DllImport(Bigdata, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern uint LM_TrackEvent(string category, string action, string label, int labelValue,int pairCount, ref ParamPair pairs);

            [DllImport(Bigdata, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern uint LM_TrackEvent(string category, string action, string label, int labelValue, int pairCount, ParamPair[] pairs);
    }
}
