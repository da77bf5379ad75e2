/*
 * Static translation table for UI text. A JSON file in StreamingAssets/lang, "cn" by default,
 * fills a key-to-translation map. Traslate swaps each Text whose content is a key for its
 * translation and records the reverse pair. The next call can then turn those Texts back into keys
 * first, so a language change re-translates them.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine.UI;

public class LanguageHelper
{
    static string lgFileName = "cn";
    static LanguageList aLgTranslationList = new LanguageList(); 
    static IDictionary<string, string> translations = new Dictionary<string, string>();
    static IDictionary<string, string> inverseTranslations = new Dictionary<string, string>();

    public static void LoadLanguageTranslation(string aLgFileName)
    {
        lgFileName = aLgFileName;
        // inverseTranslations is left intact, so Texts still showing the old language can be
        // mapped back to their keys.
        aLgTranslationList.translations.Clear();
        translations.Clear();
        ReadTranslationFromJson();
    }

    static void ReadTranslationFromJson()
    {
        if (!string.IsNullOrEmpty(lgFileName))
        {
            string filePath = Path.Combine(Application.streamingAssetsPath, "lang");
            filePath = Path.Combine(filePath, lgFileName + ".json");

            string fileStr = string.Empty;

            // Files inside the Android package cannot be read with File, so the request is
            // busy-waited on the calling thread.
            if (Application.platform == RuntimePlatform.Android)
            {
                WWW w = new WWW(filePath);
                while (!w.isDone) { }
                fileStr = w.text;
            }
            else if (File.Exists(filePath))
            {     
                fileStr = File.ReadAllText(filePath);
            }

            // A missing or empty file leaves the map empty, so Traslate returns texts unchanged.
            if (fileStr != string.Empty)
            {
                JsonUtility.FromJsonOverwrite(fileStr, aLgTranslationList);
                foreach (var item in aLgTranslationList.translations)
                {
                    // On duplicate keys the first entry wins.
                    if (!translations.ContainsKey(item.key))
                    {
                        translations.Add(item.key, item.traslation);
                    }
                }
            }
        }
    }

    public static void Traslate(Text[] scenesText)
    {
        RestoreInitTranslationTags(scenesText);

        for (int i = 0; i < scenesText.Length; i++)
        {
            if (translations.ContainsKey(scenesText[i].text))
            {
                string key = scenesText[i].text;
                string traslatedText = Traslate(scenesText[i].text);
                scenesText[i].text = traslatedText;
                // If two keys share a translation, the first key seen keeps the reverse entry.
                if (!inverseTranslations.ContainsKey(traslatedText))
                {
                    inverseTranslations.Add(traslatedText, key);
                }
            }
        }        
    }

    public static string Traslate(string text)
    {
        return translations.ContainsKey(text)
            ? translations[text]
            : text;
    }

    static void RestoreInitTranslationTags(Text[] scenesText)
    {
        for (int i = 0; i < scenesText.Length; i++)
        {
            if (inverseTranslations.ContainsKey(scenesText[i].text))
            {
                scenesText[i].text = inverseTranslations[scenesText[i].text];
            }
        }

        // Clearing here means only Texts from the latest Traslate call can be restored later.
        inverseTranslations.Clear();
    }
}
