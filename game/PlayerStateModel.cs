/// <summary>
/// Holds one player's nickname, turn state, peer id, index and bone id bytes as a protobuf-net
/// contract, with each serialized value tagged by a fixed field number.
/// </summary>
[global::ProtoBuf.ProtoContract()]
public class PlayerStateModel {
  private string nic;
  private PlayerTurnStates turnStates;
  private string peerId;
  private byte[] boneIds;
  private byte playerIndex;

  public PlayerStateModel() {
  }

  [global::ProtoBuf.ProtoMember(1)]
  public string Nic {
    get { return nic; }
    set { nic = value; }
  }

  /// <summary>
  /// The enum is written as its int value; TurnStates shares the same field without an attribute,
  /// so the state is serialized only once.
  /// </summary>
  [global::ProtoBuf.ProtoMember(2)]
  public int TurnStatesProto {
    get { return (int) turnStates; }
    set { turnStates = (PlayerTurnStates) value; }
  }

  public PlayerTurnStates TurnStates {
    get { return turnStates; }
    set { turnStates = value; }
  }

  [global::ProtoBuf.ProtoMember(3)]
  public string PeerId {
    get { return peerId; }
    set { peerId = value; }
  }

  [global::ProtoBuf.ProtoMember(4)]
  public byte PlayerIndex {
    get { return playerIndex; }
    set { playerIndex = value; }
  }

  [global::ProtoBuf.ProtoMember(5)]
  public byte[] BoneIds {
    get { return boneIds; }
    set { boneIds = value; }
  }

}
