// Stand-in for the rewarded-video ad service: no ad is loaded unless the host says so.
using UnityEngine;

public class AdsManager : MonoBehaviour
{
    public bool adLoaded;

    public bool HasIncentivizedAds()
    {
        return adLoaded;
    }
}
