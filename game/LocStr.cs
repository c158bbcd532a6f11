using UnityEngine;

/// <summary>
/// Localized strings. The code's strings are the English keys and English is the only language
/// shipped, so a key is its own text.
/// </summary>
public class LocStr : MonoBehaviour
{
	public static LocStr instance;

	public void Awake()
	{
		instance = this;
		useGUILayout = false;
	}

	public string Get(string key)
	{
		return key;
	}
}
