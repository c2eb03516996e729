// Stand-in for NGUI's Localization: the table of UI texts. It is read from a CSV whose first row
// names the key column and then one column per language, and whose values may be quoted (with ""
// for a quote, and commas or line breaks inside). Until a CSV is handed to LoadCSV, the one in
// Resources ("Localization") is used, if there is one; EngineLoop.Reset goes back to that state.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    public delegate void OnLocalizeNotification();

    /// <summary>
    /// Called after a CSV has been loaded and after every change of language.
    /// </summary>
    public static OnLocalizeNotification onLocalize;

    static bool mLoaded;
    static string[] mLanguages = new string[0];
    static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
    static string mLanguage;
    static int mColumn = -1;

    static Localization()
    {
        // A new start (EngineLoop.Reset) reads the CSV of Resources again, with no language chosen.
        ResetHooks.Add(() =>
        {
            mLoaded = false;
            mLanguage = null;
            mColumn = -1;
        });
    }

    /// <summary>
    /// The language names of the CSV's first row, in their order.
    /// </summary>
    public static string[] knownLanguages
    {
        get
        {
            EnsureLoaded();
            return mLanguages;
        }
    }

    /// <summary>
    /// The current language: the name last set (matched to the CSV's names ignoring case), or the
    /// first known language while none has been set.
    /// </summary>
    public static string language
    {
        get
        {
            EnsureLoaded();
            if (mLanguage == null && mLanguages.Length > 0) return mLanguages[0];
            return mLanguage;
        }
        set
        {
            EnsureLoaded();
            mLanguage = value;
            SelectColumn();
            if (onLocalize != null) onLocalize();
        }
    }

    /// <summary>
    /// Replaces the table with the CSV in bytes (UTF-8), keeps the current language and tells the
    /// listeners.
    /// </summary>
    public static bool LoadCSV(byte[] bytes)
    {
        mLoaded = true;
        if (bytes == null) return false;
        Parse(bytes);
        SelectColumn();
        if (onLocalize != null) onLocalize();
        return true;
    }

    public static bool Exists(string key)
    {
        EnsureLoaded();
        return key != null && mDictionary.ContainsKey(key);
    }

    /// <summary>
    /// The text of key in the current language, or the key itself when there is none.
    /// </summary>
    public static string Get(string key)
    {
        string text;
        return TryGet(key, mColumn, out text) ? text : key;
    }

    /// <summary>
    /// The text of key in the current language, or fallback when there is none.
    /// </summary>
    public static string Get(string key, string fallback)
    {
        string text;
        return TryGet(key, mColumn, out text) ? text : fallback;
    }

    /// <summary>
    /// The text of key in the language named locale, or the key itself when there is none.
    /// </summary>
    public static string GetWithLocale(string key, string locale)
    {
        string text;
        return TryGet(key, IndexOfLanguage(locale), out text) ? text : key;
    }

    static bool TryGet(string key, int column, out string text)
    {
        EnsureLoaded();
        text = null;
        string[] values;
        if (key == null || column < 0 || !mDictionary.TryGetValue(key, out values)) return false;
        if (column >= values.Length || values[column] == null) return false;
        text = values[column];
        return true;
    }

    static void EnsureLoaded()
    {
        if (mLoaded) return;
        mLoaded = true;
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        if (asset != null)
        {
            Parse(asset.bytes);
            SelectColumn();
        }
    }

    static void SelectColumn()
    {
        mColumn = mLanguage != null ? IndexOfLanguage(mLanguage) : (mLanguages.Length > 0 ? 0 : -1);
    }

    static int IndexOfLanguage(string name)
    {
        if (name == null) return -1;
        for (int i = 0; i < mLanguages.Length; ++i)
        {
            if (string.Equals(mLanguages[i], name, StringComparison.OrdinalIgnoreCase)) return i;
        }
        return -1;
    }

    static void Parse(byte[] bytes)
    {
        string text = Encoding.UTF8.GetString(bytes);
        if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
        List<List<string>> rows = ReadRows(text);

        mDictionary = new Dictionary<string, string[]>();
        mLanguages = new string[0];
        if (rows.Count == 0) return;

        List<string> header = rows[0];
        mLanguages = header.GetRange(1, header.Count - 1).ToArray();
        for (int r = 1; r < rows.Count; ++r)
        {
            List<string> row = rows[r];
            if (string.IsNullOrEmpty(row[0])) continue;
            string[] values = new string[mLanguages.Length];
            for (int i = 0; i < values.Length && i + 1 < row.Count; ++i) values[i] = row[i + 1];
            mDictionary[row[0]] = values;
        }
    }

    /// <summary>
    /// The rows of a CSV text, each as its list of fields; empty lines are left out.
    /// </summary>
    static List<List<string>> ReadRows(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        bool rowHasContent = false;
        for (int i = 0; i < text.Length; ++i)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
                else quoted = false;
            }
            else if (c == '"')
            {
                quoted = true;
                rowHasContent = true;
            }
            else if (c == ',')
            {
                row.Add(field.ToString());
                field.Length = 0;
                rowHasContent = true;
            }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
                if (rowHasContent || field.Length > 0)
                {
                    row.Add(field.ToString());
                    rows.Add(row);
                }
                row = new List<string>();
                field.Length = 0;
                rowHasContent = false;
            }
            else
            {
                field.Append(c);
            }
        }
        if (rowHasContent || field.Length > 0)
        {
            row.Add(field.ToString());
            rows.Add(row);
        }
        return rows;
    }
}
