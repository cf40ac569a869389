/*
 * Declares P/Invoke bindings for two plugin DLLs and several Win32 and Terminal Services
 * functions, plus the structs and enums they marshal. IsLocked is the one piece of managed logic.
 * It queries extended information for the active console session, copies the native buffer into
 * WTSINFOEXW and frees it, then turns the level-1 SessionFlags into a locked or not-locked answer
 * while logging the status. Struct layouts and enum orderings are read and passed by position, so
 * they must keep matching the native definitions.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using PluginAPI;

namespace SmartEngineTray
{
    public class APIWraper
    {
        #region Wrap plugin

        public const String WrapPlugin = @"WrapPlugin.dll";

        /// <summary>
        /// The caller creates the StringBuilder with a capacity of at least buff_len characters,
        /// because that is the buffer size the native side is told it may fill.
        /// </summary>
        [DllImport(WrapPlugin, EntryPoint = "GetMachineType", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetMachineType(System.Text.StringBuilder buff, int buff_len);

        [DllImport(WrapPlugin, EntryPoint = "IsEvritraSignature", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsEvritraSignature([In, MarshalAs(UnmanagedType.LPTStr)] string strAppPath);

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
        public static extern int GetWindowRect(IntPtr hwnd, out RECT lpRect);

        [DllImport("User32.dll", EntryPoint = "GetDesktopWindow")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);
        #endregion



        #region BigData DataPlugin
        public const String Bigdata = @"DataPlugin.dll";

        [DllImport(Bigdata, EntryPoint = "LM_SetAppKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LM_SetAppKey(string appkey);
        [DllImport(Bigdata, EntryPoint = "LM_Initd", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LM_Init();
        [DllImport(Bigdata, EntryPoint = "LM_Finish", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int LM_Finish();
        /// <summary>
        /// This overload passes one ParamPair by reference, so native code sees a pointer to a
        /// single pair; it matches a pairCount of 1.
        /// </summary>
        [DllImport(Bigdata, EntryPoint = "LM_TrackEvent", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LM_TrackEvent(string category, string action, string label, int labelValue, int pairCount, ref ParamPair pairs);
        /// <summary>
        /// Same entry point, taking an array; pairCount tells native code how many elements to
        /// read, e.g. a three-element array goes with pairCount 3.
        /// </summary>
        [DllImport(Bigdata, EntryPoint = "LM_TrackEvent", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LM_TrackEvent(string category, string action, string label, int labelValue, int pairCount, ParamPair[] pairs);

        public struct ParamPair
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Key;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string Value;
        }

        /// <summary>
        /// A zero hServer means the local server. On success ppBuffer points to system-allocated
        /// memory of bytesReturned bytes, which must be released with WTSFreeMemory.
        /// </summary>
        [DllImport("Wtsapi32.dll", EntryPoint = "WTSQuerySessionInformationW", CharSet = CharSet.Unicode)]
        public static extern bool WTSQuerySessionInformationW(
            IntPtr hServer, UInt32 SessionId, WTS_INFO_CLASS WTSInfoClass, ref IntPtr ppBuffer, ref UInt32 pBytesReturned
            );
        [DllImport("Wtsapi32.dll", EntryPoint = "WTSFreeMemory", CharSet = CharSet.Unicode)]
        public static extern void WTSFreeMemory(IntPtr pMemory);
        [DllImport("Kernel32.dll", EntryPoint = "WTSGetActiveConsoleSessionId", CharSet = CharSet.Unicode)]
        public static extern UInt32 WTSGetActiveConsoleSessionId();


        /// <summary>
        /// Members get 0, 1, 2 and so on in declaration order and reach native code as integers, so
        /// the order has to mirror the native enumeration.
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            #region C++原版
            WTSInitialProgram ,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName ,
            WTSDomainName ,
            WTSConnectState ,
            WTSClientBuildNumber ,
            WTSClientName ,
            WTSClientDirectory ,
            WTSClientProductId ,
            WTSClientHardwareId ,
            WTSClientAddress ,
            WTSClientDisplay ,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo,
            WTSSessionInfoEx,
            WTSConfigInfo,
            WTSValidationInfo,
            WTSSessionAddressV4,
            WTSIsRemoteSession
            #endregion
        }

        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }


        /// <summary>
        /// Sequential layout mirrors the native level-1 record. Each ByValTStr is an inline
        /// character array of its SizeConst length, so changing one shifts every later field that
        /// PtrToStructure reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WTSINFOEX_LEVEL1_W
        {
            public Int32 SessionId;
            public WTS_CONNECTSTATE_CLASS SessionState;
            public Int32 SessionFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string WinStationName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
            public string UserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
            public string DomainName;
            public LARGE_INTEGER LogonTime;
            public LARGE_INTEGER ConnectTime;
            public LARGE_INTEGER DisconnectTime;
            public LARGE_INTEGER LastInputTime;
            public LARGE_INTEGER CurrentTime;
            public UInt32 IncomingBytes;
            public UInt32 OutgoingBytes;
            public UInt32 IncomingFrames;
            public UInt32 OutgoingFrames;
            public UInt32 IncomingCompressedBytes;
            public UInt32 OutgoingCompressedBytes;
        };
        public struct WTSINFOEX_LEVEL_W
        {
            public WTSINFOEX_LEVEL1_W WTSInfoExLevel1;
        };
        /// <summary>
        /// Level tells which record Data holds; IsLocked reads Data only when Level is 1.
        /// </summary>
        public struct WTSINFOEXW
        {
            public Int32 Level;
            public WTSINFOEX_LEVEL_W Data;
        };

        /// <summary>
        /// Explicit offsets overlay QuadPart on LowPart and HighPart, giving the 8-byte native
        /// union layout; the fields stay private because only the layout is needed.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct LARGE_INTEGER
        {
            [FieldOffset(0)]
            private UInt32 LowPart;
            [FieldOffset(4)]
            private Int32 HighPart;
            [FieldOffset(0)]
            private Int64 QuadPart;
        }

        #endregion


        #region LockHelpers
        /// <summary>
        /// Returns true only when the switch below sees flags 0. Any exception, such as from the
        /// query or the marshaling, is swallowed and reported as not locked.
        /// </summary>
        public static Boolean IsLocked()
        {
            try
            {
                UInt32 sessionId = WTSGetActiveConsoleSessionId();
                UInt32 bytesReturned = 0;
                Int32 iSessionFlags = 0;
                IntPtr ppBuffer = IntPtr.Zero;

                WTSQuerySessionInformationW(IntPtr.Zero, sessionId, WTS_INFO_CLASS.WTSSessionInfoEx, ref ppBuffer, ref bytesReturned);

                // The copy into a managed struct must come before WTSFreeMemory on the next line,
                // which releases the buffer this reads.
                WTSINFOEXW sessionInfo = (WTSINFOEXW)Marshal.PtrToStructure(ppBuffer, typeof(WTSINFOEXW));
                WTSFreeMemory(ppBuffer);
                // For a level other than 1, iSessionFlags keeps its initial 0, which the switch
                // below reports as locked.
                if (1 == sessionInfo.Level)
                {
                    iSessionFlags = sessionInfo.Data.WTSInfoExLevel1.SessionFlags;
                }

                // Trace: flags 0 logs Locked and returns true, 1 logs Not Locked and returns
                // false, and any other value such as 2 logs Unknowed and returns false.
                switch (iSessionFlags)
                {
                    // Locked
                    case 0:
                        LogHelper.WriteLog("time = " + DateTime.Now.ToString("yyyyMMdd hh: mm:ss fff") + "; Status = Locked");
                        return true;
                    //WTS_SESSIONSTATE_LOCK
                    // Not locked
                    case 1:
                        LogHelper.WriteLog("time = " + DateTime.Now.ToString("yyyyMMdd hh: mm:ss fff") + "; Status = Not Locked");
                        return false;
                    //WTS_SESSIONSTATE_UNLOCK
                    default:
                        LogHelper.WriteLog("time = " + DateTime.Now.ToString("yyyyMMdd hh: mm:ss fff") + "; Status = Unknowed");
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        public struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Field order Left, Top, Right, Bottom matches the native rectangle that GetWindowRect
        /// fills; width is Right minus Left, e.g. 300 - 100 = 200.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
