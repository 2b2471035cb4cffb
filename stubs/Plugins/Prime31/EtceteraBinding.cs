// Stand-in for the device-utilities plugin's binding (EtceteraBinding): it logs each call.
using UnityEngine;

public static class EtceteraBinding
{
    public static void setBadgeCount(int badgeCount)
    {
        Debug.Log("[etcetera] setBadgeCount " + badgeCount);
    }
}
