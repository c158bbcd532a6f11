
/// <summary>
/// A protobuf-net type model that hand-codes the wire format for one type, PlayerStateModel.
/// GetKeyImpl turns a type into its index in knownTypes. Serialize and Deserialize receive that key
/// and send key 0 to Write or Read. Write emits fields 1 to 5, and Read loops over field headers to
/// fill the object.
/// </summary>
public sealed class PlayerStateModelSerializer : ProtoBuf.Meta.TypeModel
{
    private readonly System.Type[] knownTypes;
    public PlayerStateModelSerializer() { this.knownTypes = new System.Type[]{ typeof(global::PlayerStateModel)}; }
    
    
    /// <summary>
    /// Subclasses are rejected because only this exact type's fields are written. Null strings and
    /// arrays and zero numbers are not written at all, so a PlayerIndex of 0 is absent from the
    /// stream and stays at its default when read back.
    /// </summary>
    private static void Write(global::PlayerStateModel obj, ProtoBuf.ProtoWriter writer) { if (obj.GetType() != typeof(global::PlayerStateModel)) ThrowUnexpectedSubtype(typeof(global::PlayerStateModel), obj.GetType()); { string tmp = obj.Nic; if (tmp != null) { ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, writer); ProtoBuf.ProtoWriter.WriteString(tmp, writer); } }{ int tmp = obj.TurnStatesProto; if (tmp != 0) { ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, writer); ProtoBuf.ProtoWriter.WriteInt32(tmp, writer); } }{ string tmp = obj.PeerId; if (tmp != null) { ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.String, writer); ProtoBuf.ProtoWriter.WriteString(tmp, writer); } }{ byte tmp = obj.PlayerIndex; if (tmp != 0) { ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, writer); ProtoBuf.ProtoWriter.WriteByte(tmp, writer); } }{ byte[] tmp = obj.BoneIds; if (tmp != null) { ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.String, writer); ProtoBuf.ProtoWriter.WriteBytes(tmp, writer); } }}
    /// <summary>
    /// obj may be null. It is created on the first field read, or after the loop if the stream has
    /// no fields, so the result is never null.
    /// </summary>
    private static global::PlayerStateModel Read(global::PlayerStateModel obj, ProtoBuf.ProtoReader reader)
    {
        int num;
        while ((num = reader.ReadFieldHeader()) > 0) switch (num)
        {
            case 1:
                if (obj == null) obj = new global::PlayerStateModel();
                obj.Nic = reader.ReadString();
                break;
            case 2:
                if (obj == null) obj = new global::PlayerStateModel();
                obj.TurnStatesProto = reader.ReadInt32();
                break;
            case 3:
                if (obj == null) obj = new global::PlayerStateModel();
                obj.PeerId = reader.ReadString();
                break;
            case 4:
                if (obj == null) obj = new global::PlayerStateModel();
                obj.PlayerIndex = reader.ReadByte();
                break;
            case 5:
                if (obj == null) obj = new global::PlayerStateModel();
                // AppendBytes joins each field-5 chunk onto the existing BoneIds, so repeated
                // occurrences concatenate instead of replacing earlier ones.
                obj.BoneIds = ProtoBuf.ProtoReader.AppendBytes(obj.BoneIds, reader);
                break;
            default:
                if (obj == null) obj = new global::PlayerStateModel();
                // Unknown field numbers are skipped, so data with extra fields still loads.
                reader.SkipField();
                break;
        }
        if (obj == null) obj = new global::PlayerStateModel();
        return obj;
    }
    /// <summary>
    /// Gives 0 for PlayerStateModel and -1 for any other type.
    /// </summary>
    protected override int GetKeyImpl(System.Type type) { return ((System.Collections.IList)knownTypes).IndexOf(type); }
    protected override void Serialize(int key, object value, ProtoBuf.ProtoWriter dest)
    {
        // Keys other than 0 write nothing.
        switch (key)
        {
            case 0:
                Write((global::PlayerStateModel)value, dest);
                break;
        }
    }
    protected override object Deserialize(int key, object value, ProtoBuf.ProtoReader source)
    {
        switch (key)
        {
            case 0: return Read((global::PlayerStateModel)value, source);
        }
        // Keys other than 0 yield null instead of an object.
        return null;
    }
}
