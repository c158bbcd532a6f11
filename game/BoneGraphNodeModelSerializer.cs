/*
 * Converts BoneGraphNodeModel objects to and from protobuf wire data by hand, through
 * protobuf-net's TypeModel hooks. GetKeyImpl turns a runtime type into an integer key, and
 * Serialize and Deserialize use that key to pick the typed Write or Read method. A node puts up to
 * four numbered fields on the wire: two byte ids, a signed parent id and a position that goes
 * through an explicit enum-to-number table, and any zero value is left out. Reading rebuilds the
 * node one field at a time and creates an instance when none is supplied. Keys come from the order
 * of knownTypes, so that array and both switch statements must stay in step.
 */
using System;

using ProtoBuf;
using ProtoBuf.Meta;

public sealed class BoneGraphNodeModelSerializer : TypeModel
{
    /// <summary>
    /// An entry's index in this array is its key: 0 is BonePosition and 1 is BoneGraphNodeModel. If
    /// the array is reordered without changing Serialize and Deserialize, values are sent to the
    /// wrong Write or Read method.
    /// </summary>
    private readonly Type[] knownTypes;

    public BoneGraphNodeModelSerializer()
    {
        knownTypes = new Type[] { typeof(BonePosition), typeof(BoneGraphNodeModel) };
    }

    /// <summary>
    /// Writes no fields for a BonePosition on its own; positions reach the wire only as field 4 of
    /// a node.
    /// </summary>
    private static void Write(BonePosition obj, ProtoWriter dest)
    {
    }

    /// <summary>
    /// Reads nothing from source and returns the value it was given.
    /// </summary>
    private static BonePosition Read(BonePosition obj, ProtoReader source)
    {
        return obj;
    }

