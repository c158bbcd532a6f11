// Stand-in for the AdMob Android ad plug-in: records banner requests, never shows ads.
using UnityEngine;

public static class AdMobAndroid
{
    public static int bannerRequests;

    public static void createBanner(string adUnitId = null)
    {
        bannerRequests++;
        Host.Log.Add("banner requested");
    }

    public static void destroyBanner()
    {
    }
}
