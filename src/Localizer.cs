using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts in the player's language: keyed ones from the text table (Resources/Localization), and
/// entries that come with the server's news and alerts. English stands in where a language has none.
/// </summary>
public static class Localizer
{
    [Serializable]
    public class Entry
    {
        public string english;
        public string french;
        public string german;
        public string spanish;
    }

    [Serializable]
    private class KeyedEntry : Entry
    {
        public string key;
    }

    [Serializable]
    private class Table
    {
        public KeyedEntry[] entries;
    }

    private static Dictionary<string, Entry> table;

    /// <summary>
    /// A key missing from the table gives the key itself.
    /// </summary>
    public static string String(string key)
    {
        if (table == null)
        {
            table = new Dictionary<string, Entry>();
            foreach (KeyedEntry entry in JsonUtility.FromJson<Table>(Resources.Load<TextAsset>("Localization").text).entries)
            {
                table[entry.key] = entry;
            }
        }
        Entry found;
        return table.TryGetValue(key, out found) ? Translate(found) : key;
    }

    public static string Translate(Entry entry)
    {
        string text;
        switch (Application.systemLanguage)
        {
            case SystemLanguage.French:
                text = entry.french;
                break;
            case SystemLanguage.German:
                text = entry.german;
                break;
            case SystemLanguage.Spanish:
                text = entry.spanish;
                break;
            default:
                text = entry.english;
                break;
        }
        return string.IsNullOrEmpty(text) ? entry.english : text;
    }
}
