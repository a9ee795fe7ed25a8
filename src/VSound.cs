/*
 * Plays named audio clips, each on its own GameObject with an AudioSource. That object is created
 * on first use and registered in static maps keyed by clip and by name. The global mute and volume
 * settings are stored in PlayerPrefs and pushed to every registered source. Playback runs through
 * a coroutine that counts active voices across all instances. A sound that is already playing may
 * overlap itself with a one-shot only while fewer than ten voices are active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VSound : MonoBehaviour
{
    private const string RESOURCES_SOUND_PATH = "sound";

    private const string PREFS_NAME_MUTE = "soundmute";
    private const string PREFS_NAME_VOLUME = "soundvolume";
    private const string TAP_CLIP_NAME = "click";

    private static Dictionary<AudioClip, VSound> clips = new Dictionary<AudioClip, VSound>();
    private static Dictionary<string, VSound> clipsName = new Dictionary<string, VSound>();
    /// <summary>
    /// Shared by every VSound: raised for each started play and lowered one clip length later.
    /// </summary>
    private static int voices = 0;

    private AudioSource source;
    // This source's share of voices, given back if it is destroyed while its plays wait.
    private int playing;

    public static void Tap() { Play(TAP_CLIP_NAME); }

    public static bool mute
    {
        // An unset key reads as 0, so sound starts unmuted; the volume likewise defaults to 1.
        get { return PlayerPrefs.GetInt(PREFS_NAME_MUTE) == 1; }
        set
        {
            foreach (KeyValuePair<AudioClip, VSound> entry in clips)
                entry.Value.source.mute = value;
            PlayerPrefs.SetInt(PREFS_NAME_MUTE, value ? 1 : 0);
        }
    }

    public static float volume
    {
        get { return PlayerPrefs.GetFloat(PREFS_NAME_VOLUME, 1f); }
        set
        {
            foreach (KeyValuePair<AudioClip, VSound> entry in clips)
                entry.Value.source.volume = value;
            PlayerPrefs.SetFloat(PREFS_NAME_VOLUME, value);
        }
    }

    /// <summary>
    /// Loads numbered variants from the sound folder and stops at the first missing number; for
    /// "hit" it loads sound/hit1, sound/hit2 and so on. It then adds "hit" from the Resources root
    /// if that clip exists. Clips that are already registered return their existing VSound.
    /// </summary>
    public static VSound[] NewRandom(string clipName)
    {
        AudioClip clip;
        List<VSound> vsounds = new List<VSound>();

        var i = 1;
        do
        {
            clip = Resources.Load<AudioClip>(RESOURCES_SOUND_PATH + "/" + clipName + i);
            if (clip != null)
            {
                vsounds.Add(VSound.New(clip));
                i++;
            }
            else break;
        } while (clip != null);

        clip = Resources.Load<AudioClip>(clipName);
        if (clip != null)
        {
            vsounds.Add(VSound.New(clip));
        }

        return vsounds.ToArray();
    }

    public static void PlayRandom(VSound[] vsounds)
    {
        var i = UnityEngine.Random.Range(0, vsounds.Length);
        vsounds[i].play();
    }

    private static VSound New(string clipName)
    {
        AudioClip clip = Resources.Load<AudioClip>(RESOURCES_SOUND_PATH + "/" + clipName);
        return New(clip);
    }

    private static VSound New (AudioClip clip)
    {
        // A known clip returns its registered VSound, so each clip gets only one GameObject.
        if (clips.ContainsKey(clip))
            return clips[clip];

        GameObject g = new GameObject();
        // The AudioSource is added before the VSound because Awake runs inside AddComponent and
        // reads it immediately.
        g.AddComponent<AudioSource>().clip = clip;
        g.GetComponent<AudioSource>().playOnAwake = false;
        g.name = clip.name;

        return g.AddComponent<VSound>();

    }

    private void Awake()
    {
        source = GetComponent<AudioSource>();
        // Registering here lets later mute and volume changes reach this source; the current
        // settings are applied just below.
        clips.Add(source.clip, GetComponent<VSound>());
        source.volume = volume;
        source.mute = mute;
        // A second clip of the same name, as NewRandom may load from the root, keeps the first's
        // name entry.
        clipsName.TryAdd(source.clip.name, this);
    }

    private void OnDestroy()
    {
        clips.Remove(source.clip);
        clipsName.Remove(source.clip.name);
        // Coroutines stop with the destroyed object, so the decrements after their waits would
        // never run.
        voices -= playing;
    }

    public static void Play (string clipName)
    {
        // An unknown name is loaded from the sound folder and registered, so later calls reuse the
        // same object.
        if (clipsName.ContainsKey(clipName))
        {
            clipsName[clipName].play();
        } else
        {
            var vsound = VSound.New(clipName);
            vsound.play();
        }
    }

    public Coroutine play()
    {
        return StartCoroutine(PlayRoutine());
    }

    public void stop()
    {
        source.Stop();
    }

    IEnumerator PlayRoutine()
    {
        if (source.isPlaying)
        {
            // The cap applies only to overlapping one-shots; a sound that is not playing always
            // starts, even past ten voices.
            if (voices < 10)
            {
                source.PlayOneShot(source.clip);
                voices++;
            } else
            {
                yield break;
            }
        } else
        {
            source.Play();
            voices++;
        }

        // Each voice is released after one clip length, whether the play was a one-shot or a
        // restart, or by OnDestroy when the sound is destroyed first.
        playing++;
        // WaitForSeconds uses scaled time, so Time.timeScale stretches or shrinks how long the
        // voice is held, and at zero the voice is held indefinitely.
        yield return new WaitForSeconds(source.clip.length);

        playing--;
        voices--;
    }
}
