/*
 * Holds a flat set of enum, byte, flag, text and counter values that protobuf-net can write and
 * read back. Each public property wraps one private field and carries a fixed tag number, and
 * those tags, not the names, identify each value in serialized data.
 */
using ProtoBuf;

/// <summary>
/// protobuf-net only serializes members tagged with ProtoMember, so the untagged private fields are
/// reached through the properties.
/// </summary>
[ProtoContractAttribute]
public class PrefsModel
{
    private AIDifficulty aiDifficulty;
    /// <summary>
    /// Enum values are stored as their underlying integers, so renumbering an enum's members
    /// changes what saved data means.
    /// </summary>
    private GameType gameType;
    private ClientType clientType;
    private GroundMaterial groundMaterial;
    /// <summary>
    /// Byte fields hold only 0 to 255, so larger counts cannot be represented here.
    /// </summary>
    private byte numPlayers;
    private bool soundFx;
    private bool music;    
    private byte setSize;
    private byte doubleBlankPoints;
    /// <summary>
    /// String fields stay null until set, so readers must handle null.
    /// </summary>
    private string playerNic;
    private string lastVersionLaunched;
    private string lastGameId;
    private int hardAIGamesWon;
    private bool hideMessages;
    private bool tutorialCompleted;
    private int gamesFinished;
    private bool upgradedFrom1x;

    /// <summary>
    /// Tags must stay unique and unchanged. Reusing or renumbering one makes previously saved data
    /// load into the wrong property or be ignored.
    /// </summary>
    [ProtoMember(1)]
    public AIDifficulty AiDifficulty
    {
        get { return aiDifficulty; }
        set { aiDifficulty = value; }
    }

    [ProtoMember(2)]
    public GameType GameType
    {
        get { return gameType; }
        set { gameType = value; }
    }

    [ProtoMember(3)]
    public ClientType ClientType
    {
        get { return clientType; }
        set { clientType = value; }
    }

    [ProtoMember(4)]
    public GroundMaterial GroundMaterial
    {
        get { return groundMaterial; }
        set { groundMaterial = value; }
    }

    [ProtoMember(5)]
    public byte NumPlayers
    {
        get { return numPlayers; }
        set { numPlayers = value; }
    }

    [ProtoMember(6)]
    public bool SoundFx
    {
        get { return soundFx; }
        set { soundFx = value; }
    }

    [ProtoMember(7)]
    public bool Music
    {
        get { return music; }
        set { music = value; }
    }

    [ProtoMember(8)]
    public byte SetSize
    {
        get { return setSize; }
        set { setSize = value; }
    }

    [ProtoMember(9)]
    public byte DoubleBlankPoints
    {
        get { return doubleBlankPoints; }
        set { doubleBlankPoints = value; }
    }

    [ProtoMember(10)]
    public string PlayerNic
    {
        get { return playerNic; }
        set { playerNic = value; }
    }

    [ProtoMember(11)]
    public string LastVersionLaunched
    {
        get { return lastVersionLaunched; }
        set { lastVersionLaunched = value; }
    }

    [ProtoMember(12)]
    public string LastGameId
    {
        get { return lastGameId; }
        set { lastGameId = value; }
    }

    [ProtoMember(13)]
    public int HardAIGamesWon
    {
        get { return hardAIGamesWon; }
        set { hardAIGamesWon = value; }
    }

    [ProtoMember(14)]
    public bool HideMessages
    {
        get { return hideMessages; }
        set { hideMessages = value; }
    }

    [ProtoMember(15)]
    public bool TutorialCompleted
    {
        get { return tutorialCompleted; }
        set { tutorialCompleted = value; }
    }

    [ProtoMember(16)]
    public int GamesFinished
    {
        get { return gamesFinished; }
        set { gamesFinished = value; }
    }

    /// <summary>
    /// This is the highest tag. A new property needs an unused number, such as 18, to keep existing
    /// data readable.
    /// </summary>
    [ProtoMember(17)]
    public bool UpgradedFrom1x
    {
        get { return upgradedFrom1x; }
        set { upgradedFrom1x = value; }
    }
}
