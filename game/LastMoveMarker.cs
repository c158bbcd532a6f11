using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the nic of the player who made the last move over the bone played.
/// </summary>
public class LastMoveMarker : MonoBehaviour
{
	public SpriteText nicText;

	GameObject cachedGameObject;
	public GameObject CachedGameObject { get { if (cachedGameObject == null) { cachedGameObject = gameObject; } return cachedGameObject; } set { cachedGameObject = value; } }

	Transform cachedTransform;
	public Transform CachedTransform { get { if (cachedTransform == null) { cachedTransform = transform; } return cachedTransform; } }

	public void SetPlayerNic(string nic, Color color)
	{
		nicText.Text = nic;
		nicText.SetColor(color);
	}

	/// <summary>
	/// Keeps the marker turned as the board's camera, so the nic stays readable.
	/// </summary>
	public IEnumerator RotationFixTask()
	{
		while (true)
		{
			CachedTransform.rotation = BoneGraph.instance.camTransform.rotation;
			yield return null;
		}
	}
}
