using UnityEngine;
using Xunit;

public class PageTests : GameTest
{
    // The controls popup is a bare page; FrontendManager, Options and Pause drive pages by these calls.
    [Fact]
    public void APageTakesInputOnlyAfterItsEnterClipAndLeavesByItsExitClip()
    {
        GameObject popup = (GameObject)Object.Instantiate(Resources.Load("Popups/ControlsPopup"));
        popup.SendMessage("PlayEnterAnim");
        Wait(0.4f);
        Assert.False(UIManager.instance.enabled);
        Wait(0.2f);
        Assert.True(UIManager.instance.enabled);

        popup.SendMessage("PlayExitAnimNoTransition");
        Assert.True(popup.animation.IsPlaying("ControlsPopupExit"));
        Wait(0.5f);
        Assert.False(popup.animation.isPlaying);
    }
}
