/// <summary>
/// Supplies the Android public key as a fixed string.
/// </summary>
public static class AppSettings
{
    public static string AndroidPublicKey { get { return "YOUR_ANDROID_PUBLIC_KEY"; } }
}
