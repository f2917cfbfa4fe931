// Stand-in for the AutoQuality script of the eageramoeba Device Rating asset: keeps the quality setting in memory; no device is rated,
// so the recommended setting is the lowest quality level (0) until a level is written.
using UnityEngine;

public class AutoQuality : MonoBehaviour
{
    private const int kRecommendedSetting = 0;
    private static int sCachedSetting = -1;

    public int getSetting()
    {
        return sCachedSetting >= 0 ? sCachedSetting : kRecommendedSetting;
    }

    public static void writeQuality(int quality)
    {
        sCachedSetting = quality;
    }

    public static void wipeCache()
    {
        sCachedSetting = -1;
    }

    public static void RunMe()
    {
        if (sCachedSetting < 0)
        {
            sCachedSetting = kRecommendedSetting;
        }
    }
}
