/*
 * Looks up UI strings by code in a fixed table; each entry holds its Russian text at index 0 and
 * its English text at index 1. GetString scans the table in order and stops at the first matching
 * code. It returns the Russian text when the system language is Russian and the English text
 * otherwise. An unmatched code comes back unchanged.
 */
using UnityEngine;

public class LanguageController {
    public class Trans {
        public string code;
        public string[] val;
        public Trans(string code, string[] val) {
            this.code = code;
            this.val = val;
        }
    }
    public static Trans[] translations = {
        new Trans("unity_failed", new string[] { "Не удалось загрузить видео. Проверьте соединение с интернетом", "Failed to load the video. Check internet connection" }),
        new Trans("record_failed", new string[] { "Не удалось определить голос", "Unable to determine the voice" }),
        new Trans("video", new string[] { "Открыть новый элемент за просмотр рекламы?", "Open new element for viewing ads?" }),
        new Trans("yes", new string[] { "Да", "Yes" }),
        new Trans("play_now", new string[] { "ИГРАТЬ", "PLAY NOW" }),
        new Trans("more_games", new string[] { "ДРУГИЕ ИГРЫ", "MORE GAMES" }),
        new Trans("share", new string[] { "Напугай врага! В приложении", "Scare the enemy! In app" }),
        new Trans("app_name", new string[] { "Оружие Камера 3D AR Симулятор", "Weapons Camera 3D AR Sim" }),
        new Trans("saved", new string[] { "Сохранено", "Saved" })
    };
    public static string GetString(string s) {
        for (int i = 0; i < translations.Length; i++)
        {
            if (translations[i].code == s) {
                if (Application.systemLanguage == SystemLanguage.Russian)
                    return translations[i].val[0];
                else
                    return translations[i].val[1];
            }
        }
        // Returning the key means an unknown code shows up as its own text instead of failing.
        return s;
    }
}
