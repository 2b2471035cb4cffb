/// <summary>
/// The device's own messages, over whatever screen is up.
/// </summary>
public static class PlatformUtils
{
    /// <summary>
    /// The device's activity indicator, while a request that takes a while runs.
    /// </summary>
    public static void ShowBusy()
    {
        EtceteraBinding.showActivityView();
    }

    /// <summary>
    /// Tells the player there is no network, with the message the game's other screens show.
    /// </summary>
    public static void ShowNativeNoNet()
    {
        DialogueManager.DisplayPopup("NoNet");
    }
}
