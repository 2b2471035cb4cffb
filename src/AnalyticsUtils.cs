/*
 * Appends device manufacturer, model and OS version to a list as alternating name and value
 * entries.
 */
using System.Collections.Generic;

public static class AnalyticsUtils
{
    public static void AddDeviceInfo(List<string> list)
    {
        list.Add("DeviceManfacturer");
        list.Add(MELSAVIAUtils.DeviceManfacturer);

        list.Add("DeviceModel");
        list.Add(MELSAVIAUtils.DeviceModel);

        list.Add("OSVersion");
        list.Add(MELSAVIAUtils.OSVersion);
    }
}
