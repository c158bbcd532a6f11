/*
 * Holds one node of a per-player bone graph (a bone, its parent bone and its position), serialized
 * by protobuf-net through four tagged properties.
 */
using System;
using ProtoBuf;

[ProtoContract]
public class BoneGraphNodeModel
{
    private byte playerId;
    private byte boneId;
    /// <summary>
    /// Signed, unlike the other ids, so a parent id can be negative.
    /// </summary>
    private sbyte parentBoneId;
    private BonePosition position;

    /// <summary>
    /// Gives the serializer an instance to fill through the property setters.
    /// </summary>
    public BoneGraphNodeModel()
    {
    }

    public BoneGraphNodeModel(byte playerIndex, byte boneId, sbyte parentBoneId, BonePosition position)
    {
        this.playerId = playerIndex;
        this.boneId = boneId;
        this.parentBoneId = parentBoneId;
        this.position = position;
    }

    /// <summary>
    /// Tags 1 to 4 define the wire format, so renumbering them breaks reading data already
    /// serialized.
    /// </summary>
    [ProtoMember(1)]
    public byte PlayerId { get { return playerId; } set { playerId = value; } }

    [ProtoMember(2)]
    public byte BoneId { get { return boneId; } set { boneId = value; } }

    [ProtoMember(3)]
    public sbyte ParentBoneId { get { return parentBoneId; } set { parentBoneId = value; } }

    [ProtoMember(4)]
    public BonePosition Position { get { return position; } set { position = value; } }

    public override string ToString()
    {
        // The position is rendered by its own ToString.
        return String.Format("BoneGraphNode => player: {0}, bone: {1}, parentBone: {2}, position: {3}", playerId, boneId, parentBoneId, position);
    }
}
