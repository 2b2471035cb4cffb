/*
 * Fills a texture with four colours, runs the game's JPGEncoder on it and decodes the bytes with
 * SkiaSharp to check size, orientation and colours.
 */
using SkiaSharp;
using UnityEngine;
using Xunit;

public class JPGEncoderTests
{
    // The texture's rows run bottom-up: red and green make its bottom half, blue and white its top.
    [Fact]
    public void EncodesATextureIntoAnUprightJpegOfItsSizeAndColours()
    {
        Texture2D texture = new Texture2D(64, 48);
        for (int y = 0; y < 48; y++)
            for (int x = 0; x < 64; x++)
                texture.SetPixel(x, y, y < 24 ? (x < 32 ? Color.red : Color.green) : (x < 32 ? Color.blue : Color.white));

        JPGEncoder encoder = new JPGEncoder(texture, 80);
        encoder.doEncoding();
        // polls counts isDone checks, the first included, so 6 means five false reads and then
        // true.
        int polls = 1;
        while (!encoder.isDone)
            polls++;
        Assert.Equal(6, polls);

        SKBitmap decoded = SKBitmap.Decode(encoder.GetBytes());
        Assert.Equal(64, decoded.Width);
        Assert.Equal(48, decoded.Height);
        // Decoded rows run top-down, so y 12 lands in the top half, where texture rows 24 to 47
        // (blue and white) must appear.
        AssertNear(Color.blue, decoded.GetPixel(16, 12));
        AssertNear(Color.white, decoded.GetPixel(48, 12));
        AssertNear(Color.red, decoded.GetPixel(16, 36));
        AssertNear(Color.green, decoded.GetPixel(48, 36));
    }

    /// <summary>
    /// Each channel may differ by 12 of 255 for JPEG loss at quality 80.
    /// </summary>
    static void AssertNear(Color expected, SKColor actual)
    {
        Assert.InRange(actual.Red, expected.r * 255 - 12, expected.r * 255 + 12);
        Assert.InRange(actual.Green, expected.g * 255 - 12, expected.g * 255 + 12);
        Assert.InRange(actual.Blue, expected.b * 255 - 12, expected.b * 255 + 12);
    }
}
