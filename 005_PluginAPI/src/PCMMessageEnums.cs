/// <summary>
/// The module a PCMMessage is addressed to. WirelessMgmtProtoType is the wireless manager's
/// module 3001.
/// </summary>
public enum PCMMessageModule
{
    SERVERMODULE,
    ITSMODULE,
    GESTUREMODULE,
    UIMODULE,
    SmartEngine,
    WirelessMgmtProtoType = 3001,
}

public enum PCMessageType
{
}

public enum PCMResponseStatus
{
}
