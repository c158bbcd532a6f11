/*
 * Converts PrefsModel objects to and from the protobuf wire format with ProtoWriter and
 * ProtoReader, using hand-written code per type in place of runtime reflection. GetKeyImpl maps a
 * type to its index in knownTypes, and protobuf-net passes that index as the key to Serialize and
 * Deserialize, which dispatch to the matching static Write or Read overload. The PrefsModel pair
 * does the real work: Write emits numbered fields 1 to 17 and skips values left at their defaults.
 * Read loops over whatever fields arrive, in any order, and fills a new or existing object. The
 * only shared state is the knownTypes array, which is set once in the constructor and only read
 * after that.
 */
using System;
using ProtoBuf;
using ProtoBuf.Meta;

public sealed class PrefsModelSerializer : TypeModel
{
  /// <summary>
  /// The position of each type in this array is its key, so the order must match the case numbers
  /// in Serialize and Deserialize.
  /// </summary>
  private readonly Type[] knownTypes;

  public PrefsModelSerializer() {
    // Keys come from this order: AIDifficulty 0, GameType 1, ClientType 2, GroundMaterial 3,
    // PrefsModel 4. Inserting or reordering an entry without updating both switches sends values
    // to the wrong overload and makes the casts fail.
    knownTypes = new Type[] {
      typeof(AIDifficulty),
      typeof(GameType),
      typeof(ClientType),
      typeof(GroundMaterial),
      typeof(PrefsModel)
    };
  }

  private static void Write(AIDifficulty value, ProtoWriter dest)
  {
  }

  private static AIDifficulty Read(AIDifficulty value, ProtoReader source)
  {
    return value;
  }

  private static void Write(GameType value, ProtoWriter dest)
  {
  }

  private static GameType Read(GameType value, ProtoReader source)
  {
    return value;
  }

  private static void Write(ClientType value, ProtoWriter dest)
  {
  }

  private static ClientType Read(ClientType value, ProtoReader source)
  {
    return value;
  }

  private static void Write(GroundMaterial value, ProtoWriter dest)
  {
  }

  private static GroundMaterial Read(GroundMaterial value, ProtoReader source)
  {
    return value;
  }

