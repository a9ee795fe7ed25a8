/*
 * Shares text, a screen capture or an audio file on Android through JNI, and can save a capture to
 * the gallery. In the editor each public entry point only logs. On a device it starts a coroutine
 * that waits for the end of a frame, builds an ACTION_SEND Intent and starts it from the current
 * activity. A screen capture is read into a new Texture2D at the end of a frame. It is then either
 * written as a PNG under persistentDataPath and shared through a chooser, or inserted into the
 * gallery through MediaStore and announced with a toast. The coroutines that receive capture
 * textures destroy them.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UniRx;
using System.Collections.Generic;

public class Share : MonoBehaviour
{
    private const string MediaStoreImagesMediaClass = "android.provider.MediaStore$Images$Media";
    /// <summary>
    /// Filled by the Activity property on first use and shared by all instances.
    /// </summary>
    private static AndroidJavaObject _activity;

    IEnumerator ShareAndroidText(string text)
    {
        yield return new WaitForEndOfFrame();

        // The text intent is started directly, without the chooser that SaveAndShare uses.
        var intentClass = new AndroidJavaClass("android.content.Intent");
        var intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);

        var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intentObject);
    }


    IEnumerator SaveAndShare(string text, Texture2D texture, string filename)
    {
        yield return new WaitForEndOfFrame();
        byte[] bytes = texture.EncodeToPNG();
        // With filename "shot" this writes persistentDataPath/shot.png, and a later share with the
        // same name overwrites it. The bytes are encoded before Destroy frees the texture.
        var path = Application.persistentDataPath + "/" + filename + ".png";
        File.WriteAllBytes(path, bytes);
        Destroy(texture);

        var intentClass = new AndroidJavaClass("android.content.Intent");
        var intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "image/*");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);

        var uriClass = new AndroidJavaClass("android.net.Uri");
        var fileObject = new AndroidJavaObject("java.io.File", path);
        var uriObject = uriClass.CallStatic<AndroidJavaObject>("fromFile", fileObject);
        bool fileExist = fileObject.Call<bool>("exists");
        Debug.Log("File exist : " + fileExist);
        // The stream is attached only when java.io.File reports that the path exists; otherwise
        // the intent still goes out with its text alone.
        if (fileExist)
        {
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
        }

        var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        
        // Wrapping the intent in a chooser titled "Share" makes the user pick the target app each
        // time.
        var jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share");
        currentActivity.Call("startActivity", jChooser);
    }
    
    IEnumerator Save(string path, Texture2D texture, string filename)
    {
        yield return new WaitForEndOfFrame();

        byte[] bytes = texture.EncodeToPNG();

        // The texture is read here before Destroy runs on the next line. Filename becomes the
        // gallery title and path the description, and the returned string is not used.
        SaveImageToGallery(texture, filename, path);
        Destroy(texture);
        // Requires an AndroidExtras component on the same GameObject.
        GetComponent<AndroidExtras>().showToast(LanguageController.GetString("saved"));
    }

    /// <summary>
    /// Converts the texture to an Android Bitmap and passes it, with the title and description, to
    /// MediaStore.Images.Media.insertImage through the activity's ContentResolver. It returns
    /// whatever string that call returns. The using blocks dispose the class and resolver wrappers
    /// afterwards.
    /// </summary>
    public static string SaveImageToGallery(Texture2D texture2D, string title, string description)
    {
        using (var mediaClass = new AndroidJavaClass(MediaStoreImagesMediaClass))
        {
            using (var contentResolver = Activity.Call<AndroidJavaObject>("getContentResolver"))
            {
                AndroidJavaObject bitmap = Texture2DToAndroidBitmap(texture2D);
                return mediaClass.CallStatic<string>("insertImage", contentResolver, bitmap, title, description);
            }
        }
    }

    public static AndroidJavaObject Texture2DToAndroidBitmap(Texture2D texture2D)
    {
        // The texture goes through PNG encoding so that BitmapFactory can decode the whole byte
        // array, from offset 0 to its length, into a Bitmap.
        byte[] encoded = texture2D.EncodeToPNG();
        using(var bf = new AndroidJavaClass("android.graphics.BitmapFactory"))
        {
            return bf.CallStatic<AndroidJavaObject> ("decodeByteArray", encoded, 0, encoded.Length);
        }
    }

    public static AndroidJavaObject Activity
    {
        get
        {
            // The first call on any instance fetches UnityPlayer.currentActivity, and every later
            // call reuses it.
            if (_activity == null)
            {
                var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                _activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            }
            return _activity;
        }
    }

    /// <summary>
    /// Shares an existing audio file at path. Unlike SaveAndShare, it writes and destroys nothing
    /// and starts the intent without a chooser.
    /// </summary>
    IEnumerator ShareTextAudio(string text, string path)
    {
        yield return new WaitForEndOfFrame();

        var intentClass = new AndroidJavaClass("android.content.Intent");
        var intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
        intentObject.Call<AndroidJavaObject>("setType", "audio/*");
        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);

        var uriClass = new AndroidJavaClass("android.net.Uri");
        var fileObject = new AndroidJavaObject("java.io.File", path);
        var uriObject = uriClass.CallStatic<AndroidJavaObject>("fromFile", fileObject);
        bool fileExist = fileObject.Call<bool>("exists");
        Debug.Log("File exist : " + fileExist);
        if (fileExist)
        {
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
        }

        var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intentObject);
    }

    public void OnShareSimpleText(string text)
    {
        if (Application.isEditor)
        {
            Debug.Log("Share with image");
        }
        else
        {
            StartCoroutine(ShareAndroidText(text));
        }
    }

    public void OnShareTextWithImage(string text, string filename)
    {
        if (Application.isEditor)
        {
            Debug.Log("Share with image");
        }
        else
        {
            // Reads the screen at the end of the next frame, once rendering has finished, into a
            // new screen-sized texture, which SaveAndShare destroys once written.
            Observable
                .EveryEndOfFrame().Take(1)
                .SelectMany(_ => Observable.Return(new Texture2D(Screen.width, Screen.height)))
                .Do(t => t.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0))
                .Do(t => t.Apply())
                .Subscribe(t => StartCoroutine(SaveAndShare(text, t, filename)));
        }
    }    
    
    public void OnSaveImage(string path, string filename)
    {
        if (Application.isEditor)
        {
            Debug.Log("Save image");
        }
        else
        {
            // Captures the screen the same way as OnShareTextWithImage but hands the texture to
            // Save, so it goes to the gallery instead of a share target.
            Observable
                .EveryEndOfFrame().Take(1)
                .SelectMany(_ => Observable.Return(new Texture2D(Screen.width, Screen.height)))
                .Do(t => t.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0))
                .Do(t => t.Apply())
                .Subscribe(t => StartCoroutine(Save(path, t, filename)));
        }
    }

    public void OnShareTextWithAudio(string text, string path)
    {
        if (Application.isEditor)
        {
            Debug.Log("Share with audio");
        }
        else
        {
            // The path is not checked here; ShareTextAudio only drops the attachment when the file
            // is missing.
            StartCoroutine(ShareTextAudio(text, path));
        }
    }
}
