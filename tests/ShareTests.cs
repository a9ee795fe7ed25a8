/*
 * Calls each entry point of a Share component with an AndroidExtras component on the same object.
 * Android calls appear as text in the captured console, so every assertion reads that text. Files
 * land in the scene's own data folder. Printed polls frames until a call has been printed the
 * requested number of times, because some shares complete only after frames run.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShareTests : Scene
{
    readonly Share share;

    public ShareTests()
    {
        var phone = new GameObject("Share");
        share = phone.AddComponent<Share>();
        phone.AddComponent<AndroidExtras>();
    }

    // Runs frames until the phone has been called as many times as given, and gives what it printed.
    string Printed(string call, int times = 1)
    {
        // Splitting on the call text gives one more piece than there are occurrences. For example,
        // two startActivity calls give three pieces, which satisfies times = 2.
        RunUntil(() => console.ToString().Split(call).Length > times);
        return console.ToString();
    }

    [Fact]
    public void TextShareStartsASendIntentWithTheText()
    {
        share.OnShareSimpleText("hi");
        Assert.Contains(".startActivity(android.content.Intent.setAction(ACTION_SEND).setType(text/plain).putExtra(EXTRA_TEXT, hi))", Printed(".startActivity("));
    }

    [Fact]
    public void ScreenshotShareWritesThePngAndSendsItThroughAChooser()
    {
        share.OnShareTextWithImage("look", "shot");
        var printed = Printed(".startActivity(");
        var png = Path.Combine(Application.persistentDataPath, "shot.png");
        Assert.Contains($".startActivity(android.content.Intent.createChooser(android.content.Intent.setAction(ACTION_SEND).setType(image/*).putExtra(EXTRA_TEXT, look).putExtra(EXTRA_STREAM, android.net.Uri.fromFile(java.io.File({png}))), Share))", printed);
        var header = File.ReadAllBytes(png).AsSpan();
        // In a PNG file, width is a big-endian 32-bit value at byte 16 and height is at byte 20,
        // right after the signature and the IHDR chunk's length and type.
        Assert.Equal(Screen.width, BinaryPrimitives.ReadInt32BigEndian(header.Slice(16)));
        Assert.Equal(Screen.height, BinaryPrimitives.ReadInt32BigEndian(header.Slice(20)));
    }

    [Fact]
    public void SavingPutsTheScreenshotIntoTheGalleryAndToastsSaved()
    {
        share.OnSaveImage("desc", "title");
        Assert.Contains("android.widget.Toast.makeText(com.unity3d.player.UnityPlayer.currentActivity, Saved, 0).show()", Printed(".show("));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "gallery", "title.png")));
    }

    [Fact]
    public void AudioShareAttachesTheFileOnlyWhenItExists()
    {
        var wav = Path.Combine(Application.persistentDataPath, "tune.wav");
        // A one-byte file is enough to make the path exist.
        File.WriteAllBytes(wav, new byte[1]);
        share.OnShareTextWithAudio("hear", wav);
        // This path does not exist, so the expected intent for "gone" ends without an EXTRA_STREAM
        // extra.
        share.OnShareTextWithAudio("gone", wav + ".missing");
        var printed = Printed(".startActivity(", 2);
        Assert.Contains($"setType(audio/*).putExtra(EXTRA_TEXT, hear).putExtra(EXTRA_STREAM, android.net.Uri.fromFile(java.io.File({wav}))))", printed);
        Assert.Contains("setType(audio/*).putExtra(EXTRA_TEXT, gone))", printed);
    }

    [Fact]
    public void InTheEditorEachEntryPointOnlyLogs()
    {
        Application.isEditor = true;
        share.OnShareSimpleText("hi");
        share.OnShareTextWithImage("look", "shot");
        share.OnSaveImage("desc", "title");
        share.OnShareTextWithAudio("hear", "tune.wav");
        // Runs a few frames so that any deferred work has a chance to print before the console is
        // compared.
        RunFor(0.1f);
        Assert.Equal("Share with image\nShare with image\nSave image\nShare with audio\n", console.ToString());
    }

    [Fact]
    public void NativePreferenceIsTheValueTheAndroidSideKeeps()
    {
        // Holds the stored value as a key=value line, which init is expected to load.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "preferences"), "ref=abc\n");
        var preferences = new GameObject("Preferences").AddComponent<VSharedPreferences>();
        preferences.init();
        Assert.Equal("abc", preferences.getPreferences("ref"));
    }
}
