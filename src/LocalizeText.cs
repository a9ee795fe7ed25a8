/*
 * On Russian systems only, replaces the Text's content with text_ru, turning NEWLINE markers into
 * line breaks.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeText : MonoBehaviour
{
    public string text_ru;

    private void Awake()
    {
        if(Application.systemLanguage.ToString() == "Russian")
        {
            GetComponent<Text>().text = text_ru.Replace("NEWLINE", "\n");
        }
    }
}
