/*
 * Requests one AdMob banner on Android. CreateBanner calls AdMobAndroid once, then sets
 * AdViewIsShowing, which blocks any repeat call until something clears the flag.
 */
using UnityEngine;

public class MLAdMobManager : MonoBehaviour
{
	public static MLAdMobManager instance;
	public string adUnitId;

	private bool adViewIsShowing = false;
	public bool AdViewIsShowing { get { return adViewIsShowing; } set { adViewIsShowing = value; } }

	public void Awake()
	{
		instance = this;
		useGUILayout = false;
	}

	public void CreateBanner()
	{
		if (AdViewIsShowing) return;
		AdMobAndroid.createBanner(adUnitId);
		AdViewIsShowing = true;
	}
}
