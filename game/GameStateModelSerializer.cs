/*
 * Encodes and decodes a game's state in the protocol buffer wire format through a protobuf-net
 * TypeModel, with one Write and Read pair per type. GetKeyImpl turns a type into its position in
 * knownTypes, and Serialize and Deserialize switch on that key to reach the matching pair.
 * GameStateModel is the root: its Write emits scalar fields 1 to 12, then nests each bone graph
 * node, player score entry and player state entry as a length-delimited sub-message framed by
 * StartSubItem and EndSubItem. Its Read mirrors this by calling the same nested Read methods.
 * Dictionary entries go through KeyValuePairSurrogate so that the read-only KeyValuePair can be
 * filled field by field, and writers skip default values.
 */
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;

public sealed class GameStateModelSerializer : TypeModel
{
    public GameStateModelSerializer()
    {
        // The array index is the key that Serialize and Deserialize switch on, so order matters:
        // PlayerStateModel is 0, GameStateModel is 6, KeyValuePair<byte, int> is 12. Inserting or
        // reordering an entry shifts every later key and sends values to the wrong Write or Read,
        // unless both switches are renumbered to match.
        knownTypes = new[]
        {
            typeof(PlayerStateModel),
            typeof(BoneGraphNodeModel),
            typeof(BonePosition),
            typeof(GameState),
            typeof(ClientType),
            typeof(GameType),
            typeof(GameStateModel),
            typeof(ProtoBuf.KeyValuePairSurrogate<byte, System.Collections.Generic.Dictionary<byte, int>>),
            typeof(System.Collections.Generic.KeyValuePair<byte, System.Collections.Generic.Dictionary<byte, int>>),
            typeof(ProtoBuf.KeyValuePairSurrogate<byte, PlayerStateModel>),
            typeof(System.Collections.Generic.KeyValuePair<byte, PlayerStateModel>),
            typeof(ProtoBuf.KeyValuePairSurrogate<byte, int>),
            typeof(System.Collections.Generic.KeyValuePair<byte, int>)
        };
    }
    /// <summary>
    /// Writes up to five fields, each tagged with its number and wire type, and leaves out any that
    /// is null or zero. For example, PlayerIndex 0 with a non-null Nic emits only field 1, and a
    /// reader then keeps whatever PlayerIndex its object already had.
    /// </summary>
    private static void Write(PlayerStateModel obj, ProtoBuf.ProtoWriter dest)
    {
        // Only the exact type passes; an instance of a derived class throws, because its extra
        // members have no field numbers here.
        if (!(obj.GetType() == typeof(PlayerStateModel))) TypeModel.ThrowUnexpectedSubtype(typeof(PlayerStateModel), obj.GetType());
        string tmp1 = obj.Nic;
        if (tmp1 != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(tmp1, dest);
        }
        int tmp2 = obj.TurnStatesProto;
        if (tmp2 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(tmp2, dest);
        }
        string tmp3 = obj.PeerId;
        if (tmp3 != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(tmp3, dest);
        }
        byte tmp4 = obj.PlayerIndex;
        if (tmp4 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteByte(tmp4, dest);
        }
        // Only null is skipped. An empty, non-null array still writes a header and a length of 0,
        // and reading it back yields an empty array.
        byte[] tmp5 = obj.BoneIds;
        if (tmp5 != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteBytes(tmp5, dest);
        }
    }
    /// <summary>
    /// Reads field headers until ReadFieldHeader returns 0, which marks the end of the message or
    /// of the current sub-message. The object is created only once a field arrives. A non-null obj
    /// is updated in place, so fields absent from the stream keep their previous values.
    /// </summary>
    private static PlayerStateModel Read(PlayerStateModel obj, ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if (obj == null) obj = new PlayerStateModel();
                    obj.Nic = source.ReadString();
                    continue;
                case 2:
                    if (obj == null) obj = new PlayerStateModel();
                    obj.TurnStatesProto = source.ReadInt32();
                    continue;
                case 3:
                    if (obj == null) obj = new PlayerStateModel();
                    obj.PeerId = source.ReadString();
                    continue;
                case 4:
                    if (obj == null) obj = new PlayerStateModel();
                    obj.PlayerIndex = source.ReadByte();
                    continue;
                case 5:
                    if (obj == null) obj = new PlayerStateModel();
                    // AppendBytes concatenates onto the existing array, so a field 5 seen twice,
                    // or a merge into an object that already holds bones, joins both byte runs
                    // instead of replacing them.
                    obj.BoneIds = ProtoBuf.ProtoReader.AppendBytes(obj.BoneIds, source);
                    continue;
                // Unknown field numbers are skipped rather than rejected, so data carrying extra
                // fields still loads. The break leaves only the switch, and the loop goes on to
                // the next header.
                default:
                    if (obj == null) obj = new PlayerStateModel();
                    source.SkipField();
                    break;
            }
        }
        // An empty message therefore yields a fresh PlayerStateModel, and the method never returns
        // null.
        if (obj == null) obj = new PlayerStateModel();
        return obj;
    }
    /// <summary>
    /// Same pattern as the player writer: fields 1 to 4, each omitted when zero or the default enum
    /// member.
    /// </summary>
    private static void Write(BoneGraphNodeModel obj, ProtoBuf.ProtoWriter dest)
    {
        if (!(obj.GetType() == typeof(BoneGraphNodeModel))) TypeModel.ThrowUnexpectedSubtype(typeof(BoneGraphNodeModel), obj.GetType());
        byte tmp1 = obj.PlayerId;
        if (tmp1 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteByte(tmp1, dest);
        }
        byte tmp2 = obj.BoneId;
        if (tmp2 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteByte(tmp2, dest);
        }
        // ParentBoneId is signed. A value such as -1 is non-zero and is written, while 0 is left
        // out and reads back as the object's existing value.
        sbyte tmp3 = obj.ParentBoneId;
        if (tmp3 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteSByte(tmp3, dest);
        }
        BonePosition tmp4 = obj.Position;
        // North is written as 0 and is the default, so it is omitted. The wire numbers are fixed
        // by this switch, not by the enum declaration: reordering the enum members does not change
        // stored data. A new member needs a case here and in Read, or ThrowEnumException throws.
        if (tmp4 != BonePosition.North)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, dest);
            switch (tmp4)
            {
                case BonePosition.North: ProtoBuf.ProtoWriter.WriteInt32(0, dest); break;
                case BonePosition.South: ProtoBuf.ProtoWriter.WriteInt32(1, dest); break;
                case BonePosition.East: ProtoBuf.ProtoWriter.WriteInt32(2, dest); break;
                case BonePosition.West: ProtoBuf.ProtoWriter.WriteInt32(3, dest); break;
                case BonePosition.EE: ProtoBuf.ProtoWriter.WriteInt32(4, dest); break;
                case BonePosition.EW: ProtoBuf.ProtoWriter.WriteInt32(5, dest); break;
                case BonePosition.WE: ProtoBuf.ProtoWriter.WriteInt32(6, dest); break;
                case BonePosition.WW: ProtoBuf.ProtoWriter.WriteInt32(7, dest); break;
                case BonePosition.None: ProtoBuf.ProtoWriter.WriteInt32(8, dest); break;
                case BonePosition.Any: ProtoBuf.ProtoWriter.WriteInt32(9, dest); break;
                default: ProtoBuf.ProtoWriter.ThrowEnumException(dest, tmp4); break;
            }
        }
    }
    /// <summary>
    /// Builds or updates a node from fields 1 to 4. Field 4 is turned from its wire integer back
    /// into a BonePosition by the switch below.
    /// </summary>
    private static BoneGraphNodeModel Read(BoneGraphNodeModel obj, ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if (obj == null) obj = new BoneGraphNodeModel();
                    obj.PlayerId = source.ReadByte();
                    continue;
                case 2:
                    if (obj == null) obj = new BoneGraphNodeModel();
                    obj.BoneId = source.ReadByte();
                    continue;
                case 3:
                    if (obj == null) obj = new BoneGraphNodeModel();
                    obj.ParentBoneId = source.ReadSByte();
                    continue;
                case 4:
                    if (obj == null) obj = new BoneGraphNodeModel();
                    int tmp1 = source.ReadInt32();
                    // Any value outside 0 to 9 reaches ThrowEnumException, which throws, so an
                    // unknown position stops the read instead of being stored.
                    BonePosition tmp2 = default(BonePosition);
                    switch (tmp1)
                    {
                        case 0: tmp2 = BonePosition.North; break;
                        case 1: tmp2 = BonePosition.South; break;
                        case 2: tmp2 = BonePosition.East; break;
                        case 3: tmp2 = BonePosition.West; break;
                        case 4: tmp2 = BonePosition.EE; break;
                        case 5: tmp2 = BonePosition.EW; break;
                        case 6: tmp2 = BonePosition.WE; break;
                        case 7: tmp2 = BonePosition.WW; break;
                        case 8: tmp2 = BonePosition.None; break;
                        case 9: tmp2 = BonePosition.Any; break;
                        default: source.ThrowEnumException(typeof(BonePosition), tmp1); break;
                    }
                    obj.Position = tmp2;
                    continue;
                default:
                    if (obj == null) obj = new BoneGraphNodeModel();
                    source.SkipField();
                    break;
            }
        }
        if (obj == null) obj = new BoneGraphNodeModel();
        return obj;
    }
    private static void Write(BonePosition value, ProtoBuf.ProtoWriter dest) { }
    private static BonePosition Read(BonePosition value, ProtoBuf.ProtoReader source) { return value; }
    private static void Write(GameState value, ProtoBuf.ProtoWriter dest) { }
    private static GameState Read(GameState value, ProtoBuf.ProtoReader source) { return value; }
    private static void Write(ClientType value, ProtoBuf.ProtoWriter dest) { }
    private static ClientType Read(ClientType value, ProtoBuf.ProtoReader source) { return value; }
    private static void Write(GameType value, ProtoBuf.ProtoWriter dest) { }
    private static GameType Read(GameType value, ProtoBuf.ProtoReader source) { return value; }
    /// <summary>
    /// Writes scalar fields 1 to 12, skipping defaults, then writes three repeated fields. Each
    /// list element and each dictionary entry gets its own field header and sub-message. For
    /// example, GameState.WaitingForStart becomes the tag byte 56 (field 7 shifted left by 3, wire
    /// type 0) followed by the varint 5.
    /// </summary>
    private static void Write(GameStateModel obj, ProtoBuf.ProtoWriter dest)
    {
        if (!(obj.GetType() == typeof(GameStateModel))) TypeModel.ThrowUnexpectedSubtype(typeof(GameStateModel), obj.GetType());
        string tmp1 = obj.GameId;
        if (tmp1 != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.String, dest);
            ProtoBuf.ProtoWriter.WriteString(tmp1, dest);
        }
        // False is the default and is omitted, so a reader fills GameOver only when it is true.
        // The same holds for RoundFinished in field 4.
        bool tmp2 = obj.GameOver;
        if (tmp2 != false)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteBoolean(tmp2, dest);
        }
        byte tmp3 = obj.RoundNumber;
        if (tmp3 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(3, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteByte(tmp3, dest);
        }
        bool tmp4 = obj.RoundFinished;
        if (tmp4 != false)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(4, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteBoolean(tmp4, dest);
        }
        byte tmp5 = obj.SetSize;
        if (tmp5 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(5, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteByte(tmp5, dest);
        }
        byte tmp6 = obj.DoubleBlankPoints;
        if (tmp6 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(6, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteByte(tmp6, dest);
        }
        GameState tmp7 = obj.GameState;
        // EmptyReady, written as 0, is the default and is omitted. The same rule holds for Untested
        // in field 8 and BrutalDoubles in field 9.
        if (tmp7 != GameState.EmptyReady)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(7, ProtoBuf.WireType.Variant, dest);
            switch (tmp7)
            {
                case GameState.EmptyReady: ProtoBuf.ProtoWriter.WriteInt32(0, dest); break;
                case GameState.OneReady: ProtoBuf.ProtoWriter.WriteInt32(1, dest); break;
                case GameState.TwoReady: ProtoBuf.ProtoWriter.WriteInt32(2, dest); break;
                case GameState.ThreeReady: ProtoBuf.ProtoWriter.WriteInt32(3, dest); break;
                case GameState.AllReady: ProtoBuf.ProtoWriter.WriteInt32(4, dest); break;
                case GameState.WaitingForStart: ProtoBuf.ProtoWriter.WriteInt32(5, dest); break;
                case GameState.GameInProgress_WaitingForOpening: ProtoBuf.ProtoWriter.WriteInt32(6, dest); break;
                case GameState.GameInProgress_OpeningMade_WaitingForNextPlay: ProtoBuf.ProtoWriter.WriteInt32(7, dest); break;
                case GameState.GameInProgress_NextPlayMade: ProtoBuf.ProtoWriter.WriteInt32(8, dest); break;
                case GameState.GameInProgress_WaitingForPass: ProtoBuf.ProtoWriter.WriteInt32(9, dest); break;
                case GameState.WaitingForRoundStart: ProtoBuf.ProtoWriter.WriteInt32(10, dest); break;
                case GameState.GameOver: ProtoBuf.ProtoWriter.WriteInt32(11, dest); break;
                case GameState.RoundOver: ProtoBuf.ProtoWriter.WriteInt32(12, dest); break;
                default: ProtoBuf.ProtoWriter.ThrowEnumException(dest, tmp7); break;
            }
        }
        ClientType tmp8 = obj.ClientType;
        if (tmp8 != ClientType.Untested)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(8, ProtoBuf.WireType.Variant, dest);
            switch (tmp8)
            {
                case ClientType.Untested: ProtoBuf.ProtoWriter.WriteInt32(0, dest); break;
                case ClientType.Modern: ProtoBuf.ProtoWriter.WriteInt32(1, dest); break;
                case ClientType.Legacy: ProtoBuf.ProtoWriter.WriteInt32(2, dest); break;
                default: ProtoBuf.ProtoWriter.ThrowEnumException(dest, tmp8); break;
            }
        }
        GameType tmp9 = obj.GameType;
        if (tmp9 != GameType.BrutalDoubles)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(9, ProtoBuf.WireType.Variant, dest);
            switch (tmp9)
            {
                case GameType.BrutalDoubles: ProtoBuf.ProtoWriter.WriteInt32(0, dest); break;
                case GameType.BlindBrutal: ProtoBuf.ProtoWriter.WriteInt32(1, dest); break;
                case GameType.Brutal: ProtoBuf.ProtoWriter.WriteInt32(2, dest); break;
                case GameType.Domino: ProtoBuf.ProtoWriter.WriteInt32(3, dest); break;
                case GameType.Random: ProtoBuf.ProtoWriter.WriteInt32(4, dest); break;
                default: ProtoBuf.ProtoWriter.ThrowEnumException(dest, tmp9); break;
            }
        }
        byte tmp10 = obj.NumPlayers;
        if (tmp10 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(10, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteByte(tmp10, dest);
        }
        byte tmp11 = obj.CurrentTurnPlayer;
        if (tmp11 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(11, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteByte(tmp11, dest);
        }
        // Signed like ParentBoneId: negative values are written, and 0 is omitted.
        sbyte tmp12 = obj.RoundOpeningRequireBoneId;
        if (tmp12 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(12, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteSByte(tmp12, dest);
        }
        // A null list and an empty list both write nothing, so on the wire the two cannot be told
        // apart. Each node is framed as its own field 13 entry, tag byte 106.
        List<BoneGraphNodeModel> tmp13 = obj.BoneGraphNodes;
        if (tmp13 != null)
        {
            List<BoneGraphNodeModel>.Enumerator en5 = tmp13.GetEnumerator();
            while (en5.MoveNext())
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader(13, ProtoBuf.WireType.String, dest);
                // The node itself goes to StartSubItem, and the length prefix is settled at
                // EndSubItem once the nested Write has produced the node's bytes.
                ProtoBuf.SubItemToken token7 = ProtoBuf.ProtoWriter.StartSubItem(en5.Current, dest);
                Write(en5.Current, dest);
                ProtoBuf.ProtoWriter.EndSubItem(token7, dest);
            }
        }
        // Each outer entry becomes one field 14 sub-message, written through the
        // KeyValuePair<byte, Dictionary<byte, int>> overload. That overload nests the inner
        // dictionary entries as field 2 sub-messages. For example, {3: {1: 10, 2: 0}} yields one
        // entry with key 3 and two inner entries: {key 1, value 10} and {key 2}, the zero value
        // left out.
        Dictionary<byte, Dictionary<byte, int>> tmp14 = obj.PlayerScores;
        if (tmp14 != null)
        {
            Dictionary<byte, Dictionary<byte, int>>.Enumerator en6 = tmp14.GetEnumerator();
            while (en6.MoveNext())
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader(14, ProtoBuf.WireType.String, dest);
                // Dictionary entries are KeyValuePair structs, so null is passed as the instance
                // here and for the player state entries below.
                ProtoBuf.SubItemToken token8 = ProtoBuf.ProtoWriter.StartSubItem(null, dest);
                Write(en6.Current, dest);
                ProtoBuf.ProtoWriter.EndSubItem(token8, dest);
            }
        }
        // Each player state entry becomes one field 15 sub-message. A null PlayerStateModel value
        // writes only its key.
        Dictionary<byte, PlayerStateModel> tmp15 = obj.PlayerStates;
        if (tmp15 != null)
        {
            Dictionary<byte, PlayerStateModel>.Enumerator en7 = tmp15.GetEnumerator();
            while (en7.MoveNext())
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader(15, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken token9 = ProtoBuf.ProtoWriter.StartSubItem(null, dest);
                Write(en7.Current, dest);
                ProtoBuf.ProtoWriter.EndSubItem(token9, dest);
            }
        }
    }
    /// <summary>
    /// Reads fields 1 to 15 into obj, creating it on the first field and merging into it when the
    /// caller passes one in. Repeated fields add to any existing list or dictionary instead of
    /// replacing it.
    /// </summary>
    private static GameStateModel Read(GameStateModel obj, ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    if (obj == null) obj = new GameStateModel();
                    obj.GameId = source.ReadString();
                    continue;
                case 2:
                    if (obj == null) obj = new GameStateModel();
                    obj.GameOver = source.ReadBoolean();
                    continue;
                case 3:
                    if (obj == null) obj = new GameStateModel();
                    obj.RoundNumber = source.ReadByte();
                    continue;
                case 4:
                    if (obj == null) obj = new GameStateModel();
                    obj.RoundFinished = source.ReadBoolean();
                    continue;
                case 5:
                    if (obj == null) obj = new GameStateModel();
                    obj.SetSize = source.ReadByte();
                    continue;
                case 6:
                    if (obj == null) obj = new GameStateModel();
                    obj.DoubleBlankPoints = source.ReadByte();
                    continue;
                case 7:
                    if (obj == null) obj = new GameStateModel();
                    // The wire integers 0 to 12 map back to GameState members in the same order
                    // the writer used. Any other value throws through ThrowEnumException.
                    int tmp7 = source.ReadInt32();
                    GameState tmp8 = default(GameState);
                    switch (tmp7)
                    {
                        case 0: tmp8 = GameState.EmptyReady; break;
                        case 1: tmp8 = GameState.OneReady; break;
                        case 2: tmp8 = GameState.TwoReady; break;
                        case 3: tmp8 = GameState.ThreeReady; break;
                        case 4: tmp8 = GameState.AllReady; break;
                        case 5: tmp8 = GameState.WaitingForStart; break;
                        case 6: tmp8 = GameState.GameInProgress_WaitingForOpening; break;
                        case 7: tmp8 = GameState.GameInProgress_OpeningMade_WaitingForNextPlay; break;
                        case 8: tmp8 = GameState.GameInProgress_NextPlayMade; break;
                        case 9: tmp8 = GameState.GameInProgress_WaitingForPass; break;
                        case 10: tmp8 = GameState.WaitingForRoundStart; break;
                        case 11: tmp8 = GameState.GameOver; break;
                        case 12: tmp8 = GameState.RoundOver; break;
                        default: source.ThrowEnumException(typeof(GameState), tmp7); break;
                    }
                    obj.GameState = tmp8;
                    continue;
                case 8:
                    if (obj == null) obj = new GameStateModel();
                    int tmp9 = source.ReadInt32();
                    ClientType tmp10 = default(ClientType);
                    switch (tmp9)
                    {
                        case 0: tmp10 = ClientType.Untested; break;
                        case 1: tmp10 = ClientType.Modern; break;
                        case 2: tmp10 = ClientType.Legacy; break;
                        default: source.ThrowEnumException(typeof(ClientType), tmp9); break;
                    }
                    obj.ClientType = tmp10;
                    continue;
                case 9:
                    if (obj == null) obj = new GameStateModel();
                    int tmp11 = source.ReadInt32();
                    GameType tmp12 = default(GameType);
                    switch (tmp11)
                    {
                        case 0: tmp12 = GameType.BrutalDoubles; break;
                        case 1: tmp12 = GameType.BlindBrutal; break;
                        case 2: tmp12 = GameType.Brutal; break;
                        case 3: tmp12 = GameType.Domino; break;
                        case 4: tmp12 = GameType.Random; break;
                        default: source.ThrowEnumException(typeof(GameType), tmp11); break;
                    }
                    obj.GameType = tmp12;
                    continue;
                case 10:
                    if (obj == null) obj = new GameStateModel();
                    obj.NumPlayers = source.ReadByte();
                    continue;
                case 11:
                    if (obj == null) obj = new GameStateModel();
                    obj.CurrentTurnPlayer = source.ReadByte();
                    continue;
                case 12:
                    if (obj == null) obj = new GameStateModel();
                    obj.RoundOpeningRequireBoneId = source.ReadSByte();
                    continue;
                case 13:
                    if (obj == null) obj = new GameStateModel();
                    // Reuses an existing list, so a merge appends nodes rather than replacing
                    // them. The loop runs once per node, and tmp15 is always non-null because the
                    // node reader never returns null.
                    List<BoneGraphNodeModel> tmp13 = obj.BoneGraphNodes;
                    if (tmp13 == null) tmp13 = new List<BoneGraphNodeModel>();
                    int tmp14 = source.FieldNumber;
                    do
                    {
                        ProtoBuf.SubItemToken token8 = ProtoBuf.ProtoReader.StartSubItem(source);
                        BoneGraphNodeModel tmp15 = Read((BoneGraphNodeModel)null, source);
                        ProtoBuf.ProtoReader.EndSubItem(token8, source);
                        tmp13.Add(tmp15);
                    }
                    while (source.TryReadFieldHeader(tmp14));
                    obj.BoneGraphNodes = tmp13;
                    continue;
                case 14:
                    if (obj == null) obj = new GameStateModel();
                    Dictionary<byte, Dictionary<byte, int>> tmp17 = obj.PlayerScores;
                    // A fresh dictionary is made only when PlayerScores is null; otherwise decoded
                    // entries are added to the current contents.
                    if (tmp17 == null) tmp17 = new Dictionary<byte, Dictionary<byte, int>>();
                    int tmp18 = source.FieldNumber;
                    do
                    {
                        ProtoBuf.SubItemToken token9 = ProtoBuf.ProtoReader.StartSubItem(source);
                        // Each entry is added through ICollection.Add, which on a Dictionary
                        // throws ArgumentException for a key already present. A stream that
                        // repeats a player key, or a merge into a dictionary that already holds
                        // that key, therefore fails instead of overwriting.
                        KeyValuePair<byte, Dictionary<byte, int>> tmp19 = Read(default(KeyValuePair<byte, Dictionary<byte, int>>), source);
                        ProtoBuf.ProtoReader.EndSubItem(token9, source);
                        ((ICollection<KeyValuePair<byte, Dictionary<byte, int>>>)tmp17).Add(tmp19);
                    }
                    while (source.TryReadFieldHeader(tmp18));
                    obj.PlayerScores = tmp17;
                    continue;
                case 15:
                    if (obj == null) obj = new GameStateModel();
                    Dictionary<byte, PlayerStateModel> tmp20 = obj.PlayerStates;
                    // Same build-or-reuse rule for PlayerStates, with the same duplicate-key
                    // exception on Add.
                    if (tmp20 == null) tmp20 = new Dictionary<byte, PlayerStateModel>();
                    int tmp21 = source.FieldNumber;
                    do
                    {
                        ProtoBuf.SubItemToken token10 = ProtoBuf.ProtoReader.StartSubItem(source);
                        KeyValuePair<byte, PlayerStateModel> tmp22 = Read(default(KeyValuePair<byte, PlayerStateModel>), source);
                        ProtoBuf.ProtoReader.EndSubItem(token10, source);
                        ((ICollection<KeyValuePair<byte, PlayerStateModel>>)tmp20).Add(tmp22);
                    }
                    while (source.TryReadFieldHeader(tmp21));
                    obj.PlayerStates = tmp20;
                    continue;
                default:
                    if (obj == null) obj = new GameStateModel();
                    source.SkipField();
                    break;
            }
        }
        if (obj == null) obj = new GameStateModel();
        return obj;
    }
    /// <summary>
    /// The key is written even when it is 0, so the key is always present on the wire. Each inner
    /// dictionary entry becomes its own field 2 sub-message, and a null inner dictionary writes
    /// nothing, so it reads back as an empty dictionary.
    /// </summary>
    private static void Write(ProtoBuf.KeyValuePairSurrogate<byte, Dictionary<byte, int>> pair, ProtoBuf.ProtoWriter dest)
    {
        byte tmp1 = pair.Key;
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        ProtoBuf.ProtoWriter.WriteByte(tmp1, dest);
        Dictionary<byte, int> tmp2 = pair.Value;
        if (tmp2 != null)
        {
            Dictionary<byte, int>.Enumerator en3 = tmp2.GetEnumerator();
            while (en3.MoveNext())
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken token3 = ProtoBuf.ProtoWriter.StartSubItem(null, dest);
                Write(en3.Current, dest);
                ProtoBuf.ProtoWriter.EndSubItem(token3, dest);
            }
        }
    }
    /// <summary>
    /// Fills Key from field 1 and collects the field 2 runs into Value, creating the inner
    /// dictionary on first use. The updated pair is returned because the caller's copy is not
    /// changed.
    /// </summary>
    private static ProtoBuf.KeyValuePairSurrogate<byte, Dictionary<byte, int>> Read(ProtoBuf.KeyValuePairSurrogate<byte, Dictionary<byte, int>> pair, ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    pair.Key = source.ReadByte();
                    continue;
                case 2:
                    Dictionary<byte, int> tmp1 = pair.Value;
                    if (tmp1 == null) tmp1 = new Dictionary<byte, int>();
                    int tmp2 = source.FieldNumber;
                    do
                    {
                        ProtoBuf.SubItemToken token2 = ProtoBuf.ProtoReader.StartSubItem(source);
                        KeyValuePair<byte, int> tmp3 = Read(default(KeyValuePair<byte, int>), source);
                        ProtoBuf.ProtoReader.EndSubItem(token2, source);
                        ((ICollection<KeyValuePair<byte, int>>)tmp1).Add(tmp3);
                    }
                    while (source.TryReadFieldHeader(tmp2));
                    pair.Value = tmp1;
                    continue;
                default:
                    source.SkipField();
                    break;
            }
        }
        return pair;
    }
    private static void Write(KeyValuePair<byte, Dictionary<byte, int>> pair, ProtoBuf.ProtoWriter dest)
    {
        // The implicit conversion copies Key and Value into a surrogate, which gives the same
        // output as the surrogate overload above.
        ProtoBuf.KeyValuePairSurrogate<byte, Dictionary<byte, int>> tmp1 = pair;
        byte tmp2 = tmp1.Key;
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        ProtoBuf.ProtoWriter.WriteByte(tmp2, dest);
        Dictionary<byte, int> tmp3 = tmp1.Value;
        if (tmp3 != null)
        {
            Dictionary<byte, int>.Enumerator en4 = tmp3.GetEnumerator();
            while (en4.MoveNext())
            {
                ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, dest);
                ProtoBuf.SubItemToken token4 = ProtoBuf.ProtoWriter.StartSubItem(null, dest);
                Write(en4.Current, dest);
                ProtoBuf.ProtoWriter.EndSubItem(token4, dest);
            }
        }
    }
    /// <summary>
    /// KeyValuePair's Key and Value cannot be assigned, so the pair is converted to a surrogate,
    /// filled from the stream, and converted back when the message ends. Given the default pair, a
    /// message without field 2 returns a null inner dictionary, and one without field 1 returns key
    /// 0.
    /// </summary>
    private static KeyValuePair<byte, Dictionary<byte, int>> Read(KeyValuePair<byte, Dictionary<byte, int>> pair, ProtoBuf.ProtoReader source)
    {
        ProtoBuf.KeyValuePairSurrogate<byte, Dictionary<byte, int>> tmp1 = pair;
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    // A repeated field 1 overwrites, so the last key seen wins.
                    tmp1.Key = source.ReadByte();
                    continue;
                case 2:
                    Dictionary<byte, int> tmp2 = tmp1.Value;
                    if (tmp2 == null) tmp2 = new Dictionary<byte, int>();
                    int tmp3 = source.FieldNumber;
                    do
                    {
                        ProtoBuf.SubItemToken token3 = ProtoBuf.ProtoReader.StartSubItem(source);
                        KeyValuePair<byte, int> tmp4 = Read(default(KeyValuePair<byte, int>), source);
                        ProtoBuf.ProtoReader.EndSubItem(token3, source);
                        ((ICollection<KeyValuePair<byte, int>>)tmp2).Add(tmp4);
                    }
                    while (source.TryReadFieldHeader(tmp3));
                    tmp1.Value = tmp2;
                    continue;
                default:
                    source.SkipField();
                    break;
            }
        }
        // Converts the filled surrogate back into a KeyValuePair; this step carries the decoded
        // fields into the return value.
        pair = tmp1;
        return pair;
    }
    /// <summary>
    /// A null player value omits field 2 entirely, so reading the entry back gives a null Value
    /// under that key.
    /// </summary>
    private static void Write(ProtoBuf.KeyValuePairSurrogate<byte, PlayerStateModel> pair, ProtoBuf.ProtoWriter dest)
    {
        byte tmp1 = pair.Key;
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        ProtoBuf.ProtoWriter.WriteByte(tmp1, dest);
        PlayerStateModel tmp2 = pair.Value;
        if (tmp2 != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token3 = ProtoBuf.ProtoWriter.StartSubItem(tmp2, dest);
            Write(tmp2, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token3, dest);
        }
    }
    /// <summary>
    /// Field 2 is read as a nested PlayerStateModel message, into the value already held by the
    /// pair. With a null Value the player reader creates a new object.
    /// </summary>
    private static ProtoBuf.KeyValuePairSurrogate<byte, PlayerStateModel> Read(ProtoBuf.KeyValuePairSurrogate<byte, PlayerStateModel> pair, ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    pair.Key = source.ReadByte();
                    continue;
                case 2:
                    PlayerStateModel tmp1 = pair.Value;
                    ProtoBuf.SubItemToken token2 = ProtoBuf.ProtoReader.StartSubItem(source);
                    // Because the player reader merges, a second field 2 inside the same entry
                    // updates the same object instead of replacing it.
                    tmp1 = Read(tmp1, source);
                    ProtoBuf.ProtoReader.EndSubItem(token2, source);
                    pair.Value = tmp1;
                    continue;
                default:
                    source.SkipField();
                    break;
            }
        }
        return pair;
    }
    /// <summary>
    /// Same output as the surrogate overload: key always written, value written as a nested message
    /// only when non-null.
    /// </summary>
    private static void Write(KeyValuePair<byte, PlayerStateModel> pair, ProtoBuf.ProtoWriter dest)
    {
        ProtoBuf.KeyValuePairSurrogate<byte, PlayerStateModel> tmp1 = pair;
        byte tmp2 = tmp1.Key;
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        ProtoBuf.ProtoWriter.WriteByte(tmp2, dest);
        PlayerStateModel tmp3 = tmp1.Value;
        if (tmp3 != null)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.String, dest);
            ProtoBuf.SubItemToken token4 = ProtoBuf.ProtoWriter.StartSubItem(tmp3, dest);
            Write(tmp3, dest);
            ProtoBuf.ProtoWriter.EndSubItem(token4, dest);
        }
    }
    /// <summary>
    /// Uses the same surrogate round trip as the score entries so that Key and Value can be
    /// assigned while fields arrive.
    /// </summary>
    private static KeyValuePair<byte, PlayerStateModel> Read(KeyValuePair<byte, PlayerStateModel> pair, ProtoBuf.ProtoReader source)
    {
        ProtoBuf.KeyValuePairSurrogate<byte, PlayerStateModel> tmp1 = pair;
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    tmp1.Key = source.ReadByte();
                    continue;
                case 2:
                    PlayerStateModel tmp2 = tmp1.Value;
                    ProtoBuf.SubItemToken token3 = ProtoBuf.ProtoReader.StartSubItem(source);
                    tmp2 = Read(tmp2, source);
                    ProtoBuf.ProtoReader.EndSubItem(token3, source);
                    tmp1.Value = tmp2;
                    continue;
                default:
                    source.SkipField();
                    break;
            }
        }
        pair = tmp1;
        return pair;
    }
    /// <summary>
    /// Key is always written; a value of 0 is left out. For example, {key 2, value 0} encodes as
    /// field 1 only, and the reader's default pair supplies Value 0.
    /// </summary>
    private static void Write(ProtoBuf.KeyValuePairSurrogate<byte, int> pair, ProtoBuf.ProtoWriter dest)
    {
        byte tmp1 = pair.Key;
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        ProtoBuf.ProtoWriter.WriteByte(tmp1, dest);
        int tmp2 = pair.Value;
        if (tmp2 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(tmp2, dest);
        }
    }
    /// <summary>
    /// The last occurrence of each field wins, and unknown fields are skipped.
    /// </summary>
    private static ProtoBuf.KeyValuePairSurrogate<byte, int> Read(ProtoBuf.KeyValuePairSurrogate<byte, int> pair, ProtoBuf.ProtoReader source)
    {
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    pair.Key = source.ReadByte();
                    continue;
                case 2:
                    pair.Value = source.ReadInt32();
                    continue;
                default:
                    source.SkipField();
                    break;
            }
        }
        return pair;
    }
    /// <summary>
    /// Writes the same bytes as the surrogate overload, after converting the pair.
    /// </summary>
    private static void Write(KeyValuePair<byte, int> pair, ProtoBuf.ProtoWriter dest)
    {
        ProtoBuf.KeyValuePairSurrogate<byte, int> tmp1 = pair;
        byte tmp2 = tmp1.Key;
        ProtoBuf.ProtoWriter.WriteFieldHeader(1, ProtoBuf.WireType.Variant, dest);
        ProtoBuf.ProtoWriter.WriteByte(tmp2, dest);
        int tmp3 = tmp1.Value;
        if (tmp3 != 0)
        {
            ProtoBuf.ProtoWriter.WriteFieldHeader(2, ProtoBuf.WireType.Variant, dest);
            ProtoBuf.ProtoWriter.WriteInt32(tmp3, dest);
        }
    }
    /// <summary>
    /// Converted to a surrogate so Key and Value can be set, then converted back on return. An
    /// empty message gives key 0 and value 0.
    /// </summary>
    private static KeyValuePair<byte, int> Read(KeyValuePair<byte, int> pair, ProtoBuf.ProtoReader source)
    {
        ProtoBuf.KeyValuePairSurrogate<byte, int> tmp1 = pair;
        int num;
        while ((num = source.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    tmp1.Key = source.ReadByte();
                    continue;
                case 2:
                    tmp1.Value = source.ReadInt32();
                    continue;
                default:
                    source.SkipField();
                    break;
            }
        }
        pair = tmp1;
        return pair;
    }
    /// <summary>
    /// Array.IndexOf uses exact type equality, so a derived type or any unlisted type gets -1 and
    /// matches no case in Serialize or Deserialize.
    /// </summary>
    protected override int GetKeyImpl(Type type) { return Array.IndexOf(knownTypes, type); }
    /// <summary>
    /// Casts value to the type behind key and hands it to that type's writer. A key outside 0 to 12
    /// writes nothing and raises no error.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoBuf.ProtoWriter dest)
    {
        switch (key)
        {
            case 0: Write((PlayerStateModel)value, dest); break;
            case 1: Write((BoneGraphNodeModel)value, dest); break;
            case 2: Write((BonePosition)value, dest); break;
            case 3: Write((GameState)value, dest); break;
            case 4: Write((ClientType)value, dest); break;
            case 5: Write((GameType)value, dest); break;
            case 6: Write((GameStateModel)value, dest); break;
            case 7: Write((ProtoBuf.KeyValuePairSurrogate<byte, Dictionary<byte, int>>)value, dest); break;
            case 8: Write((KeyValuePair<byte, Dictionary<byte, int>>)value, dest); break;
            case 9: Write((ProtoBuf.KeyValuePairSurrogate<byte, PlayerStateModel>)value, dest); break;
            case 10: Write((KeyValuePair<byte, PlayerStateModel>)value, dest); break;
            case 11: Write((ProtoBuf.KeyValuePairSurrogate<byte, int>)value, dest); break;
            case 12: Write((KeyValuePair<byte, int>)value, dest); break;

            default: break;
        }
    }

    /// <summary>
    /// Passes the existing value through for merging, where value may be null. Reference types are
    /// cast directly; struct and enum keys go through the wrappers below, because unboxing a null
    /// object throws. A key outside 0 to 12 returns null.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoBuf.ProtoReader source)
    {
        switch (key)
        {
            case 0: return Read((PlayerStateModel)value, source);
            case 1: return Read((BoneGraphNodeModel)value, source);
            case 2: return ReadBonePosition(value, source);
            case 3: return ReadGameState(value, source);
            case 4: return ReadClientType(value, source);
            case 5: return ReadGameType(value, source);
            case 6: return Read((GameStateModel)value, source);
            case 7: return ReadRoundScoresSurrogate(value, source);
            case 8: return ReadRoundScoresPair(value, source);
            case 9: return ReadPlayerStateSurrogate(value, source);
            case 10: return ReadPlayerStatePair(value, source);
            case 11: return ReadScoreSurrogate(value, source);
            case 12: return ReadScorePair(value, source);

            default: return null;
        }
    }

    /// <summary>
    /// Each wrapper starts from default(T) when no value is given and otherwise unboxes the given
    /// one, then returns the result boxed as object.
    /// </summary>
    internal static object ReadBonePosition(object value, ProtoBuf.ProtoReader source) { return value == null ? Read(default(BonePosition), source) : Read((BonePosition)value, source); }

    internal static object ReadGameState(object value, ProtoBuf.ProtoReader source) { return value == null ? Read(default(GameState), source) : Read((GameState)value, source); }

    internal static object ReadClientType(object value, ProtoBuf.ProtoReader source) { return value == null ? Read(default(ClientType), source) : Read((ClientType)value, source); }

    internal static object ReadGameType(object value, ProtoBuf.ProtoReader source) { return value == null ? Read(default(GameType), source) : Read((GameType)value, source); }

    internal static object ReadRoundScoresSurrogate(object value, ProtoBuf.ProtoReader source) { return value == null ? Read(default(ProtoBuf.KeyValuePairSurrogate<byte, Dictionary<byte, int>>), source) : Read((ProtoBuf.KeyValuePairSurrogate<byte, Dictionary<byte, int>>)value, source); }

    internal static object ReadRoundScoresPair(object value, ProtoBuf.ProtoReader source) { return value == null ? Read(default(KeyValuePair<byte, Dictionary<byte, int>>), source) : Read((KeyValuePair<byte, Dictionary<byte, int>>)value, source); }

    internal static object ReadPlayerStateSurrogate(object value, ProtoBuf.ProtoReader source) { return value == null ? Read(default(ProtoBuf.KeyValuePairSurrogate<byte, PlayerStateModel>), source) : Read((ProtoBuf.KeyValuePairSurrogate<byte, PlayerStateModel>)value, source); }

    internal static object ReadPlayerStatePair(object value, ProtoBuf.ProtoReader source) { return value == null ? Read(default(KeyValuePair<byte, PlayerStateModel>), source) : Read((KeyValuePair<byte, PlayerStateModel>)value, source); }

    internal static object ReadScoreSurrogate(object value, ProtoBuf.ProtoReader source) { return value == null ? Read(default(ProtoBuf.KeyValuePairSurrogate<byte, int>), source) : Read((ProtoBuf.KeyValuePairSurrogate<byte, int>)value, source); }

    internal static object ReadScorePair(object value, ProtoBuf.ProtoReader source) { return value == null ? Read(default(KeyValuePair<byte, int>), source) : Read((KeyValuePair<byte, int>)value, source); }
    /// <summary>
    /// Set once in the constructor and read by GetKeyImpl; its order defines every key used by the
    /// dispatch switches.
    /// </summary>
    private readonly Type[] knownTypes;
}
