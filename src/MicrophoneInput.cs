using UniRx;
using UnityEngine;

/// <summary>
/// Plays the microphone through its AudioSource and publishes the mean amplitude of the output,
/// scaled by sensitivity, as loudness.
/// </summary>
[RequireComponent(typeof (AudioSource))]
public class MicrophoneInput : MonoBehaviour
{
    public FloatReactiveProperty loudness;
    AudioSource audio;
    public float sensitivity = 100;
    private readonly float[] data = new float[256];
    public bool isRecord;

    public void Record()
    {
        audio = GetComponent<AudioSource>();
        
        // Opens a one-second looping buffer on the default device at 44100 Hz.
        audio.clip = Microphone.Start(null, true, 1, 44100);
        audio.loop = true;
        
        // Busy-waits until the device has written its first samples. Starting playback earlier
        // would play an empty clip. A device that writes nothing within a second (no device, or no
        // permission) leaves recording off instead of blocking the frame.
        var deadline = Time.realtimeSinceStartup + 1;
        while (!(Microphone.GetPosition(null) > 0)){ if (Time.realtimeSinceStartup > deadline) return; }
        
        audio.Play();

        this.isRecord = true;
    }

    public void StopRecord()
    {
        // Stops loudness updates and ends the device, while playback keeps running.
        this.isRecord = false;
        Microphone.End(null);
    }
    
    void Update()
    {
        if (!this.isRecord) return;
        
        loudness.Value = GetAveragedVolume() * sensitivity;
    }
    
    private float GetAveragedVolume()
    {
        float a = 0;
        audio.GetOutputData(data, 0);
        foreach (var s in data)
        {
            a += Mathf.Abs(s);
        }
        // The mean absolute value of 256 samples, which lies between 0 and 1 before sensitivity is
        // applied.
        return a/256;
    }
}
