/*
 * Drives a game screen built with the second trumpet picked. Each test feeds samples into the
 * microphone's looping clip, presses the valve buttons through Pointer, and runs engine frames
 * until the expected note sounds or the stated time has passed. Notes are read off the picked
 * trumpet's seven sound sources, so a note is simply the index of the source that is playing. The
 * tests also cover the auto and echo toggles, loudness measurement, stopping when the mode is
 * disabled, and starting up without a microphone.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class GameModeTests : Scene
{
    /// <summary>
    /// The first test asserts that trumpet 0 stays inactive, so with item 1 picked, trubaList[1] is
    /// the trumpet in play.
    /// </summary>
    readonly GameMode mode = GameScreen.Build(chooseItem: 1);

    Truba truba => mode.trubaList[1];
    /// <summary>
    /// Checks source indices 0 to 6 and returns every one that is playing, so more than one note at
    /// once would show as several entries.
    /// </summary>
    int[] sounding => Enumerable.Range(0, 7).Where(i => truba.sndList[i].isPlaying).ToArray();

    // What the microphone hears, written over its whole looping clip.
    void Hear(Func<int, float> sample)
    {
        var clip = mode.microphone.GetComponent<AudioSource>().clip;
        // Overwrites every sample from offset 0, so whatever part of the loop the microphone
        // reads, it sees the same signal.
        clip.SetData(Enumerable.Range(0, clip.samples).Select(sample).ToArray(), 0);
    }

    // A quiet microphone's noise, far below a blow.
    void Hum()
    {
        // A fixed seed keeps the noise the same on every run, with each sample between 0 and 0.02.
        var noise = new System.Random(1);
        Hear(_ => (float)noise.NextDouble() * 0.02f);
    }

    /// <summary>
    /// Presses without releasing, so the valve stays held until Pointer.Up is sent.
    /// </summary>
    void Hold(int valve) => Pointer.Down(truba.btnList[valve].gameObject);

    [Fact]
    public void BlowingPlaysTheNoteOfTheValvesHeldOnThePickedTrumpet()
    {
        Assert.False(mode.trubaList[0].gameObject.activeSelf);
        Hold(0);
        Hold(1);
        // Holding valves 0 and 1 under a 0.5 blow is expected to sound note 2.
        Hear(_ => 0.5f);
        RunUntil(() => sounding.Length > 0);
        Assert.Equal(new[] { 2 }, sounding);
    }

    [Fact]
    public void SoftBlowingOrValveZeroAloneIsSilentAndTheNoteIsTheSumOfTheReleasedValves()
    {
        Hear(_ => 0.05f);
        // A 0.05 blow held for 0.7 seconds must stay silent, so the blow threshold lies above it.
        RunFor(0.7f);
        Assert.Empty(sounding);
        Hold(0);
        Hear(_ => 0.5f);
        RunFor(0.7f);
        Assert.Empty(sounding);
        // Valve 0 is released first, so only valve 2 is held when note 4 is expected.
        Pointer.Up(truba.btnList[0].gameObject);
        Hold(2);
        Hear(_ => 0.6f);
        RunUntil(() => sounding.Length > 0);
        Assert.Equal(new[] { 4 }, sounding);
    }

    [Fact]
    public void AutoKeepsTheNoteOfTheValvesSoundingWithoutBlowing()
    {
        Pointer.Click(mode.autoBtn.gameObject);
        Assert.True(mode.isAuto.Value);
        Assert.Same(mode.autoBtnSpriteList[1], mode.autoBtn.image.sprite);
        Hum();
        RunUntil(() => sounding.Length > 0);
        Assert.Equal(new[] { 6 }, sounding);
        Pointer.Click(mode.autoBtn.gameObject);
        Assert.Same(mode.autoBtnSpriteList[0], mode.autoBtn.image.sprite);
    }

    [Fact]
    public void AutoRestartsTheNoteOnlyWhenItEndedOrTheValvesChanged()
    {
        // 441000 samples at 44100 Hz make a ten-second clip, so the note is still playing at half
        // a second unless auto restarts it.
        truba.sndList[6].clip = AudioClip.Create("long", 441000, 1, 44100, false);
        Pointer.Click(mode.autoBtn.gameObject);
        Hum();
        // A note still sounding is not cut off on each check.
        RunUntil(() => truba.sndList[6].time > 0.5f);
        Hold(1);
        // With valve 1 held, auto is expected to move from note 6 to note 5.
        RunUntil(() => truba.sndList[5].isPlaying);
        Assert.Equal(new[] { 5 }, sounding);
        // The half-second note ends and is started again.
        var started = Time.time;
        // Waiting more than a second past this point means note 5 has ended, so playing again
        // shows auto restarted it.
        RunUntil(() => Time.time > started + 1 && truba.sndList[5].isPlaying);
    }

    [Fact]
    public void EchoSwitchesEveryReverbFilterInTheScene()
    {
        // Single requires exactly one reverb filter in the fresh scene.
        var echo = UnityEngine.Object.FindObjectsOfType<AudioReverbFilter>().Single();
        Assert.False(echo.enabled);
        // This filter is added after the mode is built, so the click must find the filters in the
        // scene at the time it is pressed.
        var later = new GameObject("LaterEcho").AddComponent<AudioReverbFilter>();
        Pointer.Click(mode.fxBtn.gameObject);
        Assert.True(mode.isFx.Value && echo.enabled && later.enabled);
        Assert.Same(mode.fxBtnSpriteList[1], mode.fxBtn.image.sprite);
        Pointer.Click(mode.fxBtn.gameObject);
        Assert.False(echo.enabled || later.enabled);
        Assert.Same(mode.fxBtnSpriteList[0], mode.fxBtn.image.sprite);
    }

    [Fact]
    public void LeavingStopsLoudnessTheButtonsAndEverySoundButTheClick()
    {
        var click = new GameObject("click").AddComponent<AudioSource>();
        // A ten-second clip keeps the click audible past the point where the mode is disabled.
        click.clip = AudioClip.Create("click", 441000, 1, 44100, false);
        click.Play();
        Hear(_ => 0.5f);
        RunUntil(() => sounding.Length > 0);
        mode.enabled = false;
        Assert.Empty(sounding);
        Assert.True(click.isPlaying);
        Hear(_ => 0.9f);
        Engine.Frame();
        // The value still reflects the earlier 0.5 blow rather than the 0.9 one, which shows
        // loudness stopped updating.
        Assert.Equal(50, mode.microphone.loudness.Value);
        Pointer.Click(mode.autoBtn.gameObject);
        Assert.False(mode.isAuto.Value);
    }

    [Fact]
    public void LoudnessIsTheMeanAbsoluteOutputTimesSensitivityUntilRecordingStops()
    {
        var output = mode.microphone.GetComponent<AudioSource>();
        Assert.True(output.isPlaying && output.loop);
        // Alternating signs average to zero, but their mean absolute value is 0.25, and the
        // expected 25 implies a factor of 100.
        Hear(i => i % 2 == 0 ? 0.25f : -0.25f);
        RunUntil(() => mode.microphone.loudness.Value == 25);
        mode.microphone.StopRecord();
        Assert.False(Microphone.IsRecording(null));
        Hear(_ => 0.5f);
        Engine.Frame();
        Assert.Equal(25, mode.microphone.loudness.Value);
    }

    [Fact]
    public void WithoutAMicrophoneTheGameScreenOpensWithRecordingOff()
    {
        mode.enabled = false;
        Microphone.devices = new string[0];
        // Enabling runs on another thread under a ten-second limit, so a hang with no devices
        // fails the test instead of blocking it.
        Assert.True(Task.Run(() => mode.enabled = true).Wait(TimeSpan.FromSeconds(10)));
        Assert.False(mode.microphone.isRecord);
    }
}
