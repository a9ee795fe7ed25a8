// The host's part for the game screen, no more: builds it in code as its scene would, writes what a
// WAV file holds into the microphone, holds the valves named on the command line, runs frames for
// three seconds and prints each note as it starts.
// Usage: dotnet run --project example -- example/blow.wav 01
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using NAudio.Wave;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameScreen
{
    /// <summary>
    /// Builds the game screen with two trumpets and activates its GameMode.
    /// </summary>
    public static GameMode Build(int chooseItem = 0)
    {
        var game = new GameObject("Game").AddComponent<Game>();
        game.ui = new GameObject("UI").AddComponent<UIController>();
        game.ui.chooseItem = chooseItem;
        new GameObject("Echo").AddComponent<AudioReverbFilter>();

        var screen = new GameObject("GameMode");
        screen.SetActive(false);
        var mode = screen.AddComponent<GameMode>();
        mode.game = game;
        mode.trubaList = new List<Truba> { NewTruba("Truba0"), NewTruba("Truba1") };
        mode.microphone = new GameObject("Microphone").AddComponent<MicrophoneInput>();
        mode.microphone.loudness = new FloatReactiveProperty();
        mode.autoBtn = NewButton("Auto");
        mode.autoBtnSpriteList = NewSprites();
        mode.fxBtn = NewButton("Fx");
        mode.fxBtnSpriteList = NewSprites();
        mode.isAuto = new BoolReactiveProperty();
        mode.isFx = new BoolReactiveProperty();
        screen.SetActive(true);
        return mode;
    }

    static Truba NewTruba(string name)
    {
        var truba = new GameObject(name).AddComponent<Truba>();
        truba.btnList = Enumerable.Range(0, 3).Select(i => NewButton(name + "Valve" + i)).ToList();
        truba.sndList = Enumerable.Range(0, 7).Select(i =>
        {
            // Blank placeholder notes of half a second.
            var note = new GameObject(name + "Note" + i).AddComponent<AudioSource>();
            note.clip = AudioClip.Create("note" + i, 22050, 1, 44100, false);
            note.playOnAwake = false;
            return note;
        }).ToList();
        return truba;
    }

    static Button NewButton(string name)
    {
        var button = new GameObject(name);
        button.AddComponent<Image>();
        return button.AddComponent<Button>();
    }

    // Blank placeholders for the off and on pictures.
    static List<Sprite> NewSprites() =>
        Enumerable.Range(0, 2).Select(_ => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f))).ToList();
}

static class Program
{
    static void Main(string[] args)
    {
        float[] heard;
        using (var wav = new WaveFileReader(args[0]))
        {
            heard = new float[wav.SampleCount * wav.WaveFormat.Channels];
            wav.ToSampleProvider().Read(heard);
        }

        var mode = GameScreen.Build();
        var truba = mode.trubaList[0];
        foreach (var valve in args.Length > 1 ? args[1] : "")
        {
            Pointer.Down(truba.btnList[valve - '0'].gameObject);
        }

        var microphone = mode.microphone.GetComponent<AudioSource>().clip;
        var clock = Stopwatch.StartNew();
        long written = 0;
        var last = truba.sndList.Select(_ => -1f).ToArray();
        while (clock.Elapsed.TotalSeconds < 3)
        {
            // The microphone hears the WAV from its start, written a tenth of a second ahead.
            var upTo = (long)((clock.Elapsed.TotalSeconds + 0.1) * microphone.frequency);
            var chunk = new float[upTo - written];
            for (var i = 0; i < chunk.Length; i++)
            {
                chunk[i] = written + i < heard.Length ? heard[written + i] : 0;
            }
            microphone.SetData(chunk, (int)(written % microphone.samples));
            written = upTo;

            Engine.Frame();
            for (var i = 0; i < last.Length; i++)
            {
                var note = truba.sndList[i];
                if (note.isPlaying && (last[i] < 0 || note.time < last[i])) Console.WriteLine("note " + i);
                last[i] = note.isPlaying ? note.time : -1;
            }
            Thread.Sleep(10);
        }
    }
}
