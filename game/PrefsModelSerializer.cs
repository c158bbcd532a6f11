using System;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed class PrefsModelSerializer : TypeModel
{
  private readonly Type[] knownTypes;

  public PrefsModelSerializer() {
    knownTypes = new Type[] {
      typeof(AIDifficulty),
      typeof(GameType),
      typeof(ClientType),
      typeof(GroundMaterial),
      typeof(PrefsModel)
    };
  }

  private static void Write(AIDifficulty a, ProtoWriter b)
  {
  }

  private static AIDifficulty Read(AIDifficulty a, ProtoReader b)
  {
    return a;
  }

  private static void Write(GameType a, ProtoWriter b)
  {
  }

  private static GameType Read(GameType a, ProtoReader b)
  {
    return a;
  }

  private static void Write(ClientType a, ProtoWriter b)
  {
  }

  private static ClientType Read(ClientType a, ProtoReader b)
  {
    return a;
  }

  private static void Write(GroundMaterial a, ProtoWriter b)
  {
  }

  private static GroundMaterial Read(GroundMaterial a, ProtoReader b)
  {
    return a;
  }

  private static void Write(PrefsModel a, ProtoWriter b)
  {
    // Only PrefsModel's own fields are written below, so a subclass is rejected rather than
    // silently losing its extra state.
    if(a.GetType() != typeof(PrefsModel)) TypeModel.ThrowUnexpectedSubtype(typeof(PrefsModel), a.GetType());
    // Each field is written only when it differs from its default (EASY, BrutalDoubles, Untested,
    // Felt, 0, false or null). The field numbers 1 to 17 are the stored format, so renumbering or
    // reusing one misreads saved data.
    AIDifficulty val0 = a.AiDifficulty;
    if(val0 != AIDifficulty.EASY)
    {
      ProtoWriter.WriteFieldHeader(1, WireType.Variant, b);
      switch(val0)
      {
        case AIDifficulty.EASY: ProtoWriter.WriteInt32((int)AIDifficulty.EASY, b); break;
        case AIDifficulty.MEDIUM: ProtoWriter.WriteInt32((int)AIDifficulty.MEDIUM, b); break;
        case AIDifficulty.HARD: ProtoWriter.WriteInt32((int)AIDifficulty.HARD, b); break;
        // An undefined enum value throws here rather than being written as a raw number.
        default:
          ProtoWriter.ThrowEnumException(b, val0); break;
      }
    }
    GameType val1 = a.GameType;
    if(val1 != GameType.BrutalDoubles)
    {
      ProtoWriter.WriteFieldHeader(2, WireType.Variant, b);
      switch(val1)
      {
        case GameType.BrutalDoubles: ProtoWriter.WriteInt32((int)GameType.BrutalDoubles, b); break;
        case GameType.BlindBrutal: ProtoWriter.WriteInt32((int)GameType.BlindBrutal, b); break;
        case GameType.Brutal: ProtoWriter.WriteInt32((int)GameType.Brutal, b); break;
        case GameType.Domino: ProtoWriter.WriteInt32((int)GameType.Domino, b); break;
        case GameType.Random: ProtoWriter.WriteInt32((int)GameType.Random, b); break;
        default:
          ProtoWriter.ThrowEnumException(b, val1); break;
      }
    }
    ClientType val2 = a.ClientType;
    if(val2 != ClientType.Untested)
    {
      ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
      switch(val2)
      {
        case ClientType.Untested: ProtoWriter.WriteInt32((int)ClientType.Untested, b); break;
        case ClientType.Modern: ProtoWriter.WriteInt32((int)ClientType.Modern, b); break;
        case ClientType.Legacy: ProtoWriter.WriteInt32((int)ClientType.Legacy, b); break;
        default:
          ProtoWriter.ThrowEnumException(b, val2); break;
      }
    }
    GroundMaterial val3 = a.GroundMaterial;
    if(val3 != GroundMaterial.Felt)
    {
      ProtoWriter.WriteFieldHeader(4, WireType.Variant, b);
      switch(val3)
      {
        case GroundMaterial.Felt: ProtoWriter.WriteInt32((int)GroundMaterial.Felt, b); break;
        case GroundMaterial.Wood: ProtoWriter.WriteInt32((int)GroundMaterial.Wood, b); break;
        case GroundMaterial.Brick: ProtoWriter.WriteInt32((int)GroundMaterial.Brick, b); break;
        case GroundMaterial.Marble: ProtoWriter.WriteInt32((int)GroundMaterial.Marble, b); break;
        default:
          ProtoWriter.ThrowEnumException(b, val3); break;
      }
    }
    // WriteByte emits a varint, so values from 128 to 255 take two bytes on the wire.
    Byte val4 = a.NumPlayers;
    if(val4 != 0)
    {
      ProtoWriter.WriteFieldHeader(5, WireType.Variant, b);
      ProtoWriter.WriteByte(val4, b);
    }
    Boolean val5 = a.SoundFx;
    if(val5 != false)
    {
      ProtoWriter.WriteFieldHeader(6, WireType.Variant, b);
      ProtoWriter.WriteBoolean(val5, b);
    }
    Boolean val6 = a.Music;
    if(val6 != false)
    {
      ProtoWriter.WriteFieldHeader(7, WireType.Variant, b);
      ProtoWriter.WriteBoolean(val6, b);
    }
    Byte val7 = a.SetSize;
    if(val7 != 0)
    {
      ProtoWriter.WriteFieldHeader(8, WireType.Variant, b);
      ProtoWriter.WriteByte(val7, b);
    }
    Byte val8 = a.DoubleBlankPoints;
    if(val8 != 0)
    {
      ProtoWriter.WriteFieldHeader(9, WireType.Variant, b);
      ProtoWriter.WriteByte(val8, b);
    }
    // Only null is omitted, so any non-null string, whatever its length, gets a field.
    String val9 = a.PlayerNic;
    if(val9 != null)
    {
      ProtoWriter.WriteFieldHeader(10, WireType.String, b);
      ProtoWriter.WriteString(val9, b);
    }
    String val10 = a.LastVersionLaunched;
    if(val10 != null)
    {
      ProtoWriter.WriteFieldHeader(11, WireType.String, b);
      ProtoWriter.WriteString(val10, b);
    }
    String val11 = a.LastGameId;
    if(val11 != null)
    {
      ProtoWriter.WriteFieldHeader(12, WireType.String, b);
      ProtoWriter.WriteString(val11, b);
    }
    // WriteInt32 with a varint wire type encodes a negative count as ten bytes, while small
    // positive counts take one or two bytes.
    Int32 val12 = a.HardAIGamesWon;
    if(val12 != 0)
    {
      ProtoWriter.WriteFieldHeader(13, WireType.Variant, b);
      ProtoWriter.WriteInt32(val12, b);
    }
    Boolean val13 = a.HideMessages;
    if(val13 != false)
    {
      ProtoWriter.WriteFieldHeader(14, WireType.Variant, b);
      ProtoWriter.WriteBoolean(val13, b);
    }
    Boolean val14 = a.TutorialCompleted;
    if(val14 != false)
    {
      ProtoWriter.WriteFieldHeader(15, WireType.Variant, b);
      ProtoWriter.WriteBoolean(val14, b);
    }
    Int32 val15 = a.GamesFinished;
    if(val15 != 0)
    {
      ProtoWriter.WriteFieldHeader(16, WireType.Variant, b);
      ProtoWriter.WriteInt32(val15, b);
    }
    Boolean val16 = a.UpgradedFrom1x;
    if(val16 != false)
    {
      ProtoWriter.WriteFieldHeader(17, WireType.Variant, b);
      ProtoWriter.WriteBoolean(val16, b);
    }
  }

  /// <summary>
  /// Fields absent from the data are never assigned, so reading into an existing instance keeps its
  /// current values for them. Because Write omits defaults, stored data never resets a field back
  /// to its default on an existing instance.
  /// </summary>
  private static PrefsModel Read(PrefsModel a, ProtoReader b)
  {
    int num;
    // ReadFieldHeader returns 0 at the end of the message, which ends the loop.
    while((num = b.ReadFieldHeader()) > 0)
    {
      switch(num)
      {
        case 1:
        {
          // The instance is created only once a field is actually read, so a caller-supplied
          // instance is filled in place.
          if(a == null) a = new PrefsModel();
          AIDifficulty val0 = default(AIDifficulty);
          int raw0 = b.ReadInt32();
          // A number outside the listed members throws instead of being stored as an undefined
          // enum value.
          switch(raw0)
          {
            case (int)AIDifficulty.EASY: val0 = AIDifficulty.EASY; break;
            case (int)AIDifficulty.MEDIUM: val0 = AIDifficulty.MEDIUM; break;
            case (int)AIDifficulty.HARD: val0 = AIDifficulty.HARD; break;
            default:
              b.ThrowEnumException(typeof(AIDifficulty), raw0); break;
          }
          a.AiDifficulty = val0;
        }
        break;
        case 2:
        {
          if(a == null) a = new PrefsModel();
          GameType val1 = default(GameType);
          int raw1 = b.ReadInt32();
          switch(raw1)
          {
            case (int)GameType.BrutalDoubles: val1 = GameType.BrutalDoubles; break;
            case (int)GameType.BlindBrutal: val1 = GameType.BlindBrutal; break;
            case (int)GameType.Brutal: val1 = GameType.Brutal; break;
            case (int)GameType.Domino: val1 = GameType.Domino; break;
            case (int)GameType.Random: val1 = GameType.Random; break;
            default:
              b.ThrowEnumException(typeof(GameType), raw1); break;
          }
          a.GameType = val1;
        }
        break;
        case 3:
        {
          if(a == null) a = new PrefsModel();
          ClientType val2 = default(ClientType);
          int raw2 = b.ReadInt32();
          switch(raw2)
          {
            case (int)ClientType.Untested: val2 = ClientType.Untested; break;
            case (int)ClientType.Modern: val2 = ClientType.Modern; break;
            case (int)ClientType.Legacy: val2 = ClientType.Legacy; break;
            default:
              b.ThrowEnumException(typeof(ClientType), raw2); break;
          }
          a.ClientType = val2;
        }
        break;
        case 4:
        {
          if(a == null) a = new PrefsModel();
          GroundMaterial val3 = default(GroundMaterial);
          int raw3 = b.ReadInt32();
          switch(raw3)
          {
            case (int)GroundMaterial.Felt: val3 = GroundMaterial.Felt; break;
            case (int)GroundMaterial.Wood: val3 = GroundMaterial.Wood; break;
            case (int)GroundMaterial.Brick: val3 = GroundMaterial.Brick; break;
            case (int)GroundMaterial.Marble: val3 = GroundMaterial.Marble; break;
            default:
              b.ThrowEnumException(typeof(GroundMaterial), raw3); break;
          }
          a.GroundMaterial = val3;
        }
        break;
        case 5:
          if(a == null) a = new PrefsModel();
          a.NumPlayers = b.ReadByte();
          break;
        case 6:
          if(a == null) a = new PrefsModel();
          a.SoundFx = b.ReadBoolean();
          break;
        case 7:
          if(a == null) a = new PrefsModel();
          a.Music = b.ReadBoolean();
          break;
        case 8:
          if(a == null) a = new PrefsModel();
          a.SetSize = b.ReadByte();
          break;
        case 9:
          if(a == null) a = new PrefsModel();
          a.DoubleBlankPoints = b.ReadByte();
          break;
        case 10:
          if(a == null) a = new PrefsModel();
          a.PlayerNic = b.ReadString();
          break;
        case 11:
          if(a == null) a = new PrefsModel();
          a.LastVersionLaunched = b.ReadString();
          break;
        case 12:
          if(a == null) a = new PrefsModel();
          a.LastGameId = b.ReadString();
          break;
        case 13:
          if(a == null) a = new PrefsModel();
          a.HardAIGamesWon = b.ReadInt32();
          break;
        case 14:
          if(a == null) a = new PrefsModel();
          a.HideMessages = b.ReadBoolean();
          break;
        case 15:
          if(a == null) a = new PrefsModel();
          a.TutorialCompleted = b.ReadBoolean();
          break;
        case 16:
          if(a == null) a = new PrefsModel();
          a.GamesFinished = b.ReadInt32();
          break;
        case 17:
          if(a == null) a = new PrefsModel();
          a.UpgradedFrom1x = b.ReadBoolean();
          break;
        // Unknown field numbers are skipped, so data carrying extra fields still loads.
        default:
          if(a == null) a = new PrefsModel();
          b.SkipField();
          break;
      }
    }
    // Empty input still yields a new PrefsModel, so this method never returns null.
    if(a == null) a = new PrefsModel();
    return a;
  }

  protected override int GetKeyImpl(Type type)
  {
    // The array index is the key that Serialize and Deserialize switch on. Reordering knownTypes
    // requires the same change to both switches. A type not in the list yields -1.
    return Array.IndexOf(knownTypes, type);
  }

  protected override void Serialize(int key, object value, ProtoWriter dest)
  {
    switch(key)
    {
      case 0:
        Write((AIDifficulty)value, dest);
        break;
      case 1:
        Write((GameType)value, dest);
        break;
      case 2:
        Write((ClientType)value, dest);
        break;
      case 3:
        Write((GroundMaterial)value, dest);
        break;
      case 4:
        Write((PrefsModel)value, dest);
        break;
    }
  }

  protected override object Deserialize(int key, object value, ProtoReader source)
  {
    switch(key)
    {
      case 0: return ReadAIDifficulty(value, source);
      case 1: return ReadGameType(value, source);
      case 2: return ReadClientType(value, source);
      case 3: return ReadGroundMaterial(value, source);
      case 4: return Read((PrefsModel)value, source);
    }
    // Keys with no case, such as -1, produce null.
    return null;
  }

  /// <summary>
  /// A null argument is replaced by the enum's default value before reading.
  /// </summary>
  internal static object ReadAIDifficulty(object value, ProtoReader source) { return value == null ? Read(default(AIDifficulty), source) : Read((AIDifficulty)value, source); }
  internal static object ReadGameType(object value, ProtoReader source) { return value == null ? Read(default(GameType), source) : Read((GameType)value, source); }
  internal static object ReadClientType(object value, ProtoReader source) { return value == null ? Read(default(ClientType), source) : Read((ClientType)value, source); }
  internal static object ReadGroundMaterial(object value, ProtoReader source) { return value == null ? Read(default(GroundMaterial), source) : Read((GroundMaterial)value, source); }
}
