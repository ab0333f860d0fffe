/*
 * Covers shared helpers: the screen overlay's fades and input blocking, the capped object pool,
 * spline points and strip meshes, shortening and rounding of large numbers, time-span and SHA-1
 * formatting, object paths and instantiation under a parent, and the round trip of an encrypted
 * save document. Tests that touch scene objects reset the world first, so nothing carries over
 * from earlier tests. The spline, number and hash tests need no engine state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Framework;
using TelneDor.Core;
using TelneDor.Util;
using TelneDor.Util.BigNumerFormatting;
using UnityEngine;
using Xunit;

public class TelneDorTests
{
    [Fact]
    public void ScreenOverlayFadesToAndFromBlack()
    {
        World.Start();
        // The first scene load fades out and in with the blank placeholder clips.
        World.Frames(30);
        ScreenOverlay overlay = App.ScreenOverlay;
        Animation animation = overlay.GetComponent<Animation>();
        // Half-second clips are added under the names the overlay plays, so each fade runs across
        // several frames and can be watched.
        foreach (string clip in new[] { "_fadeToBlackClip", "_fadeFromBlackClip" })
        {
            animation.AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
        }

        // Fading to black blocks input at once and keeps it blocked after the fade ends. Fading
        // from black unblocks it at once.
        overlay.FadeToBlack(0);
        Assert.True(overlay._inputBlocker.activeSelf);
        World.Frames(10);
        Assert.True(overlay.IsFading());
        World.Frames(10);
        Assert.False(overlay.IsFading());
        Assert.True(overlay._inputBlocker.activeSelf);

        overlay.FadeFromBlack(0);
        Assert.False(overlay._inputBlocker.activeSelf);
        World.Frames(10);
        Assert.True(overlay.IsFading());
        World.Frames(10);
        Assert.False(overlay.IsFading());

        // A fade started while another runs is not cut short when the older one would have ended.
        overlay.FadeFromBlack(0);
        World.Frames(5);
        // The to-black fade starts 5 frames into a from-black fade. Twelve frames later the older
        // fade would be over, yet IsFading is still true and the to-black clip is between 0.3 and
        // 0.5 s in.
        overlay.FadeToBlack(0);
        World.Frames(12);
        Assert.True(overlay.IsFading());
        Assert.InRange(animation["_fadeToBlackClip"].time, 0.3f, 0.5f);
        World.Frames(10);
        Assert.False(overlay.IsFading());
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void PoolKeepsAtMostMaxObjectsAndDestroysTheOldest()
    {
        World.Reset();
        // With a cap of 2, adding a third item destroys the first one added. Unity's overloaded ==
        // null and bool checks are used to tell whether an object was destroyed.
        SimpleGameObjectPool pool = new GameObject("Pool").AddComponent<SimpleGameObjectPool>().WithMaxObjects(2);
        GameObject[] items = Enumerable.Range(0, 4).Select(i => new GameObject("Item" + i)).ToArray();
        pool.AddObject(items[0]);
        pool.AddObject(items[1]);
        pool.AddObject(items[2]);
        Assert.True(items[0] == null);
        Assert.True(items[1] && items[2]);

        // A lowered cap destroys the surplus at once.
        pool.MaxObjects = 1;
        Assert.True(items[1] == null);
        Assert.True(items[2]);

        // Below 0 nothing is pooled, so a later cap of 0 takes only what was queued.
        pool.MaxObjects = -1;
        pool.AddObject(items[3]);
        pool.MaxObjects = 0;
        Assert.True(items[2] == null);
        Assert.True(items[3]);
    }

    [Fact]
    public void SplineRunsThroughControlPointsAndBuildsAStrip()
    {
        Vector3[] control = { new Vector3(0, 0, 0), new Vector3(2, 2, 0), new Vector3(4, 0, 0) };
        // With a step of 0.5 and no uniform spacing, one point is inserted between each pair of
        // control points. The curve passes through every control point and bows up to y 1.25
        // halfway along each segment.
        Vector3[] points = SplineUtils.GenerateSplinePoints(control, 0.5f, false);
        Assert.Equal(new[] { control[0], new Vector3(1, 1.25f, 0), control[1], new Vector3(3, 1.25f, 0), control[2] }, points);

        Mesh mesh = new Mesh();
        // A width of 2 puts each vertex 1 unit to either side of its point. The sides are offset
        // in y, away from both the direction of travel and the given normal. Each segment gets two
        // triangles, 0,1,3 and 0,3,2, shifted by 2 for the next segment.
        SplineUtils.GenerateGeometry(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(3, 0, 0) }, ref mesh, new Vector3(0, 0, 1), 2);
        Assert.Equal(new[] { new Vector3(0, -1, 0), new Vector3(0, 1, 0), new Vector3(1, -1, 0), new Vector3(1, 1, 0), new Vector3(3, -1, 0), new Vector3(3, 1, 0) }, mesh.vertices);
        Assert.Equal(new[] { 0, 1, 3, 0, 3, 2, 2, 3, 5, 2, 5, 4 }, mesh.triangles);
        Assert.Equal(6, mesh.normals.Length);
    }

    [Fact]
    public void SplineEdgeCasesAndUniformSpacing()
    {
        Vector3[] two = { Vector3.zero, Vector3.one };
        // Exactly two points come back as the same array. One point or null gives an empty result.
        Assert.Same(two, SplineUtils.GenerateSplinePoints(two, 0.1f, true));
        Assert.Empty(SplineUtils.GenerateSplinePoints(new[] { Vector3.one }, 0.1f, true));
        Assert.Empty(SplineUtils.GenerateSplinePoints(null, 0.1f, true));

        // Uniform sampling spaces the points by distance, across segment joins too.
        Vector3[] control = { new Vector3(0, 0, 0), new Vector3(1, 3, 0), new Vector3(5, 3, 0), new Vector3(6, 0, 0) };
        Vector3[] points = SplineUtils.GenerateSplinePoints(control, 0.1f, true);
        Assert.Equal(control[3], points[points.Length - 1]);
        // At a spacing of 0.1, this curve gives between 100 and 115 points, and the last point
        // lands exactly on the final control point.
        Assert.InRange(points.Length, 100, 115);
        for (int i = 1; i < points.Length - 1; i++)
        {
            Assert.InRange((points[i] - points[i - 1]).magnitude, 0.09f, 0.11f);
        }
    }

    [Fact]
    public void BigNumbersAreShortenedAndRounded()
    {
        // The invariant culture makes the group separator a comma. Up to 6 digits the number is
        // shown whole; beyond that it is divided by powers of 1000 into 4 to 6 digits and
        // suffixed. For example, 12345678 becomes 12,346K and 1e9 becomes 1,000M, not 1,000,000K.
        // The negative -5,000,000 is shown whole.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal("999,999", Utils.FormattedString(999999L));
        Assert.Equal("12,346K", new BigNumberFormatter().Format(12345678));
        Assert.Equal("1,000M", Utils.FormattedString(1000000000L));
        Assert.Equal("9,223Qa", Utils.FormattedString(long.MaxValue));
        Assert.Equal("-5,000,000", Utils.FormattedString((-5000000L)));

        // Rounding works on the 4-to-6-digit part. For 12345178 that part is 12345.178 with a
        // multiplier of 1000, so rounding gives 12345000 and ceiling gives 12346000. For 1234.2
        // the multiplier is 1, so ceiling gives 1235.
        Assert.Equal(12345000, LongFormattingExtension.RoundToSix(12345178));
        Assert.Equal(12346000, 12345178.0.CeilingToSix());
        Assert.Equal(1235, 1234.2.CeilingToSix());
        Assert.Equal(1000000, LongFormattingExtension.RoundToSix(1000000.4));
    }

    [Fact]
    public void FourToSixDigitsSplitsIntoResultAndMultiplier()
    {
        double result, multiplier;
        // 999999999 splits into 999999.999 × 1000, since 999999 keeps six digits. 123456789012
        // needs a multiplier of 1e6, giving 123456.789…, which rounds to 123457000000.
        LongFormattingExtension.GetFourToSixDigitsNumber(999999999, out result, out multiplier);
        Assert.Equal(1000, multiplier);
        Assert.Equal(999999.999, result, 6);
        LongFormattingExtension.GetFourToSixDigitsNumber(1000001, out result, out multiplier);
        Assert.Equal(1000, multiplier);
        LongFormattingExtension.GetFourToSixDigitsNumber(123456789012, out result, out multiplier);
        Assert.Equal(1000000, multiplier);
        Assert.Equal(123457000000, LongFormattingExtension.RoundToSix(123456789012));
    }

    [Fact]
    public void TimeSpansAreFormattedByTheirSize()
    {
        // The expected strings, spacing included, are matched exactly. Under a minute, only
        // seconds are shown. At 59.2 s the value is already shown in minutes, and 125 s gives
        // minutes and seconds without zero padding.
        Assert.Equal("30 s", Utils.FormatTimeSpan(TimeSpan.FromSeconds(30)));
        Assert.Equal("1 :  00 ", Utils.FormatTimeSpan(TimeSpan.FromSeconds(59.2)));
        Assert.Equal("2 : 5 ", Utils.FormatTimeSpan(TimeSpan.FromSeconds(125)));
        Assert.Equal("1 : 2 : 3s", Utils.FormatTimeSpan(new TimeSpan(1, 2, 3)));
        Assert.Equal("2 : 5s", Utils.FormatTimeSpan(new TimeSpan(2, 0, 5)));
        Assert.Equal("1 : 2 : 3 : 4s", Utils.FormatTimeSpan(new TimeSpan(1, 2, 3, 4)));
        Assert.Equal("3 : 7s", Utils.FormatTimeSpan(new TimeSpan(3, 0, 0, 7)));
    }

    [Fact]
    public void Sha1HashIsLowercaseHexOfTheAsciiBytes()
    {
        // The result is the standard SHA-1 digest of "abc" in lowercase hex. The non-ASCII é
        // hashes the same as "?" because ASCII encoding replaces it with '?'.
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Utils.CalculateSha1Hash("abc"));
        Assert.Equal(Utils.CalculateSha1Hash("?"), Utils.CalculateSha1Hash("\u00e9"));
    }

    [Fact]
    public void ObjectPathAndInstantiateUnderAParent()
    {
        World.Reset();
        GameObject root = new GameObject("Root");
        GameObject panel = new GameObject("Panel");
        panel.transform.parent = root.transform;
        SimpleGameObjectPool script = panel.AddComponent<SimpleGameObjectPool>();

        GameObject original = new GameObject("Button");
        original.transform.localPosition = new Vector3(1, 2, 3);
        original.transform.localScale = new Vector3(2, 2, 2);
        // The clone is parented to the panel with its local position reset to zero and its scale
        // to one, while the original keeps its own. GetObjectPath joins names from root to leaf
        // with '/'.
        GameObject clone = (GameObject)script.Instantiate(original, panel.transform);
        Assert.NotSame(original, clone);
        Assert.Same(panel.transform, clone.transform.parent);
        Assert.Equal(Vector3.zero, clone.transform.localPosition);
        Assert.Equal(Vector3.one, clone.transform.localScale);
        Assert.Equal(new Vector3(1, 2, 3), original.transform.localPosition);
        Assert.Equal("Root/Panel/" + clone.name, Utils.GetObjectPath(clone.transform));

        // A component's clone is not parented.
        Component copy = (Component)script.Instantiate(script, root.transform);
        // Cloning the component with a parent argument does not attach the clone to that parent.
        Assert.Null(copy.transform.parent);
    }

    [Fact]
    public void SaveDocumentRoundTripsUnderItsKeyOnly()
    {
        World.Reset();
        // The key is 16 ASCII bytes, and the file sits in a subfolder that Save has to create.
        byte[] key = Encoding.ASCII.GetBytes("0123456789abcdef");
        string path = Path.Combine(Application.persistentDataPath, "sub", "savegame");
        SaveObject profile = new SaveObject();
        profile["XPLevel"] = 7;
        profile["Name"] = "42";
        SaveDocument document = new SaveDocument { Version = 3 };
        document.Root["UserProfile"] = profile;
        document.Root[DayOfWeek.Monday] = true;
        document.Root["Off"] = false;
        Assert.True(document.Save(path, key));

        SaveDocument loaded = SaveDocument.Load(path, key);
        Assert.Equal(3, loaded.Version);
        SaveObject loadedProfile = loaded.Root["UserProfile"] as SaveObject;
        // After loading, keys keep their insertion order. The string "42" reads back as the
        // integer 42, true and false read back as 1 and 0, the enum key is found again, and a
        // missing key gives null.
        Assert.Equal(new[] { "XPLevel", "Name" }, loadedProfile.Select(pair => pair.Key));
        Assert.Equal(7, (int)loadedProfile["XPLevel"]);
        Assert.Equal(42, (int)loadedProfile["Name"]);
        Assert.True(loaded.Root.Has(DayOfWeek.Monday));
        Assert.Equal(1, (int)loaded.Root[DayOfWeek.Monday]);
        Assert.Equal(0, (int)loaded.Root["Off"]);
        Assert.Null(loaded.Root["Missing"]);

        // Loading gives null both for the wrong key and for a file that does not exist.
        Assert.Null(SaveDocument.Load(path, Encoding.ASCII.GetBytes("fedcba9876543210")));
        Assert.Null(SaveDocument.Load(path + "2", key));
    }
}
