/*
 * Reads string values by key through the static Java method getVar of com.nv.mylibrary.Clazz,
 * passing the current activity; init must run before getPreferences.
 */
using UnityEngine;

public class VSharedPreferences : MonoBehaviour
{
	private AndroidJavaObject activity;
	private AndroidJavaClass clazz;
    
    public void init()
    {
	    AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
	    activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
	    clazz = new AndroidJavaClass("com.nv.mylibrary.Clazz");
    }
    
    public string getPreferences(string key)
    {
        return clazz.CallStatic<string>("getVar", activity, key);
    }

}
