using System.Collections.Generic;
using ProtoBuf;

[ProtoContract]
public class SimpleDictModel
{
    private Dictionary<string, string> dict;

    /// <summary>
    /// protobuf-net serializes this as field number 1, so changing the tag breaks stored data.
    /// </summary>
    [ProtoMember(1)]
    public Dictionary<string, string> Dict
    {
        get { return dict; }
        // Stores the caller's dictionary reference; the field stays null until assigned.
        set { dict = value; }
    }
}
