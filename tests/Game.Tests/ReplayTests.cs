/*
 * Round-trips recorded replays through ReplaySystem streams, drives the replay transfer sample and
 * the picture upload against a local ReplayServer, and checks wipe-out replays in the race.
 * ToWipeoutReplay takes a wipe-out round from its start to the replay HUD, for the playback and
 * posting tests. Each server is opened in a using block, so it is shut down when its test ends.
 * Before anything is sent, a test points the ReplayTransfer's m_serverUrl at that server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Prime31;
using Servers;
using UnityEngine;
using Xunit;
using static RaceTests;

public class ReplayTests : GameTest
{
    // Three frames of the tracked object moving along x, a face per frame and a score event, in the race's
    // level, character, outfit and hat.
    [Fact]
    public void AReplaySavedToAStreamLoadsBackWithItsRaceFramesAndEventsCompressedOrNot()
    {
        // Starts the splash scene and lets it run briefly before GameManager.Instance and
        // ItemDataBank.Instance are read.
        Engine.Start("Splash");
        Wait(0.1f);
        GameManager game = GameManager.Instance;
        ItemDataBank items = ItemDataBank.Instance;
        Transform tracked = game.transform;
        game.SetCurrentLevel("Knockout");
        game.SetCharacter("char_Child");
        items.CurrentHat = items.GetHat("SlowTimeHat");
        ReplaySystem recorded = new ReplaySystem();
        // Frame f is stamped at f*0.1 s, with the tracked object at x=f and mood
        // (ECharacterMood)f. So frame 1 sits at 0.1 s with x=1.
        for (int f = 0; f < 3; f++)
        {
            tracked.localPosition = new Vector3(f, 0, 0);
            recorded.StartFrame(f * 0.1f);
            recorded.AddSamples(new List<Transform> { tracked });
            recorded.AddSample((ECharacterMood)f);
        }
        recorded.RegisterEvent(game.gameObject, "AddScoreSplashReplay", new MainHUD.ScoreEvent { text = "SPLAT", points = 50, multiplier = 2 });
        // The uncompressed bytes are the reference: each loaded replay below must save back to
        // exactly these bytes.
        byte[] plain = Save(recorded, false);

        // Both the plain and the compressed stream are loaded, so Load must read either form.
        foreach (byte[] saved in new[] { plain, Save(recorded, true) })
        {
            // Level, character and hat are changed before loading, so the assertions below pass
            // only if Load restores the recorded race settings.
            game.SetCurrentLevel("Qualifier");
            game.SetCharacter("char_WhiteFemale");
            items.CurrentHat = null;
            ReplaySystem loaded = new ReplaySystem();
            Assert.True(ReplaySystem.Load(new MemoryStream(saved), loaded));

            Assert.Equal("Knockout", game.CurrentLevel.m_name);
            Assert.Equal("char_Child", game.CurrentCharacter.id);
            Assert.Equal("char_Child_tex0", game.CurrentCharacter.CurrentOutfit.id);
            Assert.Equal("SlowTimeHat", items.CurrentHat.id);
            ReplaySystem.MiscFrameData misc;
            // Seeking to 0.1 s lands on frame 1. That moves the tracked transform back to x=1 and
            // gives the mood cast from 1, which the test expects to be Happy.
            loaded.SetAtTime(0.1f, out misc, false);
            Assert.Equal(new Vector3(1, 0, 0), tracked.localPosition);
            Assert.Equal(ECharacterMood.Happy, misc.playerMood);
            // Saving the loaded replay uncompressed gives the recorded bytes again, frames and
            // event included, whichever form it was loaded from.
            Assert.Equal(plain, Save(loaded, false));
        }
    }

    /// <summary>
    /// Writes the replay into a fresh MemoryStream and returns its whole contents; ToArray copies
    /// every written byte whatever the stream position.
    /// </summary>
    static byte[] Save(ReplaySystem replay, bool compressed)
    {
        MemoryStream stream = new MemoryStream();
        replay.Save(stream, compressed);
        return stream.ToArray();
    }

    // The sample's fields: FacebookUserId and Replay Data on the left, Replay Id on the right (a tap
    // from the bottom left of the 1024x768 screen focuses one).
    [Fact]
    public void TheSampleGuiUploadsTypedDataUnderANewIdAndDownloadsItOrTheServersError()
    {
        using (ReplayServer server = new ReplayServer(Path.Combine(SaveFolder, "server"), 0))
        {
            Engine.Start("ReplayTransferSample");
            ((ReplayTransfer)Object.FindObjectOfType(typeof(ReplayTransfer))).m_serverUrl = server.Url;
            // One frame runs, so the sample draws its fields before the tap.
            Engine.RunFrames(1);
            Tap(100, 663);
            GUI.Type("hello replay");
            Gui("Upload Replay");
            // The first upload gets id 1. The typed text is stored as replays/1, and the id shows
            // in the last text field drawn.
            Assert.Equal("hello replay", File.ReadAllText(Path.Combine(server.Folder, "replays", "1")));
            Assert.Equal("1", GUI.Drawn.Last(d => d.kind == "textfield").text);

            Gui("Download Replay");
            // The downloaded text is drawn on the right of the 1024-wide screen, past x=800.
            Assert.Contains(GUI.Drawn, d => d.text == "hello replay" && d.rect.x > 800);

            // A tap near the bottom right focuses the Replay Id field. Asking for 99, which the
            // server never stored, shows its status code and message.
            Tap(924, 723);
            GUI.Type("99");
            Gui("Download Replay");
            Assert.Contains(GUI.Drawn, d => d.text == "404 No replay 99");
        }
    }

    [Fact]
    public void APhotoIsPostedAsAJpegAtHalfSizeCappedAt512By384AndItsFileDeleted()
    {
        using (ReplayServer server = new ReplayServer(Path.Combine(SaveFolder, "server"), 0))
        {
            // The uploader comes from its prefab, with no scene started.
            ReplayTransfer transfer = ((GameObject)Object.Instantiate(Resources.Load("Misc/ReplayTransfer"))).GetComponent<ReplayTransfer>();
            transfer.m_serverUrl = server.Url;
            string photo = Path.Combine(SaveFolder, "photo.png");
            // A blank 1200x600 PNG. Half size is 600x300, and capping at 512x384 clamps only the
            // width, giving 512x300: each side is capped on its own.
            File.WriteAllBytes(photo, new Texture2D(1200, 600).EncodeToPNG());
            transfer.UploadPicture(photo);
            // The upload gets one second of game time to complete before its results are read.
            Wait(1f);

            byte[] jpeg = File.ReadAllBytes(Path.Combine(server.Folder, "pictures", "1.jpg"));
            Texture2D posted = new Texture2D(2, 2);
            Assert.True(posted.LoadImage(jpeg));
            // The first two bytes must be the JPEG start-of-image marker, and the decoded size
            // must be the capped 512x300.
            Assert.Equal(new[] { 0xFF, 0xD8, 512, 300 }, new[] { jpeg[0], jpeg[1], posted.width, posted.height });
            Assert.False(File.Exists(photo));
            // ReplayId ends up holding the posted picture's full address on the server.
            Assert.Equal(server.Url + "pictures/1.jpg", transfer.ReplayId);
        }
    }

    /// <summary>
    /// Presses a GUI button by its label, then runs three frames so the press is handled and the
    /// following draws are in GUI.Drawn before they are checked.
    /// </summary>
    static void Gui(string label)
    {
        GUI.Press(label);
        Engine.RunFrames(3);
    }

    /// A wipe-out in the wipe-out round (its second obstacle has a gap), up to its replay (what is
    /// given done as the wipe-out screen shows).
    static Replay ToWipeoutReplay(System.Action atWipeout = null)
    {
        ToRound("WipeoutButton");
        ToRacing();
        // Two right-arrow presses run the contestant into the second obstacle's gap.
        Key(KeyCode.RightArrow, 2);
        WaitFor(() => Shown("WipeoutScreen(Clone)"));
        // The callback runs while the wipe-out screen is up, before the replay starts, so it can
        // capture the state at the fall.
        if (atWipeout != null)
        {
            atWipeout();
        }
        WaitFor(() => Shown("ReplayHUD(Clone)"));
        return Stage.Character.GetComponent<Replay>();
    }

    /// The angles of the later obstacles' hinged parts.
    static float[] Angles()
    {
        // Every name must resolve to a scene object with a HingeJoint. The angles come back in
        // this fixed order, so two calls can be compared element by element.
        return new[] { "Drum", "Door", "Blade", "Log", "Punch" }.Select(part => GameObject.Find(part).GetComponent<HingeJoint>().angle).ToArray();
    }

    [Fact]
    public void AfterAWipeoutItsLastSecondsPlayBackAtHalfSpeedUnderTheReplayHudAndTheSkipReturnsToTheRace()
    {
        float[] fell = null;
        float fellAt = 0f;
        Replay replay = ToWipeoutReplay(() =>
        {
            fell = Angles();
            fellAt = Time.time;
        });
        // The time the replay HUD appeared; its gap to fellAt is how long before the replay's end
        // the fall happened.
        float replayed = Time.time;
        // The contestant, fallen below the course, runs on it again from before the gap.
        Assert.True(Contestant.x < -6.5f);
        Assert.Equal(0.75f, Contestant.y, 2);
        float x = Contestant.x;
        float position = replay.Position;
        float bar = GameObject.Find("ReplayHUD(Clone)/Fillbar").GetComponent<PackedSprite>().width;
        Wait(1f);
        // One second of game time advances the replay by half a second, so playback runs at half
        // speed. The fill bar grows with it.
        Assert.Equal(position + 0.5f, replay.Position, 2);
        Assert.True(Contestant.x > x);
        Assert.True(GameObject.Find("ReplayHUD(Clone)/Fillbar").GetComponent<PackedSprite>().width > bar);

        // At the moment of the fall (its last frame recorded a frame or two before the replay
        // began), the obstacles' moving parts are where they were then.
        WaitFor(() => replay.Position >= replay.ReplayLength - (replayed - fellAt) + 0.04f, 6f);
        // Each hinged part must be within 3 degrees of its angle at the fall.
        Assert.All(Angles().Zip(fell, (angle, then) => angle - then), turned => Assert.InRange(turned, -3f, 3f));

        // The skip ends playback, removes the HUD, restores time scale 1 and puts the contestant
        // at (-8, 0.75, 0).
        Press("SkipHammer", 0f);
        ToRacing();
        Assert.False(Replay.Playing);
        Assert.Null(GameObject.Find("ReplayHUD(Clone)"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(new Vector3(-8f, 0.75f, 0f), Contestant);
    }

    // ReplayLoader (scene ReplayLoader) downloads replay 110 and plays it in the race scene: here the
    // game manager's object moving along x, in the wipe-out round with the second character.
    [Fact]
    public void TheReplayLoaderDownloadsReplay110AndTheRaceScenePlaysItBackInItsLevel()
    {
        using (ReplayServer server = new ReplayServer(Path.Combine(SaveFolder, "server"), 0))
        {
            Engine.Start("Splash");
            Wait(0.1f);
            GameManager.Instance.SetCurrentLevel("WipeoutZone");
            GameManager.Instance.SetCharacter("char_Child");
            Transform tracked = GameManager.Instance.transform;
            ReplaySystem recorded = new ReplaySystem();
            // 31 frames over one recorded second, with frame f at f/30 s and x = 0.1f. So the
            // object moves 3 units per recorded second.
            for (int f = 0; f <= 30; f++)
            {
                tracked.localPosition = new Vector3(f * 0.1f, 0, 0);
                recorded.StartFrame(f / 30f);
                recorded.AddSamples(new List<Transform> { tracked });
            }
            // Stored compressed under id 110, the id the loader scene downloads.
            File.WriteAllBytes(Path.Combine(server.Folder, "replays", "110"), Save(recorded, true));

            // The game restarts before the loader scene runs, so the level and character checked
            // below are the recorded ones.
            Restart();
            Engine.Start("ReplayLoader");
            ((ReplayTransfer)Object.FindObjectOfType(typeof(ReplayTransfer))).m_serverUrl = server.Url;
            WaitFor(() => Shown("ReplayHUD(Clone)"), 2f);
            Assert.True(In<StageStateReplay>());
            Assert.Equal(ECourseType.WipeoutZone, Stage.CourseDescriptor.CourseType);
            Assert.NotNull(Stage.Character.transform.Find("char_Child(Clone)"));
            // This downloaded replay shows no PostReplay button.
            Assert.False(Shown("ReplayHUD(Clone)/PostReplay"));

            float x = GameManager.Instance.transform.localPosition.x;
            Wait(0.4f);
            // At half speed, 0.4 s of game time plays 0.2 s of replay. That moves the object 0.2 ×
            // 3 = 0.6 units, checked to one decimal place.
            Assert.Equal(x + 0.6f, GameManager.Instance.transform.localPosition.x, 1);
            Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
        }
    }

    // The replay's entry is made, but its upload is refused: no link to a missing replay is posted.
    [Fact]
    public void AReplayWhoseUploadFailsIsNotPosted()
    {
        string url;
        // Disposing the listener at the end of the block stops it, which ends its request loop.
        using (HttpListener server = RefusingUploads(out url))
        {
            ToWipeoutReplay();
            GameObject.Find("ReplayHUD(Clone)/ReplayTransfer").GetComponent<ReplayTransfer>().m_serverUrl = url;
            int posts = Facebook.Posts.Count;
            Press("PostReplay", 0.2f);

            // The refused upload's 500 shows up as the logged post failure, and no post is added.
            Assert.Contains("Facebook post failed: 500 Internal Server Error", Log);
            Assert.Equal(posts, Facebook.Posts.Count);
        }
    }

    /// A replay server that makes each entry (id 7) but answers every upload with an error.
    static HttpListener RefusingUploads(out string url)
    {
        // Binding to port 0 lets the OS pick a free loopback port. It is read, then released, so
        // HttpListener can take it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        HttpListener server = new HttpListener();
        // HttpListener prefixes must end with a slash, as this one does.
        server.Prefixes.Add(url);
        server.Start();
        Task.Run(async () =>
        {
            // The loop also ends when GetContextAsync throws, as it does once the listener is
            // stopped.
            while (server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await server.GetContextAsync();
                }
                catch (System.Exception)
                {
                    return;
                }
                // Only the entry request succeeds, answering id 7. Every other path, the upload
                // included, gets 500 with a text body.
                bool entry = context.Request.Url.AbsolutePath == "/createReplayEntry.php";
                context.Response.StatusCode = entry ? 200 : 500;
                byte[] body = Encoding.UTF8.GetBytes(entry ? "7" : "Upload failed");
                context.Response.OutputStream.Write(body, 0, body.Length);
                // Closing the response sends it to the client.
                context.Response.Close();
            }
        });
        return server;
    }

    [Fact]
    public void PostingAWipeoutReplaySignsInUploadsTheReplayAndPostsItsLink()
    {
        using (ReplayServer server = new ReplayServer(Path.Combine(SaveFolder, "server"), 0))
        {
            Replay replay = ToWipeoutReplay();
            GameObject.Find("ReplayHUD(Clone)/ReplayTransfer").GetComponent<ReplayTransfer>().m_serverUrl = server.Url;
            Press("PostReplay", 0.2f);

            ReplaySystem uploaded = new ReplaySystem();
            // The upload is the server's first, id 1. It loads as a replay as long as the one just
            // played.
            Assert.True(ReplaySystem.Load(new MemoryStream(File.ReadAllBytes(Path.Combine(server.Folder, "replays", "1"))), uploaded));
            Assert.Equal(replay.ReplayLength, uploaded.LengthInSeconds());
            // The post's link carries the replay id 1.
            Assert.StartsWith("post \"msg\" link http://www.replayhost.example/replay-app/index.php?id=1 ", Facebook.Posts.Last());
            // Posting also marks the user as having been social.
            Assert.True(GameManager.Instance.m_userData.m_HasBeenSocial);
        }
    }
}
