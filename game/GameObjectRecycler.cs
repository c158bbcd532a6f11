using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of instances of one prefab, kept under this object's transform while unused.
/// </summary>
public class GameObjectRecycler : MonoBehaviour
{
	public GameObject prefab;
	private List<GameObject> pool = new List<GameObject>();

	/// <summary>
	/// An inactive pooled object, or a new instance when none is free; returned active.
	/// </summary>
	public GameObject NextFree()
	{
		pool.RemoveAll(go => go == null);
		GameObject free = pool.Find(go => !go.active);
		if (free == null)
		{
			free = Instantiate(prefab) as GameObject;
			free.transform.parent = transform;
			pool.Add(free);
		}
		free.active = true;
		return free;
	}

	public void ReuseGameObject(GameObject go)
	{
		go.active = false;
		go.transform.parent = transform;
		if (!pool.Contains(go)) pool.Add(go);
	}
}
