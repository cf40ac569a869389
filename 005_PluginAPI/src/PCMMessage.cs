/*
 * Protobuf-net contract for a message envelope carrying routing fields, an opaque byte payload in
 * Messageproto and a response status.
 */
using ProtoBuf;
using System.ComponentModel;

[ProtoContract]
public class PCMMessage : IExtensible
{
    [ProtoMember(1, Name = @"msgmodule")]
    public PCMMessageModule Msgmodule { get; set; }

    [ProtoMember(2, Name = @"msgtype")]
    public PCMessageType Msgtype { get; set; }

    [ProtoMember(3, Name = @"msgcategory")]
    [DefaultValue("")]
    public string Msgcategory { get; set; } = "";

    [ProtoMember(4, Name = @"messageid")]
    public int Messageid { get; set; }

    [ProtoMember(5, Name = @"messageproto")]
    public byte[] Messageproto { get; set; }

    /// <summary>
    /// Tag 6 is unused; fields are matched by tag number on the wire, so renumbering any of them
    /// breaks data that was already encoded.
    /// </summary>
    [ProtoMember(7, Name = @"extend")]
    [DefaultValue("")]
    public string Extend { get; set; } = "";

    [ProtoMember(8, Name = @"responsestatus")]
    public PCMResponseStatus Responsestatus { get; set; }
    [ProtoMember(9, Name = @"identiy")]
    public int Identiy { get; set; }
    /// <summary>
    /// Holds fields this contract does not declare, so they survive a read followed by a rewrite.
    /// </summary>
    private IExtension __pbn__extensionData;
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
      => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
}
