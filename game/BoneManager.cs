/*
 * Builds and owns the full set of domino bones and hands out bone slots. InstantiateBones picks a
 * texture atlas for a double-six or double-nine set, then creates one bone per unordered rank
 * pair, so each bone's id matches its index in the array and in the mesh arrays. Other classes
 * reach the manager through the static instance and look bones up by id, by ranks or by player. It
 * also holds the per-set tables for hand size and boneyard row width, and it resets recycled slots
 * and their highlight meshes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class BoneManager : MonoBehaviour
{
  /// <summary>
  /// Set in Awake; BoneYard and others reach the manager through this static field, so it refers to
  /// the last manager that awoke.
  /// </summary>
  public static BoneManager instance;
  public Bone bonePrefab;
	public Material boneMaterial;
  /// <summary>
  /// Both bone mesh arrays are indexed by bone id, in the order InstantiateBones creates bones, and
  /// the double-blank variant is their last element; boneSlotMesh is indexed by the integer value
  /// of BoneSlotHiliteMode.
  /// </summary>
  public Mesh[] boneMeshSetSize6,
    boneMeshSetSize9,
		boneSlotMesh;
  private Bone[] bones;
  byte setSize = 0;
	private Transform cachedTransform;
	private GameObjectRecycler cachedSlotRecycler;
	private GameObject cachedGameObject;
  /// <summary>
  /// Keyed by set size: a double-six set gives 5 bones per player and 7 per boneyard row, and a
  /// double-nine set gives 7 and 11.
  /// </summary>
  Dictionary<byte, byte> bonesPerPlayerForSetSize = new Dictionary<byte, byte>(2){ {6, 5}, {9, 7} };
  Dictionary<byte, byte> bonesPerRowForSetSize = new Dictionary<byte, byte>(2){ {6, 7}, {9, 11} };	

	#region Cached properties
	public GameObject CachedGameObject
	{
		get {
			if (cachedGameObject == null)
			{
				cachedGameObject = gameObject;
			}

			return cachedGameObject;
		}
		set {
			cachedGameObject = value;
		}
	}

	public GameObjectRecycler CachedSlotRecycler
	{
	get {
		if (cachedSlotRecycler == null)
		{
			cachedSlotRecycler = CachedGameObject.GetComponent<GameObjectRecycler>();
			}

		return cachedSlotRecycler;
		}
		set {
		cachedSlotRecycler = value;
		}
    }

	public Transform CachedTransform
	{
		get {
			if (cachedTransform == null)
			{
				cachedTransform = transform;
			}
			
			return cachedTransform;
		}
	}
	#endregion
  public Bone[] Bones
  {
    get { return bones; }
  }
  public byte SetSize
  {
    get { return setSize; }
  }
  public Dictionary<byte, byte> BonesPerPlayerForSetSize
  {
    get { return bonesPerPlayerForSetSize; }
  }
  public Dictionary<byte, byte> BonesPerRowForSetSize
  {
    get { return bonesPerRowForSetSize; }
  }
  public void Awake()
  {
    instance = this;
    useGUILayout = false;
  }
  /// <summary>
  /// Each remaining bone's game object is destroyed and its entry nulled. The array keeps its
  /// length, so BoneWithId then returns null for those ids.
  /// </summary>
  public void DestroyBones()
  {
    if (Bones == null) {
      return;
    }
    for (int i = 0; i < bones.Length; i++)
    {
      if (bones[i] != null) {
        Destroy(bones[i].CachedGameObject);
        bones[i] = null;
      }
    }
  }
  /// <summary>
  /// Matches by reference and clears only the first matching entry.
  /// </summary>
  public void DestroyBone(Bone bone)
  {
    if (Bones == null) {
      return;
    }
    for (int i = 0; i < bones.Length; i++)
    {
      if (bones[i] == bone)
      {
        Destroy(bone.CachedGameObject);
        bones[i] = null;
        return;
      }
    }
  }
	/// <summary>
	/// setSize is stored before any bone is built because InstantiateBone chooses meshes by
	/// SetSize. For a size other than 6 or 9, the method returns right after sizing the array, so
	/// no bones are created.
	/// </summary>
	public void InstantiateBones(byte newSetSize)
	{
		this.setSize = newSetSize;
		byte boneId = 0;
		byte bonesInSet = ExpectedBoneCount(SetSize);
    this.bones = new Bone[bonesInSet];
		Texture2D boneAtlas = null;
		switch (setSize)
		{
      case 6: boneAtlas = Resources.Load("textures/boneDouble6Atlas", typeof(Texture2D)) as Texture2D; break;
      case 9: boneAtlas = Resources.Load("textures/boneDouble9Atlas", typeof(Texture2D)) as Texture2D; break;
      default: return;
      }
		boneMaterial.mainTexture = boneAtlas;

		// Only pairs with topRank <= bottomRank are built, so each unordered pair appears once:
		// for set 6 the order is (0:0)=0, (0:1)=1 … (0:6)=6, (1:1)=7, ending with (6:6)=27.
		for (byte topRank = 0; topRank <= SetSize; topRank++)
		{
			for (byte bottomRank = 0; bottomRank <= setSize; bottomRank++)
			{
				if (topRank <= bottomRank)
				{
					Bones[boneId] = InstantiateBone(boneId, topRank, bottomRank);
					boneId++;
				}
			}
		}

    Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// The mesh at index boneId must show the same ranks the bone is given. When the double blank
	/// scores points, it takes the last mesh of its set's array instead. The clone starts hidden,
	/// disabled and parented under the manager.
	/// </summary>
	public Bone InstantiateBone(byte boneId, byte topRank, byte bottomRank)
	{
    Bone bone = Instantiate(bonePrefab) as Bone;
    MeshFilter meshFilter = bone.GetComponent<MeshFilter>();
		bone.name = String.Format("Bone {0} ({1}:{2})", boneId, topRank, bottomRank);
		bone.tag = "Bone";
		bone.BoneId = boneId;
		bone.TopRank = topRank;
		bone.BottomRank = bottomRank;
    switch (SetSize)
    {
      case 6: meshFilter.mesh = boneMeshSetSize6[boneId]; break;
      case 9: meshFilter.mesh = boneMeshSetSize9[boneId]; break;
      default: break;
    }
    if (bone.IsDoubleBlank() && GameManager.instance.State.DoubleBlankPoints > 0) {
      switch (setSize)
      {
      case 6: meshFilter.mesh = boneMeshSetSize6[boneMeshSetSize6.Length - 1]; break;
      case 9: meshFilter.mesh = boneMeshSetSize9[boneMeshSetSize9.Length - 1]; break;
      default: break;
      }
    }

		bone.CachedRenderer.enabled = false;

        bone.CachedTransform.parent = CachedTransform;

 		bone.enabled = false;

        return bone;
  }
  /**
   * Calculate the expected amount of bones for a given set size.
   * (setsize + 1) (setsize + 2) / 2
   */
  public byte ExpectedBoneCount(byte forSetSize)
	{
		// For 6 this gives 7*8/2 = 28 bones; for 9 it gives 10*11/2 = 55.
		return (byte)(((forSetSize + 1) * (forSetSize + 2)) / 2);
	}

	/// <summary>
	/// Takes the next free slot from the GameObjectRecycler on this same object and sets its mode
	/// and mesh back to Empty.
	/// </summary>
	public BoneSlot GetBoneSlot()
	{
		GameObject slot = CachedSlotRecycler.NextFree();
        BoneSlot slotController = slot.GetComponent<BoneSlot>();
        slotController.CachedParentBone = null; // a recycled slot forgets the bone it hung from
        SetBoneSlotModeMesh(slotController, BoneSlotHiliteMode.Empty);
		return slotController;
    }

	public void SetBoneSlotModeMesh(BoneSlot slot, BoneSlotHiliteMode newMode)
	{
        slot.HiliteMode = newMode;
		slot.CachedMeshFilter.mesh = boneSlotMesh[(int)newMode];
	}

    public Bone BoneWithId(byte boneId)
    {
      if (Bones == null) {
        return null;
      } else {
        return Bones[boneId];
      }
    }
    public int BonesPerPlayer()
    {
		// Throws KeyNotFoundException when SetSize has no entry, as with 0 before InstantiateBones
		// runs.
		return BonesPerPlayerForSetSize[SetSize];
    }
    /// <summary>
    /// Accepts ranks in either order and skips destroyed entries; returns null when nothing
    /// matches.
    /// </summary>
    public Bone BoneWithRanks(int topRank, int bottomRank)
    {
      foreach (Bone bone in bones)
      {
        if (bone == null) {
          continue;
        }
        if (bone.TopRank == topRank && bone.BottomRank == bottomRank) {
          return bone;
        }
        if (bone.TopRank == bottomRank && bone.BottomRank == topRank) {
          return bone;
        }
      }
      return null;
    }

    // Tutorial: the hand of the player with that nic
    public List<Bone> BonesForPlayer(string nic)
    {
      BasePlayer player = GameManager.instance.Players.Find(p => p != null && p.Nic == nic);
      return player == null ? new List<Bone>() : new List<Bone>(player.Bones);
    }
    // Tutorial: the bones of that player's hand that fit an open slot, keyed by bone id
    public Dictionary<int, Bone> BonesMappedByOpenSlotHeadcounts(string nic)
    {
      // A hand bone is added when the parent bone of any slot accepts it through
      // MatchesBoneOnGraph; repeated matches just overwrite the same key.
      Dictionary<int, Bone> fitting = new Dictionary<int, Bone>();
      foreach (Bone bone in BonesForPlayer(nic))
      {
        foreach (BoneSlot slot in BoneGraph.instance.BoneSlots)
        {
          if (slot.CachedParentBone != null && slot.CachedParentBone.MatchesBoneOnGraph(bone))
          {
            fitting[bone.BoneId] = bone;
          }
        }
      }
      return fitting;
    }
    public Bone HighestDouble()
    {
      // Both ranks equal the set size, e.g. 6:6 (id 27) in a double-six set.
      return BoneWithRanks(setSize, setSize);
    }
}
