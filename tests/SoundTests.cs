/*
 * Plays sounds through the static VSound API using silent WAV clips written into the Resources
 * folder beside the test binaries. Sources are found by their object names. Because VSound's
 * settings persist between tests, each test restores any settings it changes, and Dispose waits
 * out every one-second voice and deletes the dropped files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Wave;
using UnityEngine;
using Xunit;

public class SoundTests : Scene
{
    readonly List<string> dropped = new List<string>();

    // Drops a one-second silent clip into the built Resources folder.
    void Drop(string path)
    {
        var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // 8000 samples per second at 16-bit mono is 16000 bytes per second, so 16000 zero bytes
        // make one second of silence.
        using (var writer = new WaveFileWriter(file, new WaveFormat(8000, 16, 1)))
        {
            writer.Write(new byte[16000], 0, 16000);
        }
        dropped.Add(file);
    }

    static AudioSource Source(string name) => UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.name == name);

    [Fact]
    public void TapAndNamedSoundsPlayOnOneSourceEach()
    {
        VSound.Tap();
        Assert.True(Source("click").isPlaying);
        Drop("sound/x");
        VSound.Play("x");
        VSound.Play("x");
        // The two plays of x overlap on one source, which reports them as two voices.
        Assert.Equal(2, Source("x").voices);
    }

    [Fact]
    public void RandomSoundsAreTheNumberedClipsUpToAGapThenTheRootOne()
    {
        // shot3 is absent, so the numbered run stops at shot2 and shot4 is never loaded, and the
        // root-level shot comes last.
        foreach (var path in new[] { "sound/shot1", "sound/shot2", "sound/shot4", "shot" }) Drop(path);
        var shots = VSound.NewRandom("shot");
        Assert.Equal(new[] { "shot1", "shot2", "shot" }, shots.Select(s => s.name));
        VSound.PlayRandom(shots);
        Assert.Single(shots, s => s.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void MuteAndVolumeReachLiveSourcesAndLaterOnes()
    {
        VSound.Tap();
        VSound.mute = true;
        VSound.volume = 0.3f;
        Drop("sound/later");
        VSound.Play("later");
        foreach (var source in new[] { Source("click"), Source("later") })
        {
            Assert.True(source.mute);
            Assert.Equal(0.3f, source.volume);
        }
        // Resets the static mute and volume, which would otherwise carry into the next test.
        VSound.mute = false;
        VSound.volume = 1;
    }

    [Fact]
    public void AClipOverlapsItselfUpToTenVoices()
    {
        Drop("sound/burst");
        // Eleven plays against a limit of ten, so the last play adds no voice.
        for (var i = 0; i < 11; i++) VSound.Play("burst");
        Assert.Equal(10, Source("burst").voices);
    }

    // Lets every voice end, so the next test starts with none.
    public override void Dispose()
    {
        // One more tenth of a second than the clip length, so every voice has ended.
        RunFor(1.1f);
        dropped.ForEach(File.Delete);
        base.Dispose();
    }
}
