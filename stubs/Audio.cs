// Stand-in for the phone's speaker and microphone behind Unity's audio classes (not Unity's code):
// a source sounds for its clip's length on the real clock, and the microphone's looping clip
// holds what the host writes into it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        // Like Unity's, a write past the end wraps around to the start of the clip.
        public bool SetData(float[] data, int offsetSamples)
        {
            for (var i = 0; i < data.Length; i++)
            {
                this.data[(offsetSamples * channels + i) % this.data.Length] = data[i];
            }
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool mute;
        public float volume = 1;
        public bool playOnAwake = true;

        double started = double.NaN;
        readonly List<double> oneShotEnds = new List<double>();

        bool sounding => !double.IsNaN(started) && clip != null && (loop || Engine.Seconds - started < clip.length);

        public bool isPlaying => voices > 0;

        /// <summary>
        /// How many sounds this source plays now: the clip and the one-shots over it.
        /// </summary>
        public int voices => (sounding ? 1 : 0) + oneShotEnds.Count(end => end > Engine.Seconds);

        public float time => sounding ? (float)((Engine.Seconds - started) % clip.length) : 0;

        public void Play() { started = Engine.Seconds; }

        public void Stop()
        {
            started = double.NaN;
            oneShotEnds.Clear();
        }

        public void PlayOneShot(AudioClip clip) { oneShotEnds.Add(Engine.Seconds + clip.length); }

        // The last samples played up to the current position of the clip, zeros when stopped.
        public void GetOutputData(float[] samples, int channel)
        {
            var playing = sounding;
            var position = playing ? (long)((Engine.Seconds - started) * clip.frequency) : 0;
            for (var i = 0; i < samples.Length; i++)
            {
                var at = position - samples.Length + i;
                samples[i] = playing && at >= 0 ? clip.data[at % clip.samples * clip.channels + channel] : 0;
            }
        }
    }

    public class AudioReverbFilter : Behaviour { }

    public static class Microphone
    {
        // The phone's input devices: the host empties it for a phone without a microphone.
        public static string[] devices = { "Microphone" };
        static AudioClip clip;
        static double started;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (devices.Length == 0) return clip = null;
            started = Engine.Seconds;
            return clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
        }

        public static void End(string deviceName) { clip = null; }

        public static bool IsRecording(string deviceName) => clip != null;

        public static int GetPosition(string deviceName) => clip == null ? 0 : (int)((Engine.Seconds - started) * clip.frequency % clip.samples);
    }
}