  private static void Write(PrefsModel obj, ProtoWriter dest)
  {
    // The check is for the exact type, so a subclass of PrefsModel is rejected here rather than
    // written with some of its data dropped.
    if(obj.GetType() != typeof(PrefsModel)) TypeModel.ThrowUnexpectedSubtype(typeof(PrefsModel), obj.GetType());
    // Each field is written only when it differs from its default (EASY, BrutalDoubles, Untested,
    // Felt, 0, false or null). The field numbers 1 to 17 are the stored format, so renumbering or
    // reusing one misreads saved data.
    AIDifficulty aiDifficulty = obj.AiDifficulty;
    if(aiDifficulty != AIDifficulty.EASY)
    {
      ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
      // The enum is written as its underlying int with varint encoding. Any value that is not a
      // named member, such as (AIDifficulty)99 produced by a cast, reaches default and throws, so
      // bad data is never stored.
      switch(aiDifficulty)
      {
        case AIDifficulty.EASY: ProtoWriter.WriteInt32((int)AIDifficulty.EASY, dest); break;
        case AIDifficulty.MEDIUM: ProtoWriter.WriteInt32((int)AIDifficulty.MEDIUM, dest); break;
        case AIDifficulty.HARD: ProtoWriter.WriteInt32((int)AIDifficulty.HARD, dest); break;
        default:
          ProtoWriter.ThrowEnumException(dest, aiDifficulty); break;
      }
    }
    GameType gameType = obj.GameType;
    if(gameType != GameType.BrutalDoubles)
    {
      ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
      // GameType has five named members here. A value added to the enum but not to this switch
      // throws on save, and the matching switch in Read would also reject it on load.
      switch(gameType)
      {
        case GameType.BrutalDoubles: ProtoWriter.WriteInt32((int)GameType.BrutalDoubles, dest); break;
        case GameType.BlindBrutal: ProtoWriter.WriteInt32((int)GameType.BlindBrutal, dest); break;
        case GameType.Brutal: ProtoWriter.WriteInt32((int)GameType.Brutal, dest); break;
        case GameType.Domino: ProtoWriter.WriteInt32((int)GameType.Domino, dest); break;
        case GameType.Random: ProtoWriter.WriteInt32((int)GameType.Random, dest); break;
        default:
          ProtoWriter.ThrowEnumException(dest, gameType); break;
      }
    }
    ClientType clientType = obj.ClientType;
    if(clientType != ClientType.Untested)
    {
      ProtoWriter.WriteFieldHeader(3, WireType.Variant, dest);
      switch(clientType)
      {
        case ClientType.Untested: ProtoWriter.WriteInt32((int)ClientType.Untested, dest); break;
        case ClientType.Modern: ProtoWriter.WriteInt32((int)ClientType.Modern, dest); break;
        case ClientType.Legacy: ProtoWriter.WriteInt32((int)ClientType.Legacy, dest); break;
        default:
          ProtoWriter.ThrowEnumException(dest, clientType); break;
      }
    }
    GroundMaterial groundMaterial = obj.GroundMaterial;
    if(groundMaterial != GroundMaterial.Felt)
    {
      ProtoWriter.WriteFieldHeader(4, WireType.Variant, dest);
      switch(groundMaterial)
      {
        case GroundMaterial.Felt: ProtoWriter.WriteInt32((int)GroundMaterial.Felt, dest); break;
        case GroundMaterial.Wood: ProtoWriter.WriteInt32((int)GroundMaterial.Wood, dest); break;
        case GroundMaterial.Brick: ProtoWriter.WriteInt32((int)GroundMaterial.Brick, dest); break;
        case GroundMaterial.Marble: ProtoWriter.WriteInt32((int)GroundMaterial.Marble, dest); break;
        default:
          ProtoWriter.ThrowEnumException(dest, groundMaterial); break;
      }
    }
    // Bytes go out as varints, so a NumPlayers of 4 takes one byte after the field header.
    Byte numPlayers = obj.NumPlayers;
    if(numPlayers != 0)
    {
      ProtoWriter.WriteFieldHeader(5, WireType.Variant, dest);
      ProtoWriter.WriteByte(numPlayers, dest);
    }
    Boolean soundFx = obj.SoundFx;
    if(soundFx != false)
    {
      ProtoWriter.WriteFieldHeader(6, WireType.Variant, dest);
      ProtoWriter.WriteBoolean(soundFx, dest);
    }
    Boolean music = obj.Music;
    if(music != false)
    {
      ProtoWriter.WriteFieldHeader(7, WireType.Variant, dest);
      ProtoWriter.WriteBoolean(music, dest);
    }
    Byte setSize = obj.SetSize;
    if(setSize != 0)
    {
      ProtoWriter.WriteFieldHeader(8, WireType.Variant, dest);
      ProtoWriter.WriteByte(setSize, dest);
    }
    Byte doubleBlankPoints = obj.DoubleBlankPoints;
    if(doubleBlankPoints != 0)
    {
      ProtoWriter.WriteFieldHeader(9, WireType.Variant, dest);
      ProtoWriter.WriteByte(doubleBlankPoints, dest);
    }
    // Only null is skipped, so an empty string is still written as a zero-length field and reads
    // back as an empty string, not null.
    String playerNic = obj.PlayerNic;
    if(playerNic != null)
    {
      ProtoWriter.WriteFieldHeader(10, WireType.String, dest);
      ProtoWriter.WriteString(playerNic, dest);
    }
    String lastVersionLaunched = obj.LastVersionLaunched;
    if(lastVersionLaunched != null)
    {
      ProtoWriter.WriteFieldHeader(11, WireType.String, dest);
      ProtoWriter.WriteString(lastVersionLaunched, dest);
    }
    String lastGameId = obj.LastGameId;
    if(lastGameId != null)
    {
      ProtoWriter.WriteFieldHeader(12, WireType.String, dest);
      ProtoWriter.WriteString(lastGameId, dest);
    }
    // WriteInt32 writes a negative count as a ten-byte varint, while positive counts stay short.
    Int32 hardAIGamesWon = obj.HardAIGamesWon;
    if(hardAIGamesWon != 0)
    {
      ProtoWriter.WriteFieldHeader(13, WireType.Variant, dest);
      ProtoWriter.WriteInt32(hardAIGamesWon, dest);
    }
    Boolean hideMessages = obj.HideMessages;
    if(hideMessages != false)
    {
      ProtoWriter.WriteFieldHeader(14, WireType.Variant, dest);
      ProtoWriter.WriteBoolean(hideMessages, dest);
    }
    Boolean tutorialCompleted = obj.TutorialCompleted;
    if(tutorialCompleted != false)
    {
      ProtoWriter.WriteFieldHeader(15, WireType.Variant, dest);
      ProtoWriter.WriteBoolean(tutorialCompleted, dest);
    }
    Int32 gamesFinished = obj.GamesFinished;
    if(gamesFinished != 0)
    {
      ProtoWriter.WriteFieldHeader(16, WireType.Variant, dest);
      ProtoWriter.WriteInt32(gamesFinished, dest);
    }
    Boolean upgradedFrom1x = obj.UpgradedFrom1x;
    if(upgradedFrom1x != false)
    {
      ProtoWriter.WriteFieldHeader(17, WireType.Variant, dest);
      ProtoWriter.WriteBoolean(upgradedFrom1x, dest);
    }
  }

