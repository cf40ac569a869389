/*
 * Protobuf-net contract carrying six free-form strings under tags 1 to 6, each defaulting to an
 * empty string.
 */
using ProtoBuf;
using System.ComponentModel;

[ProtoContract]
public class PCMMessageContext : IExtensible
{
    /// <summary>
    /// The empty string is both the DefaultValue and the initializer, so protobuf-net skips empty
    /// values when writing and absent fields read back as "" rather than null; the same holds for
    /// every field below.
    /// </summary>
    [ProtoMember(1, Name = @"context1")]
    [System.ComponentModel.DefaultValue("")]
    public string Context1 { get; set; } = "";

    [ProtoMember(2, Name = @"context2")]
    [System.ComponentModel.DefaultValue("")]
    public string Context2 { get; set; } = "";

    [ProtoMember(3, Name = @"context3")]
    [System.ComponentModel.DefaultValue("")]
    public string Context3 { get; set; } = "";

    [ProtoMember(4, Name = @"context4")]
    [System.ComponentModel.DefaultValue("")]
    public string Context4 { get; set; } = "";

    [ProtoMember(5, Name = @"context5")]
    [System.ComponentModel.DefaultValue("")]
    public string Context5 { get; set; } = "";
    [ProtoMember(6, Name = @"context6")]
    [System.ComponentModel.DefaultValue("")]
    public string Context6 { get; set; } = "";

    /// <summary>
    /// Fields read from the wire that this contract does not declare are kept here.
    /// </summary>
    private IExtension __pbn__extensionData;
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
}
