using UnityEngine;

/// <summary>
/// Android helpers called from the game's scripts.
/// </summary>
public class AndroidExtras : MonoBehaviour
{
    public void showToast(string text)
    {
        using (var toastClass = new AndroidJavaClass("android.widget.Toast"))
        {
            // 0 is Toast.LENGTH_SHORT.
            toastClass.CallStatic<AndroidJavaObject>("makeText", Share.Activity, text, 0).Call("show");
        }
    }
}