  private static PrefsModel Read(PrefsModel obj, ProtoReader source)
  {
    // Holds each field number from the stream. ReadFieldHeader returns 0 or less once the current
    // message ends, which ends the loop.
    int num;
    while((num = source.ReadFieldHeader()) > 0)
    {
      // Fields are handled in the order they arrive. If a field number repeats, the later value
      // overwrites the earlier one.
      switch(num)
      {
        case 1:
        {
          // The object is created lazily on the first field. When the caller passes an existing
          // PrefsModel, that object is updated in place, and fields missing from the stream keep
          // their current values rather than being reset. This matters because Write leaves out
          // default values.
          if(obj == null) obj = new PrefsModel();
          AIDifficulty aiDifficulty = default(AIDifficulty);
          // The raw int is checked against the named members before it is assigned. A stored
          // number that is not among them, such as 7, throws rather than producing an undefined
          // enum value.
          int aiDifficultyNumber = source.ReadInt32();
          switch(aiDifficultyNumber)
          {
            case (int)AIDifficulty.EASY: aiDifficulty = AIDifficulty.EASY; break;
            case (int)AIDifficulty.MEDIUM: aiDifficulty = AIDifficulty.MEDIUM; break;
            case (int)AIDifficulty.HARD: aiDifficulty = AIDifficulty.HARD; break;
            default:
              source.ThrowEnumException(typeof(AIDifficulty), aiDifficultyNumber); break;
          }
          obj.AiDifficulty = aiDifficulty;
        }
        break;
        case 2:
        {
          if(obj == null) obj = new PrefsModel();
          GameType gameType = default(GameType);
          int gameTypeNumber = source.ReadInt32();
          switch(gameTypeNumber)
          {
            case (int)GameType.BrutalDoubles: gameType = GameType.BrutalDoubles; break;
            case (int)GameType.BlindBrutal: gameType = GameType.BlindBrutal; break;
            case (int)GameType.Brutal: gameType = GameType.Brutal; break;
            case (int)GameType.Domino: gameType = GameType.Domino; break;
            case (int)GameType.Random: gameType = GameType.Random; break;
            default:
              source.ThrowEnumException(typeof(GameType), gameTypeNumber); break;
          }
          obj.GameType = gameType;
        }
        break;
        case 3:
        {
          if(obj == null) obj = new PrefsModel();
          ClientType clientType = default(ClientType);
          int clientTypeNumber = source.ReadInt32();
          switch(clientTypeNumber)
          {
            case (int)ClientType.Untested: clientType = ClientType.Untested; break;
            case (int)ClientType.Modern: clientType = ClientType.Modern; break;
            case (int)ClientType.Legacy: clientType = ClientType.Legacy; break;
            default:
              source.ThrowEnumException(typeof(ClientType), clientTypeNumber); break;
          }
          obj.ClientType = clientType;
        }
        break;
        case 4:
        {
          if(obj == null) obj = new PrefsModel();
          GroundMaterial groundMaterial = default(GroundMaterial);
          int groundMaterialNumber = source.ReadInt32();
          switch(groundMaterialNumber)
          {
            case (int)GroundMaterial.Felt: groundMaterial = GroundMaterial.Felt; break;
            case (int)GroundMaterial.Wood: groundMaterial = GroundMaterial.Wood; break;
            case (int)GroundMaterial.Brick: groundMaterial = GroundMaterial.Brick; break;
            case (int)GroundMaterial.Marble: groundMaterial = GroundMaterial.Marble; break;
            default:
              source.ThrowEnumException(typeof(GroundMaterial), groundMaterialNumber); break;
          }
          obj.GroundMaterial = groundMaterial;
        }
        break;
        case 5:
          if(obj == null) obj = new PrefsModel();
          // ReadByte rejects stored numbers outside 0 to 255 instead of truncating them.
          obj.NumPlayers = source.ReadByte();
          break;
        case 6:
          if(obj == null) obj = new PrefsModel();
          obj.SoundFx = source.ReadBoolean();
          break;
        case 7:
          if(obj == null) obj = new PrefsModel();
          obj.Music = source.ReadBoolean();
          break;
        case 8:
          if(obj == null) obj = new PrefsModel();
          obj.SetSize = source.ReadByte();
          break;
        case 9:
          if(obj == null) obj = new PrefsModel();
          obj.DoubleBlankPoints = source.ReadByte();
          break;
        case 10:
          if(obj == null) obj = new PrefsModel();
          // Each string is decoded as UTF-8 from a length-prefixed field.
          obj.PlayerNic = source.ReadString();
          break;
        case 11:
          if(obj == null) obj = new PrefsModel();
          obj.LastVersionLaunched = source.ReadString();
          break;
        case 12:
          if(obj == null) obj = new PrefsModel();
          obj.LastGameId = source.ReadString();
          break;
        case 13:
          if(obj == null) obj = new PrefsModel();
          obj.HardAIGamesWon = source.ReadInt32();
          break;
        case 14:
          if(obj == null) obj = new PrefsModel();
          obj.HideMessages = source.ReadBoolean();
          break;
        case 15:
          if(obj == null) obj = new PrefsModel();
          obj.TutorialCompleted = source.ReadBoolean();
          break;
        case 16:
          if(obj == null) obj = new PrefsModel();
          obj.GamesFinished = source.ReadInt32();
          break;
        case 17:
          if(obj == null) obj = new PrefsModel();
          obj.UpgradedFrom1x = source.ReadBoolean();
          break;
        default:
          // Unknown field numbers, for example ones written by a build with more fields, are
          // skipped over by their wire type. This lets older code still load the fields it knows.
          if(obj == null) obj = new PrefsModel();
          source.SkipField();
          break;
      }
    }
    // An empty stream never enters the loop, so a null input comes back as a fresh PrefsModel with
    // all defaults rather than as null.
    if(obj == null) obj = new PrefsModel();
    return obj;
  }

