// Stand-in for the device-utilities plugin (EtceteraBinding, EtceteraManager): the binding logs
// each call; the manager's events exist for the game to subscribe to, and nothing native raises them.
using System;
using UnityEngine;

public static class EtceteraBinding
{
    public static void setBadgeCount(int badgeCount)
    {
        Debug.Log("[etcetera] setBadgeCount " + badgeCount);
    }

    public static void showActivityView()
    {
        Debug.Log("[etcetera] showActivityView");
    }
}

#pragma warning disable 67
public class EtceteraManager : MonoBehaviour
{
    public static event Action dismissingViewControllerEvent;
}
