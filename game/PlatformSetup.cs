using UnityEngine;

public class PlatformSetup : MonoBehaviour
{
	public static PlatformSetup instance;
	public string computerDesc = "Android";

	/// <summary>
	/// The name of the computer opponent.
	/// </summary>
	public string ComputerDesc { get { return computerDesc; } }

	public void Awake()
	{
		instance = this;
		useGUILayout = false;
	}
}
