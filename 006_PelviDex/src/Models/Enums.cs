namespace PelviDex.Models
{
    /// <summary>
    /// Numbered as the registry's presence status value, so the value casts to this enum: 0 not
    /// supported, 1 locking, 3 back, 4 left.
    /// </summary>
    public enum HPDServiceStatusType
    {
        UnKnown = -1,
        NotSupport = 0,
        LockScreen = 1,
        PresentDetect = 3,
        LeaveDetect = 4,
    }

    /// <summary>
    /// InActive, Active and Expired must keep the numeric values of the audio session states that
    /// are cast into this enum. The other members lie outside that range.
    /// </summary>
    public enum VideoStateType
    {
        InActive = 0,
        Active = 1,
        Expired = 0x2,
        InActiveOrMute = 3,
        UnKnown = -1,

        MasterPeakValueIsNull = 99
    }

    public enum OSSessionStateType
    {
        ConsoleConnect = 1,
        ConsoleDisconnect = 2,
        RemoteConnect = 3,
        RemoteDisconnect = 4,
        SessionLogon = 5,
        SessionLogoff = 6,
        SessionLock = 7,
        SessionUnlock = 8,
        SessionRemoteControl = 9,
        Unknown = 10
    }

    public enum SysExecStateType
    {
        Display = 0x0,
        System = 0x1,
        AwayMode = 0x2,
        Execution = 0x3,
        Unknown = -1
    }
}
