/*
 * Checks the five hand-written protobuf serializers, each a TypeModel, by writing a model to bytes
 * and reading it back through Write and Read over a MemoryStream. Each test sets fields away from
 * their defaults, reads the bytes back after WithUnknownField has put a field the model lacks in
 * front, and compares field by field. The same tests pin the refusals: a subclass of the model, an
 * undefined enum value on write, a raw message carrying an unknown enum number, and for the
 * dictionary a repeated key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Job 8: the five serializers write and read their models; the save format rests on them.
public class SerializerTests
{
    static T RoundTrip<T>(TypeModel serializer, T model)
    {
        // The same serializer writes and reads; the cast assumes the read returns a T.
        return (T)Read(serializer, Write(serializer, model), typeof(T));
    }

    static byte[] Write(TypeModel serializer, object model)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            serializer.Serialize(ms, model);
            // ToArray copies the whole stream contents whatever the position, so the bytes are
            // complete after Serialize.
            return ms.ToArray();
        }
    }

    static object Read(TypeModel serializer, byte[] bytes, Type type)
    {
        using (MemoryStream ms = new MemoryStream(bytes))
        {
            // A null value asks the serializer to create a fresh instance of the given type
            // instead of filling an existing one.
            return serializer.Deserialize(ms, null, type);
        }
    }

    // Field 99 as a varint, prepended to a message: readers must skip it.
    static byte[] WithUnknownField(byte[] bytes)
    {
        byte[] extra = { 0x98, 0x06, 0x2A };
        byte[] all = new byte[extra.Length + bytes.Length];
        // The extra field goes in front, so a reader must skip it before reaching any field it
        // knows.
        extra.CopyTo(all, 0);
        bytes.CopyTo(all, extra.Length);
        return all;
    }

    /// <summary>
    /// Derived types, used only to check that each serializer refuses anything but its exact model
    /// type on write.
    /// </summary>
    class SubNode : BoneGraphNodeModel { }
    class SubPrefs : PrefsModel { }
    class SubDict : SimpleDictModel { }

    [Fact]
    public void BoneGraphNodeRoundTripsEveryPositionAndNegativeParent()
    {
        BoneGraphNodeModelSerializer serializer = new BoneGraphNodeModelSerializer();
        // Every defined BonePosition is tried, so a position missing from the wire mapping fails
        // here; parent -1 checks a negative sbyte survives.
        foreach (BonePosition position in Enum.GetValues(typeof(BonePosition)))
        {
            BoneGraphNodeModel node = RoundTrip(serializer, new BoneGraphNodeModel(1, 27, -1, position));
            Assert.Equal((byte)1, node.PlayerId);
            Assert.Equal((byte)27, node.BoneId);
            Assert.Equal((sbyte)-1, node.ParentBoneId);
            Assert.Equal(position, node.Position);
        }
        BoneGraphNodeModel skipped = (BoneGraphNodeModel)Read(serializer, WithUnknownField(Write(serializer, new BoneGraphNodeModel(0, 3, 2, BonePosition.WE))), typeof(BoneGraphNodeModel));
        Assert.Equal(BonePosition.WE, skipped.Position);
        // A subclass and an undefined position, 42, must both throw on write.
        Assert.ThrowsAny<Exception>(() => Write(serializer, new SubNode()));
        Assert.ThrowsAny<Exception>(() => Write(serializer, new BoneGraphNodeModel(0, 1, 0, (BonePosition)42)));
        // field 4 (position) as varint 12: no such wire number
        Assert.ThrowsAny<Exception>(() => Read(serializer, new byte[] { 0x20, 0x0C }, typeof(BoneGraphNodeModel)));
    }

    [Fact]
    public void PlayerStateRoundTripsAndAppendsBoneIds()
    {
        PlayerStateModelSerializer serializer = new PlayerStateModelSerializer();
        PlayerStateModel state = new PlayerStateModel();
        state.Nic = "Ann";
        state.PeerId = "peer";
        state.PlayerIndex = 1;
        state.TurnStates = PlayerTurnStates.Playing | PlayerTurnStates.DoneDrawing;
        state.BoneIds = new byte[] { 0, 5, 27 };
        PlayerStateModel read = (PlayerStateModel)Read(serializer, WithUnknownField(Write(serializer, state)), typeof(PlayerStateModel));
        Assert.Equal("Ann", read.Nic);
        Assert.Equal("peer", read.PeerId);
        Assert.Equal((byte)1, read.PlayerIndex);
        Assert.Equal(PlayerTurnStates.Playing | PlayerTurnStates.DoneDrawing, read.TurnStates);
        Assert.Equal(new byte[] { 0, 5, 27 }, read.BoneIds);
        // two field-5 entries concatenate
        byte[] twice = { 0x2A, 0x01, 0x07, 0x2A, 0x01, 0x09 };
        // Repeated bone-id fields add to the list rather than replace it, so the read holds 7 then
        // 9.
        Assert.Equal(new byte[] { 7, 9 }, ((PlayerStateModel)Read(serializer, twice, typeof(PlayerStateModel))).BoneIds);
    }

    [Fact]
    public void GameStateRoundTripsNodesScoresAndPlayers()
    {
        GameStateModelSerializer serializer = new GameStateModelSerializer();
        GameStateModel game = new GameStateModel();
        game.GameId = "g1";
        game.GameOver = true;
        game.RoundNumber = 3;
        game.SetSize = 9;
        game.DoubleBlankPoints = 50;
        game.GameState = GameState.RoundOver;
        game.ClientType = ClientType.Legacy;
        game.GameType = GameType.Random;
        game.NumPlayers = 2;
        game.CurrentTurnPlayer = 1;
        game.RoundOpeningRequireBoneId = -1;
        game.BoneGraphNodes.Add(new BoneGraphNodeModel(0, 54, -1, BonePosition.East));
        game.BoneGraphNodes.Add(new BoneGraphNodeModel(1, 53, 54, BonePosition.Any));
        // Score keys 0 and 2 with no 1 between them must come back under the same keys, not
        // renumbered.
        game.PlayerScores[0] = new Dictionary<byte, int> { { 0, 12 }, { 1, 0 } };
        game.PlayerScores[2] = new Dictionary<byte, int> { { 0, 50 }, { 1, 7 } };
        PlayerStateModel player = new PlayerStateModel();
        player.Nic = "cpu";
        player.BoneIds = new byte[] { 1, 2 };
        // Only seat 1 is filled, with just a nickname and two bones, so partly set players must
        // round trip too.
        game.PlayerStates[1] = player;
        GameStateModel read = (GameStateModel)Read(serializer, WithUnknownField(Write(serializer, game)), typeof(GameStateModel));
        Assert.Equal("g1", read.GameId);
        Assert.True(read.GameOver);
        Assert.Equal((byte)3, read.RoundNumber);
        Assert.Equal((byte)9, read.SetSize);
        Assert.Equal((byte)50, read.DoubleBlankPoints);
        Assert.Equal(GameState.RoundOver, read.GameState);
        Assert.Equal(ClientType.Legacy, read.ClientType);
        Assert.Equal(GameType.Random, read.GameType);
        Assert.Equal((sbyte)-1, read.RoundOpeningRequireBoneId);
        Assert.Equal((byte)1, read.CurrentTurnPlayer);
        Assert.Equal(2, read.BoneGraphNodes.Count);
        Assert.Equal(BonePosition.Any, read.BoneGraphNodes[1].Position);
        Assert.Equal((sbyte)54, read.BoneGraphNodes[1].ParentBoneId);
        Assert.Equal(50, read.PlayerScores[2][0]);
        Assert.Equal(12, read.PlayerScores[0][0]);
        Assert.Equal("cpu", read.PlayerStates[1].Nic);
        Assert.Equal(new byte[] { 1, 2 }, read.PlayerStates[1].BoneIds);
        // field 7 (game state) as varint 13: no such wire number
        Assert.ThrowsAny<Exception>(() => Read(serializer, new byte[] { 0x38, 0x0D }, typeof(GameStateModel)));
    }

    [Fact]
    public void PrefsRoundTripAndRejectUnknownEnums()
    {
        PrefsModelSerializer serializer = new PrefsModelSerializer();
        PrefsModel prefs = new PrefsModel();
        prefs.AiDifficulty = AIDifficulty.HARD;
        prefs.GameType = GameType.Domino;
        prefs.ClientType = ClientType.Modern;
        prefs.GroundMaterial = GroundMaterial.Marble;
        prefs.SetSize = 9;
        prefs.DoubleBlankPoints = 50;
        prefs.SoundFx = true;
        prefs.PlayerNic = "Ann";
        prefs.LastGameId = "g1";
        prefs.HardAIGamesWon = 2;
        prefs.TutorialCompleted = true;
        // 300 does not fit in a byte, so the count must be written wider than one.
        prefs.GamesFinished = 300;
        PrefsModel read = (PrefsModel)Read(serializer, WithUnknownField(Write(serializer, prefs)), typeof(PrefsModel));
        Assert.Equal(AIDifficulty.HARD, read.AiDifficulty);
        Assert.Equal(GameType.Domino, read.GameType);
        Assert.Equal(ClientType.Modern, read.ClientType);
        Assert.Equal(GroundMaterial.Marble, read.GroundMaterial);
        Assert.Equal((byte)9, read.SetSize);
        Assert.Equal((byte)50, read.DoubleBlankPoints);
        Assert.True(read.SoundFx);
        // Music was never set and must read back false.
        Assert.False(read.Music);
        Assert.Equal("Ann", read.PlayerNic);
        Assert.Equal("g1", read.LastGameId);
        Assert.Equal(2, read.HardAIGamesWon);
        Assert.True(read.TutorialCompleted);
        Assert.Equal(300, read.GamesFinished);
        Assert.ThrowsAny<Exception>(() => Write(serializer, new SubPrefs()));
        prefs.AiDifficulty = (AIDifficulty)7;
        // An undefined difficulty must throw on write, as the raw message below must on read.
        Assert.ThrowsAny<Exception>(() => Write(serializer, prefs));
        // field 1 (difficulty) as varint 7
        Assert.ThrowsAny<Exception>(() => Read(serializer, new byte[] { 0x08, 0x07 }, typeof(PrefsModel)));
    }

    [Fact]
    public void SimpleDictRoundTripsAndRejectsDuplicateKeys()
    {
        SimpleDictModelSerializer serializer = new SimpleDictModelSerializer();
        SimpleDictModel dict = new SimpleDictModel();
        dict.Dict = new Dictionary<string, string> { { "a", "1" }, { "game", "base64==" } };
        SimpleDictModel read = (SimpleDictModel)Read(serializer, WithUnknownField(Write(serializer, dict)), typeof(SimpleDictModel));
        Assert.Equal(2, read.Dict.Count);
        Assert.Equal("base64==", read.Dict["game"]);
        byte[] once = Write(serializer, new SimpleDictModel { Dict = new Dictionary<string, string> { { "k", "v" } } });
        // The same one-entry message twice over: read as one message, key "k" arrives twice and
        // must throw rather than be overwritten.
        byte[] twice = new byte[once.Length * 2];
        once.CopyTo(twice, 0);
        once.CopyTo(twice, once.Length);
        Assert.ThrowsAny<Exception>(() => Read(serializer, twice, typeof(SimpleDictModel)));
        Assert.ThrowsAny<Exception>(() => Write(serializer, new SubDict()));
    }
}
