using System;

using ProtoBuf;
using ProtoBuf.Meta;

public sealed class BoneGraphNodeModelSerializer : TypeModel
{
    private readonly Type[] knownTypes;

    public BoneGraphNodeModelSerializer()
    {
        // The order of this array fixes the keys used by Serialize and Deserialize: index 0 is
        // BonePosition and index 1 is BoneGraphNodeModel. Reordering it would break those
        // switches.
        knownTypes = new Type[] { typeof(BonePosition), typeof(BoneGraphNodeModel) };
    }

    private static void Write(BonePosition obj, ProtoWriter dest)
    {
    }

    private static BonePosition Read(BonePosition obj, ProtoReader source)
    {
        return obj;
    }

    private static void Write(BoneGraphNodeModel obj, ProtoWriter dest)
    {
        // Only exact BoneGraphNodeModel instances are written, since a subtype's extra members
        // would be silently dropped; subtypes throw here.
        if ((object)obj.GetType() != typeof(BoneGraphNodeModel))
        {
            ThrowUnexpectedSubtype(typeof(BoneGraphNodeModel), obj.GetType());
        }
        // Zero ids are not written at all, following protobuf default omission. A reader must
        // treat a missing field 1, 2 or 3 as zero.
        byte val = obj.PlayerId;
        if (val != (byte)0)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
            ProtoWriter.WriteByte(val, dest);
        }
        byte val2 = obj.BoneId;
        if (val2 != (byte)0)
        {
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
            ProtoWriter.WriteByte(val2, dest);
        }
        // The value is signed, so a negative parent id is written and read back as negative, not
        // as a large byte.
        sbyte val3 = obj.ParentBoneId;
        if (val3 != (sbyte)0)
        {
            ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
            ProtoWriter.WriteSByte(val3, dest);
        }
        BonePosition val4 = obj.Position;
        // North is wire value 0 and is omitted like the zero ids. Read never assigns Position
        // when field 4 is absent, so the object keeps whatever Position it already holds.
        if (val4 != BonePosition.North)
        {
            ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
            // These wire numbers are fixed by this mapping, not by the enum's numeric values.
            // Changing a pairing here or in Read breaks stored data, for example 8 meaning None.
            switch (val4)
            {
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
                default:
                    {
                        // An enum value outside the ten listed names throws instead of writing an
                        // unknown number.
                        ProtoWriter.ThrowEnumException(dest, val4);
                        break;
                    }
            }
        }
    }

    private static BoneGraphNodeModel Read(BoneGraphNodeModel obj, ProtoReader source)
    {
        int num;
        // ReadFieldHeader returns 0 at the end of the input, which ends the loop.
        while ((num = source.ReadFieldHeader()) > 0)
        {
            switch (num)
            {
                case 1:
                    {
                        if ((object)obj == null)
                        {
                            obj = new BoneGraphNodeModel();
                        }
                        obj.PlayerId = source.ReadByte();
                        break;
                    }
                case 2:
                    {
                        if ((object)obj == null)
                        {
                            obj = new BoneGraphNodeModel();
                        }
                        obj.BoneId = source.ReadByte();
                        break;
                    }
                case 3:
                    {
                        if ((object)obj == null)
                        {
                            obj = new BoneGraphNodeModel();
                        }
                        obj.ParentBoneId = source.ReadSByte();
                        break;
                    }
                case 4:
                    {
                        if ((object)obj == null)
                        {
                            obj = new BoneGraphNodeModel();
                        }
                        BoneGraphNodeModel obj2 = obj;
                        int num2 = source.ReadInt32();
                        BonePosition val = default(BonePosition);
                        // This must stay the exact inverse of the mapping in Write.
                        switch (num2)
                        {
                            case 0:
                                {
                                    val = BonePosition.North;
                                    break;
                                }
                            case 1:
                                {
                                    val = BonePosition.South;
                                    break;
                                }
                            case 2:
                                {
                                    val = BonePosition.East;
                                    break;
                                }
                            case 3:
                                {
                                    val = BonePosition.West;
                                    break;
                                }
                            case 4:
                                {
                                    val = BonePosition.EE;
                                    break;
                                }
                            case 5:
                                {
                                    val = BonePosition.EW;
                                    break;
                                }
                            case 6:
                                {
                                    val = BonePosition.WE;
                                    break;
                                }
                            case 7:
                                {
                                    val = BonePosition.WW;
                                    break;
                                }
                            case 8:
                                {
                                    val = BonePosition.None;
                                    break;
                                }
                            case 9:
                                {
                                    val = BonePosition.Any;
                                    break;
                                }
                            default:
                                {
                                    // Wire values outside 0 to 9 throw, so unknown body positions
                                    // are rejected instead of being stored.
                                    source.ThrowEnumException(typeof(BonePosition), num2);
                                    break;
                                }
                        }
                        obj2.Position = val;
                        break;
                    }
                default:
                    {
                        if ((object)obj == null)
                        {
                            obj = new BoneGraphNodeModel();
                        }
                        // Unrecognised field numbers are skipped, so records carrying extra fields
                        // still load.
                        source.SkipField();
                        break;
                    }
            }
        }
        // Empty input still yields a new object with no fields set, never null.
        if ((object)obj == null)
        {
            obj = new BoneGraphNodeModel();
        }
        return obj;
    }

    protected override int GetKeyImpl(Type type)
    {
        // Unknown types give -1, which matches no case in Serialize or Deserialize.
        return Array.IndexOf(knownTypes, type);
    }

    internal static object ReadBonePosition(object obj, ProtoReader source)
    {
        // A null value becomes the default BonePosition before Read is called.
        return Read((obj == null) ? default(BonePosition) : (BonePosition)obj, source);
    }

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
                    // Keys other than 0 and 1 return null instead of throwing.
                    return null;
                }
        }
    }
}