  protected override int GetKeyImpl(Type type)
  {
    // Returns the type's index, or -1 for any type not listed, which protobuf-net treats as a type
    // this model cannot handle.
    return Array.IndexOf(knownTypes, type);
  }

  protected override void Serialize(int key, object value, ProtoWriter dest)
  {
    // The key is the index returned by GetKeyImpl. For a PrefsModel value, typeof(PrefsModel) is
    // at index 4, which leads to the case 4 cast and the field-writing overload. A key outside 0
    // to 4 matches no case, and nothing is written.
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

  /// <summary>
  /// Returns the object that was read. For PrefsModel this may be the same instance that was passed
  /// in, now updated. A key outside 0 to 4 returns null.
  /// </summary>
  protected override object Deserialize(int key, object value, ProtoReader source)
  {
    switch(key)
    {
      case 0: return ReadAIDifficulty(value, source);
      case 1: return ReadGameType(value, source);
      case 2: return ReadClientType(value, source);
      case 3: return ReadGroundMaterial(value, source);
      // A null value is passed through as is, and the Read overload then creates the object
      // itself.
      case 4: return Read((PrefsModel)value, source);
    }
    return null;
  }

  /// <summary>
  /// Enums are value types, so a null value is turned into default(AIDifficulty) before calling the
  /// typed Read, and the result is boxed back to object for Deserialize.
  /// </summary>
  internal static object ReadAIDifficulty(object value, ProtoReader source) { return value == null ? Read(default(AIDifficulty), source) : Read((AIDifficulty)value, source); }
  internal static object ReadGameType(object value, ProtoReader source) { return value == null ? Read(default(GameType), source) : Read((GameType)value, source); }
  internal static object ReadClientType(object value, ProtoReader source) { return value == null ? Read(default(ClientType), source) : Read((ClientType)value, source); }
  internal static object ReadGroundMaterial(object value, ProtoReader source) { return value == null ? Read(default(GroundMaterial), source) : Read((GroundMaterial)value, source); }
}
