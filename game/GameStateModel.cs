/*
 * Holds one game's state as a protobuf-net contract: flags, byte-sized counters and settings, a
 * list of bone graph nodes, a two-level byte-keyed map of int scores, and per-player state records
 * keyed by byte. It has no behavior; every member is a public auto-property serialized under a
 * fixed tag.
 */
using ProtoBuf;
using System.Collections.Generic;

[ProtoContract]
public class GameStateModel
{
    /// <summary>
    /// Tag numbers identify fields on the wire, so renumbering or reusing one makes stored data
    /// load into the wrong property.
    /// </summary>
    [ProtoMember(1)]
    public string GameId
    {
        get;
        set;
    }

    [ProtoMember(2)]
    public bool GameOver
    {
        get;
        set;
    }

    [ProtoMember(3)]
    public byte RoundNumber
    {
        get;
        set;
    }

    [ProtoMember(4)]
    public bool RoundFinished
    {
        get;
        set;
    }

    [ProtoMember(5)]
    public byte SetSize
    {
        get;
        set;
    }

    [ProtoMember(6)]
    public byte DoubleBlankPoints
    {
        get;
        set;
    }

    [ProtoMember(7)]
    public GameState GameState
    {
        get;
        set;
    }

    [ProtoMember(8)]
    public ClientType ClientType
    {
        get;
        set;
    }

    [ProtoMember(9)]
    public GameType GameType
    {
        get;
        set;
    }

    [ProtoMember(10)]
    public byte NumPlayers
    {
        get;
        set;
    }

    [ProtoMember(11)]
    public byte CurrentTurnPlayer
    {
        get;
        set;
    }

    /// <summary>
    /// Unlike the other small counters this is signed, so it can carry negative values.
    /// </summary>
    [ProtoMember(12)]
    public sbyte RoundOpeningRequireBoneId
    {
        get;
        set;
    }

    /// <summary>
    /// These initializers give a constructed instance non-null, empty collections when no entries
    /// are present.
    /// </summary>
    [ProtoMember(13)]
    public List<BoneGraphNodeModel> BoneGraphNodes
    {
        get;
        set;
    } = new List<BoneGraphNodeModel>();

    [ProtoMember(14)]
    public Dictionary<byte, Dictionary<byte, int>> PlayerScores
    {
        get;
        set;
    } = new Dictionary<byte, Dictionary<byte, int>>();

    [ProtoMember(15)]
    public Dictionary<byte, PlayerStateModel> PlayerStates
    {
        get;
        set;
    } = new Dictionary<byte, PlayerStateModel>();
}
