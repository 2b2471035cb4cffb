// Stand-in for the analytics SDK's device utilities (MELSAVIAUtils, TBFUtils): plain values of the
// stand-in device. IsCracked is a report that gates nothing; it checks nothing and says false.
public static class MELSAVIAUtils
{
    public static string DeviceManfacturer
    {
        get { return "Stand-in"; }
    }

    public static string DeviceModel
    {
        get { return "Stand-in device"; }
    }

    public static string OSVersion
    {
        get { return "0"; }
    }
}

public static class TBFUtils
{
    public static bool IsCracked
    {
        get { return false; }
    }
}
