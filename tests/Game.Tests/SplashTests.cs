/*
 * Checks the splash scene's timing: two images in turn, taps that skip only after an image has
 * been up for a second, and then a request for MainMenu.
 */
using UnityEngine;
using Xunit;

public class SplashTests : GameTest
{
    static Rect DrawnRect()
    {
        // Exactly one thing must be drawn, and it must be a texture; its rect shows which image is
        // up.
        GUIDrawn drawn = Assert.Single(GUI.Drawn);
        Assert.Equal("texture", drawn.kind);
        return drawn.rect;
    }

    // Image 1 is laid out shrunk (768x768 centred), image 2 stretched to the screen: that tells them apart.
    static readonly Rect First = new Rect(128, 0, 768, 768);
    static readonly Rect Second = new Rect(0, 0, 1024, 768);

    [Fact]
    public void ShowsBothImagesThenAsksForTheMainMenu()
    {
        // The expected rects depend on a 1024x768 screen.
        Screen.SetResolution(1024, 768, true);
        Engine.Start("Splash");
        // Image 1 is still up at 2.9 s and replaced by 3.1 s. MainMenu is not requested then, but
        // is by about 6.1 s.
        Wait(2.9f);
        Assert.Equal(First, DrawnRect());
        Wait(0.2f);
        Assert.Equal(Second, DrawnRect());
        Assert.Empty(Engine.LevelRequests.FindAll(l => l == "MainMenu"));
        Wait(3f);
        Assert.Contains("MainMenu", Engine.LevelRequests);
    }

    [Fact]
    public void ATapSkipsOnlyAfterTheImageHasBeenUpForASecond()
    {
        Screen.SetResolution(1024, 768, true);
        Engine.Start("Splash");
        Wait(0.5f);
        // A tap 0.5 s in is ignored; the one at 1.1 s moves on.
        Tap(10, 10);
        Assert.Equal(First, DrawnRect());
        Wait(0.6f);
        Tap(10, 10);
        Assert.Equal(Second, DrawnRect());
        // The second image has only just appeared, so this tap is ignored; the one a second later
        // requests MainMenu.
        Tap(10, 10);
        Assert.DoesNotContain("MainMenu", Engine.LevelRequests);
        Wait(1f);
        Tap(10, 10);
        Assert.Contains("MainMenu", Engine.LevelRequests);
    }
}
