using System.Collections.Generic;
using System.IO;
using System.Linq;
using Servers;
using UnityEngine;
using Xunit;

public class ReplayTests : GameTest
{
    // Three frames of the tracked object moving along x, a face per frame and a score event, in the race's
    // level, character, outfit and hat.
    [Fact]
    public void AReplaySavedToAStreamLoadsBackWithItsRaceFramesAndEventsCompressedOrNot()
    {
        Engine.Start("Splash");
        Wait(0.1f);
        GameManager game = GameManager.Instance;
        ItemDataBank items = ItemDataBank.Instance;
        Transform tracked = game.transform;
        game.SetCurrentLevel("Knockout");
        game.SetCharacter("Char2");
        items.CurrentHat = items.GetHat("SlowTimeHat");
        ReplaySystem recorded = new ReplaySystem();
        for (int f = 0; f < 3; f++)
        {
            tracked.localPosition = new Vector3(f, 0, 0);
            recorded.StartFrame(f * 0.1f);
            recorded.AddSamples(new List<Transform> { tracked });
            recorded.AddSample((ECharacterMood)f);
        }
        recorded.RegisterEvent(game.gameObject, "AddScoreSplashReplay", new MainHUD.ScoreEvent { text = "SPLAT", points = 50, multiplier = 2 });
        byte[] plain = Save(recorded, false);

        foreach (byte[] saved in new[] { plain, Save(recorded, true) })
        {
            game.SetCurrentLevel("Qualifier");
            game.SetCharacter("Char1");
            items.CurrentHat = null;
            ReplaySystem loaded = new ReplaySystem();
            Assert.True(ReplaySystem.Load(new MemoryStream(saved), loaded));

            Assert.Equal("Knockout", game.CurrentLevel.m_name);
            Assert.Equal("Char2", game.CurrentCharacter.id);
            Assert.Equal("Char2_tex0", game.CurrentCharacter.CurrentOutfit.id);
            Assert.Equal("SlowTimeHat", items.CurrentHat.id);
            ReplaySystem.MiscFrameData misc;
            loaded.SetAtTime(0.1f, out misc, false);
            Assert.Equal(new Vector3(1, 0, 0), tracked.localPosition);
            Assert.Equal(ECharacterMood.Happy, misc.playerMood);
            Assert.Equal(plain, Save(loaded, false));
        }
    }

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
            Engine.RunFrames(1);
            Tap(100, 663);
            GUI.Type("hello replay");
            Press("Upload Replay");
            Assert.Equal("hello replay", File.ReadAllText(Path.Combine(server.Folder, "replays", "1")));
            Assert.Equal("1", GUI.Drawn.Last(d => d.kind == "textfield").text);

            Press("Download Replay");
            Assert.Contains(GUI.Drawn, d => d.text == "hello replay" && d.rect.x > 800);

            Tap(924, 723);
            GUI.Type("99");
            Press("Download Replay");
            Assert.Contains(GUI.Drawn, d => d.text == "404 No replay 99");
        }
    }

    [Fact]
    public void APhotoIsPostedAsAJpegAtHalfSizeCappedAt512By384AndItsFileDeleted()
    {
        using (ReplayServer server = new ReplayServer(Path.Combine(SaveFolder, "server"), 0))
        {
            ReplayTransfer transfer = ((GameObject)Object.Instantiate(Resources.Load("Misc/ReplayTransfer"))).GetComponent<ReplayTransfer>();
            transfer.m_serverUrl = server.Url;
            string photo = Path.Combine(SaveFolder, "photo.png");
            File.WriteAllBytes(photo, new Texture2D(1200, 600).EncodeToPNG());
            transfer.UploadPicture(photo);
            Wait(1f);

            byte[] jpeg = File.ReadAllBytes(Path.Combine(server.Folder, "pictures", "1.jpg"));
            Texture2D posted = new Texture2D(2, 2);
            Assert.True(posted.LoadImage(jpeg));
            Assert.Equal(new[] { 0xFF, 0xD8, 512, 300 }, new[] { jpeg[0], jpeg[1], posted.width, posted.height });
            Assert.False(File.Exists(photo));
        }
    }

    static void Press(string label)
    {
        GUI.Press(label);
        Engine.RunFrames(3);
    }
}