    /// <summary>
    /// Any derived type is passed to ThrowUnexpectedSubtype before anything is written. Fields are
    /// then written in ascending number order, 1 to 4.
    /// </summary>
    private static void Write(BoneGraphNodeModel obj, ProtoWriter dest)
    {
        if (obj.GetType() != typeof(BoneGraphNodeModel))
        {
            ThrowUnexpectedSubtype(typeof(BoneGraphNodeModel), obj.GetType());
        }
        // A zero id is not written. Read assigns only the fields it finds, so after a round trip
        // an omitted id keeps whatever value the receiving object already had.
        byte playerId = obj.PlayerId;
        if (playerId != 0)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
            ProtoWriter.WriteByte(playerId, dest);
        }
        byte boneId = obj.BoneId;
        if (boneId != 0)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
            ProtoWriter.WriteByte(boneId, dest);
        }
        // The parent id is signed. A negative value such as -1 is nonzero, so it is written with
        // WriteSByte, while 0 is omitted.
        sbyte parentBoneId = obj.ParentBoneId;
        if (parentBoneId != 0)
        {
            ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
            ProtoWriter.WriteSByte(parentBoneId, dest);
        }
        BonePosition position = obj.Position;
        // North is wire value 0 and is omitted like the zero ids. Read never assigns Position
        // when field 4 is absent, so the object keeps whatever Position it already holds.
        if (position != BonePosition.North)
        {
            ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
            // These wire numbers are fixed by this mapping, not by the enum's numeric values.
            // Changing a pairing here or in Read breaks stored data, for example 8 meaning None.
            switch (position)
            {
                // This case cannot be reached, because the enclosing check has already excluded
                // North.
                case BonePosition.North:
                    {
                        ProtoWriter.WriteInt32(0, dest);
                        break;
                    }
                case BonePosition.South:
                    {
                        ProtoWriter.WriteInt32(1, dest);
                        break;
                    }
                case BonePosition.East:
                    {
                        ProtoWriter.WriteInt32(2, dest);
                        break;
                    }
                case BonePosition.West:
                    {
                        ProtoWriter.WriteInt32(3, dest);
                        break;
                    }
                case BonePosition.EE:
                    {
                        ProtoWriter.WriteInt32(4, dest);
                        break;
                    }
                case BonePosition.EW:
                    {
                        ProtoWriter.WriteInt32(5, dest);
                        break;
                    }
                case BonePosition.WE:
                    {
                        ProtoWriter.WriteInt32(6, dest);
                        break;
                    }
                case BonePosition.WW:
                    {
                        ProtoWriter.WriteInt32(7, dest);
                        break;
                    }
                case BonePosition.None:
                    {
                        ProtoWriter.WriteInt32(8, dest);
                        break;
                    }
                case BonePosition.Any:
                    {
                        ProtoWriter.WriteInt32(9, dest);
                        break;
                    }
                // An enum value outside the ten listed, such as one cast from an arbitrary
                // integer, goes to ThrowEnumException instead of being written.
                default:
                    {
                        ProtoWriter.ThrowEnumException(dest, position);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Fields are handled in whatever order they arrive. If a field number appears more than once,
    /// the later value overwrites the earlier one. When obj is null, an instance is created on the
    /// first field so that later fields have somewhere to go.
    /// </summary>
    private static BoneGraphNodeModel Read(BoneGraphNodeModel obj, ProtoReader source)
    {
        int num;
        // ReadFieldHeader returns zero or less at the end of the current message, which ends the
        // loop.
        while ((num = source.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    {
                        // The same null check appears in every case, so whichever field comes
                        // first creates the instance.
                        if (obj == null)
                        {
                            obj = new BoneGraphNodeModel();
                        }
                        obj.PlayerId = source.ReadByte();
                        break;
                    }
                case 2:
                    {
                        if (obj == null)
                        {
                            obj = new BoneGraphNodeModel();
                        }
                        obj.BoneId = source.ReadByte();
                        break;
                    }
                case 3:
                    {
                        if (obj == null)
                        {
                            obj = new BoneGraphNodeModel();
                        }
                        obj.ParentBoneId = source.ReadSByte();
                        break;
                    }
                case 4:
                    {
                        if (obj == null)
                        {
                            obj = new BoneGraphNodeModel();
                        }
                        // The wire number is mapped back through the same table that Write uses;
                        // for example, 5 becomes EW and 8 becomes None.
                        int positionNumber = source.ReadInt32();
                        BonePosition position = default(BonePosition);
                        switch (positionNumber)
                        {
                            case 0:
                                {
                                    position = BonePosition.North;
                                    break;
                                }
                            case 1:
                                {
                                    position = BonePosition.South;
                                    break;
                                }
                            case 2:
                                {
                                    position = BonePosition.East;
                                    break;
                                }
                            case 3:
                                {
                                    position = BonePosition.West;
                                    break;
                                }
                            case 4:
                                {
                                    position = BonePosition.EE;
                                    break;
                                }
                            case 5:
                                {
                                    position = BonePosition.EW;
                                    break;
                                }
                            case 6:
                                {
                                    position = BonePosition.WE;
                                    break;
                                }
                            case 7:
                                {
                                    position = BonePosition.WW;
                                    break;
                                }
                            case 8:
                                {
                                    position = BonePosition.None;
                                    break;
                                }
                            case 9:
                                {
                                    position = BonePosition.Any;
                                    break;
                                }
                            // An unlisted number, such as 10, goes to ThrowEnumException instead
                            // of being mapped to an enum member.
                            default:
                                {
                                    source.ThrowEnumException(typeof(BonePosition), positionNumber);
                                    break;
                                }
                        }
                        obj.Position = position;
                        break;
                    }
                // Unknown field numbers are skipped with SkipField, so data that carries extra
                // fields can still be read. An instance is still created here.
                default:
                    {
                        if (obj == null)
                        {
                            obj = new BoneGraphNodeModel();
                        }
                        source.SkipField();
                        break;
                    }
            }
        }
        // For an empty message read with a null obj, this returns a new default instance instead
        // of null.
        if (obj == null)
        {
            obj = new BoneGraphNodeModel();
        }
        return obj;
    }

    /// <summary>
    /// Array.IndexOf gives -1 for any type not in knownTypes; BoneGraphNodeModel gives 1.
    /// </summary>
    protected override int GetKeyImpl(Type type)
    {
        return Array.IndexOf(knownTypes, type);
    }

    /// <summary>
    /// Unboxes the incoming object, using the enum's zero value when obj is null, and passes it to
    /// the BonePosition Read.
    /// </summary>
    internal static object ReadBonePosition(object obj, ProtoReader source)
    {
        return Read((obj == null) ? default(BonePosition) : (BonePosition)obj, source);
    }

    /// <summary>
    /// The key is expected to come from GetKeyImpl. Any key other than 0 or 1 matches no case, so
    /// nothing is written.
    /// </summary>
    protected override void Serialize(int key, object value, ProtoWriter dest)
    {
        switch (key)
        {
            case 0:
                {
                    Write((BonePosition)value, dest);
                    break;
                }
            case 1:
                {
                    Write((BoneGraphNodeModel)value, dest);
                    break;
                }
        }
    }

    /// <summary>
    /// Any key other than 0 or 1 returns null without reading from source.
    /// </summary>
    protected override object Deserialize(int key, object value, ProtoReader source)
    {
        switch (key)
        {
            case 0:
                {
                    return ReadBonePosition(value, source);
                }
            case 1:
                {
                    return Read((BoneGraphNodeModel)value, source);
                }
            default:
                {
                    return null;
                }
        }
    }
}
