/*
 * Holds the face-down bones not yet drawn and lays them out in a grid under this object. The list
 * is filled through AddBone, ordered by a local shuffle or by a comma-separated id list from
 * GetShuffleBoneIds. After each layout, Reframe centres and sizes a dedicated camera over the
 * bones. LateUpdate then eases that camera toward CameraTargetPos. Touches on that camera are
 * turned into PickedBone by HandleTouch, which DevicePlayerDrawTask waits on frame by frame unless
 * AutoDrawRequest ends the wait.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

public class BoneYard : MonoBehaviour
{
    public static readonly float cameraZOffSet = -0.02f;
    public static readonly float camMinHeight = 0.5f;
    public static readonly float camMaxHeight = 1.0f;
    /// <summary>
    /// Fraction of the current bone count used as row width when the yard holds fewer bones than a
    /// full set.
    /// </summary>
    public static readonly float pctOfBonesPerRow = 0.25f;
    /// <summary>
    /// World-space radius around the tap point inside which the nearest bone is picked when the tap
    /// did not hit a bone directly.
    /// </summary>
    public static readonly float pickMaxAllowedDistance = 0.2f;
    public static BoneYard instance;
    public Camera cam;
  	public Transform camTransform;
    /// <summary>
    /// Vector3.zero means the camera has not been framed yet; Reframe and LateUpdate both rely on
    /// that value.
    /// </summary>
    public Vector3 CameraTargetPos {
        get { return cameraTargetPos; }
        set { cameraTargetPos = value; }
    }
    public bool InteractiveShuffling {
        get { return interactiveShuffling; }
        set { interactiveShuffling = value; }
    }
    private bool interactiveShuffling = false;
    private Bone pickedBone;
    /// <summary>
    /// Updated by HandleTouch while it searches for the nearest bone and exposed read-only below.
    /// </summary>
    private float pickMinDistance = Mathf.Infinity;
    private float pickTestDistance = 0f;
    private bool autoDrawRequest = false;
    private Transform cachedTransform;
    private Transform cachedCamTransform;

    private Vector3 cameraTargetPos = Vector3.zero;
    #region Cached properties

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

	public Transform CachedCamTransform
	{
		get {
			if (cachedCamTransform == null)
			{
				cachedCamTransform = cam.transform;
			}
			
			return cachedCamTransform;
		}
		set {
			cachedCamTransform = value;
		}
	}
	#endregion

    /**
     * The picked bone is the one the player clicks on.
     */
    public Bone PickedBone
    {
        get { return pickedBone; }
        set { pickedBone = value; }
    }
    /**
    * A flag used to skip the Task flow of when a player is invited
    * to make a draw/pick.
    */
    public bool AutoDrawRequest
    {
        get { return autoDrawRequest; }
        set { autoDrawRequest = value; }
    }
    public float PickMinDistance {
        get { return pickMinDistance; }
    }
    public float PickTestDistance {
        get { return pickTestDistance; }
    }
    public List<Bone> bones;
    public List<Bone> Bones {
        get { return bones; }
    }
    private void Awake() {
        instance = this;
        useGUILayout = false;
    }
    /// <summary>
    /// Stopping coroutines also ends any DevicePlayerDrawTask still waiting for a pick.
    /// </summary>
    public void ResetState() {
        StopAllCoroutines();
        if (Bones != null) {
            Bones.Clear();
        }
        AutoDrawRequest = false;
        PickedBone = null;
    }
    public void AddBones (IEnumerable newBones)
    {
        foreach (Bone bone in newBones) {
            AddBone(bone);
        }
    }
    /// <summary>
    /// Null bones are ignored, so ids that BoneWithId cannot resolve drop out during
    /// ShuffleAndLayoutSync. The bone is reset, hidden and turned face down at the yard's origin.
    /// The list is created lazily with the capacity of a full set.
    /// </summary>
    public void AddBone(Bone bone)
    {
        if (bone == null) {
            return;
        }
        bone.ResetState();
        bone.CachedGameObject.layer = Constants.boneyardBonesLayer;
        bone.CachedTransform.parent = CachedTransform;
        bone.CachedTransform.position = CachedTransform.position;
        bone.CachedRenderer.enabled = false;
        bone.SetFaceUp(false);
        if (Bones == null)
        {
            bones = new List<Bone>(BoneManager.instance.Bones.Length);
        }
        Bones.Add(bone);
    }
    /// <summary>
    /// Ids come in current list order, which is the layout order.
    /// </summary>
    public int[] BoneIds()
    {
        int[] result = new int[Bones.Count];
        for (int i = 0; i < Bones.Count; i++)
        {
            result[i] = Bones[i].BoneId;
        }
        return result;
    }
    public void DrawBone(Bone bone)
    {
        Bones.Remove(bone);
    }
    public bool HasBone(Bone bone)
    {
        return Bones.Contains(bone);
    }
    public Bone DrawRandomBone()
    {
        if (Bones == null || Bones.Count == 0) {
            return null;
        }
        // The integer overload excludes the upper bound, so the index is 0..Count-1.
        int randomIndex = UnityEngine.Random.Range(0, Bones.Count);
        Bone drawnBone = Bones[randomIndex];
        bones.RemoveAt(randomIndex);
        return drawnBone;
    }
    /// <summary>
    /// Takes the first double in list order, not a random one; if no double remains, it takes the
    /// first bone. The chosen bone is removed from the yard.
    /// </summary>
    public Bone DrawRandomDouble()
    {
        foreach (Bone bone in Bones) {
            if (bone.IsDouble())
            {
                DrawBone(bone);
                return bone;
            }
        }
        Bone referenceBone = Bones[0];
        DrawBone(referenceBone);
        return referenceBone;
    }
    /// <summary>
    /// This coroutine clears the pick and the auto-draw flag, then yields one frame at a time until
    /// HandleTouch sets PickedBone or AutoDrawRequest is raised. Only a real pick is handed to
    /// DevicePlayer.
    /// </summary>
    public IEnumerator DevicePlayerDrawTask()
    {
        PickedBone = null;
        AutoDrawRequest = false;
        while (PickedBone == null) {
            if (AutoDrawRequest)
            {
                yield break;
            }
            yield return null;
        }
        DevicePlayer.instance.PickedBoneYardBone = PickedBone;
        yield break;
    }

    public void ShuffleAndLayout()
    {
        if (Bones == null) {
            return;
        }
        Bones.Shuffle<Bone>();
        Layout(false, true);
        Reframe();
    }
    /// <summary>
    /// Rebuilds the order from a list such as "3,17,0" produced by GetShuffleBoneIds, so every
    /// device lays out the same order. Entries that do not parse as a byte are skipped.
    /// </summary>
    public void ShuffleAndLayoutSync(string csv)
    {
        if (Bones == null) {
            return;
        }
        string[] boneIdStrings = csv.Split(',');
        Bones.Clear();
        byte result;
        foreach (string boneId in boneIdStrings)
        {
            if (byte.TryParse(boneId, out result))
            {
                AddBone(BoneManager.instance.BoneWithId(result));
            }
        }
        Layout(false, true);
        Reframe();
    }
    public string GetShuffleBoneIds()
    {
        string[] boneIds = new string[Bones.Count];
        for (int i = 0; i < Bones.Count; i++)
        {
            boneIds[i] = Bones[i].BoneId.ToString();
        }
        return String.Join(",", boneIds);
    }
    /// <summary>
    /// With fewer bones than a full set, the row width is a quarter of the count rounded up, e.g.
    /// 20 bones give 5 per row; a full set uses the table, 7 for double-six. Bone i goes to row i /
    /// width and column i % width.
    /// </summary>
    private void Layout(bool faceUp, bool visible)
    {
        float xPos = 0;
        float zPos = 0;
        int rowCount = 0;
        int columnCount = 0;
        int bonesPerRow = 0;
        Bone b = null;

        if (Bones.Count < BoneManager.instance.Bones.Length) {
            bonesPerRow = Mathf.CeilToInt(Bones.Count * pctOfBonesPerRow);
        } else {
            bonesPerRow = BoneManager.instance.BonesPerRowForSetSize[BoneManager.instance.SetSize];
        }
		for (int i = 0; i < Bones.Count; i++) {
            b = Bones[i];
            b.CachedAnimation.Stop();
            // A zero local position puts the bone on the yard's origin, so the offset added below
            // is relative to the yard. For i = 9 with 7 per row: row 1, column 2, giving x ≈ 0.2
            // and z ≈ -0.11, each with small random jitter.
            b.CachedTransform.localPosition = Vector3.zero;
            b.CachedTransform.localRotation = Quaternion.identity;
            b.SetFaceUp(faceUp);
            rowCount = i / bonesPerRow;
            columnCount = i % bonesPerRow;
			xPos = ((float)columnCount * 0.1f) + UnityEngine.Random.Range(-0.01f, 0.01f);
			zPos = (rowCount * 0.11f) + UnityEngine.Random.Range(-0.001f, 0.001f);
			b.CachedTransform.position = b.CachedTransform.position + new Vector3(xPos, 0.0f, -zPos);
            b.CachedRenderer.enabled = visible;
		}
    }
    public void Reframe()
    {
        // An empty yard clears the target and disables the component, so LateUpdate stops moving
        // the camera.
        if (Bones == null || Bones.Count == 0)
        {
            CameraTargetPos = Vector3.zero;
            this.enabled = false;
            return;
        }

        Bone refBone = Bones[0];
        // Bounds start from the first bone and grow to cover every bone.
        Bounds bounds = refBone.CachedRenderer.bounds;
        foreach (Bone b in bones)
        {
            bounds.Encapsulate(b.CachedRenderer.bounds);
        }
        // center camera over the area
        camTransform.position = new Vector3(bounds.center.x, camTransform.position.y, bounds.center.z + cameraZOffSet);

        float dist = Vector3.Distance(bounds.min, bounds.max);
        float halfDist = dist / 2;
        float devGoldenRatio = 0.66f;
        // Height at which the spread fits the view: 0.66 times half the bounds diagonal divided by
        // the sine of half the field of view. For example, a diagonal of 1.0 and fov 60 give 0.33
        // / 0.5 = 0.66, which is then clamped to 0.5–1.0.
        float targetHeight = (devGoldenRatio * halfDist) / Mathf.Abs(Mathf.Sin(cam.fieldOfView * Mathf.Deg2Rad / 2));
        Vector3 tempTarget = new Vector3(camTransform.position.x, Mathf.Clamp(targetHeight, camMinHeight, camMaxHeight), camTransform.position.z);
        // don't animate first framing (peeps are still shuffling)
        if (CameraTargetPos == Vector3.zero)
        {
            CameraTargetPos = tempTarget;
            CachedCamTransform.position = tempTarget;
            this.enabled = false;
        }
        // animate reframe
        else
        {
            CameraTargetPos = tempTarget;
            this.enabled = true;
        }
    }
    private void StopBoneAnimationsX()
    {
        foreach (Bone b in Bones)
        {
            if (b.CachedAnimation.isPlaying)
            {
                b.CachedAnimation.Stop();
            }
        }
    }
	/// <summary>
	/// Returns true when a bone was picked. Only taps and releases seen by this yard's camera that
	/// hit a collider are handled.
	/// </summary>
	public bool HandleTouch(ref POINTER_INFO ptr)
	{
        // ignore input events not for my camera
        if (ptr.camera != cam) {
            return false;
        }
        if (ptr.hitInfo.transform == null)
		{
            return false;
		}
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP && 
            ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE)
		{
            // We only want to be notified of presses
            return false;
		}
        // When the hit transform carries no Bone, the nearest bone within pickMaxAllowedDistance
        // of the hit point is chosen; if none is that close, PickedBone stays null.
        pickedBone = ptr.hitInfo.transform.GetComponent<Bone>();
        // See if we hit a bone directly (player pressed close enough)
        if (pickedBone == null)
        {
            // Let's find the closest bone to the player's press
            pickMinDistance = Mathf.Infinity;
            foreach (Bone b in bones)
            {
                pickTestDistance = Vector3.Distance(ptr.hitInfo.point, b.CachedTransform.position);
                if (pickTestDistance < pickMinDistance && pickTestDistance < pickMaxAllowedDistance)
                {
                    PickedBone = b;
                    pickMinDistance = pickTestDistance;
                }
            }
        }

        return (PickedBone != null);
	}
    /// <summary>
    /// Each frame the camera covers a fraction 10 * smoothDeltaTime of the remaining distance,
    /// about a sixth at 60 fps, so it slows as it nears the target. It disables itself within
    /// 0.0001 units until Reframe enables it again.
    /// </summary>
    public void LateUpdate()
    {
        if (CameraTargetPos == Vector3.zero)
        {
            enabled = false;
            return;
        }

        cam.transform.position = Vector3.Lerp(cam.transform.position, CameraTargetPos, 10f * Time.smoothDeltaTime);

        if (Mathf.Abs(Vector3.Distance(cam.transform.position, CameraTargetPos)) < 0.0001f)
        {
            enabled = false;
        }
    }
} // class BoneYard
