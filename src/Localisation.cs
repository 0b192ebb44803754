using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Translates UI strings with a table: CSV text, a header row "key,&lt;Language&gt;,...", then one
/// row per string, its source text first. Keys match in LocConvert form, so case, spaces and
/// quotes don't matter. The chosen language is kept in PlayerPrefs.
/// </summary>
public class Localisation : MonoSingleton<Localisation>
{
    const string LanguageKey = "S_Language";

    [SerializeField] private TextAsset table;

    Dictionary<string, string>[] strings;

    public Language CurrentLanguage
    {
        get { return (Language)PlayerPrefs.GetInt(LanguageKey, (int)Language.English); }
        private set { PlayerPrefs.SetInt(LanguageKey, (int)value); }
    }

    /// <summary>
    /// The text in the current language, or the text itself when the table has no entry for it.
    /// The context (screen or category name) is only there for the translators.
    /// </summary>
    public string GetLocalisedString(string text, string context)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        if (strings == null)
            Load();
        string result;
        if (strings[(int)CurrentLanguage].TryGetValue(text.LocConvert(), out result) && result.Length > 0)
            return result;
        return text;
    }

    public void CycleLanguage()
    {
        Step(1);
    }

    public void CycleBackLanguage()
    {
        Step(-1);
    }

    void Step(int direction)
    {
        int count = Enum.GetValues(typeof(Language)).Length;
        CurrentLanguage = (Language)(((int)CurrentLanguage + direction + count) % count);
    }

    void Load()
    {
        int count = Enum.GetValues(typeof(Language)).Length;
        strings = new Dictionary<string, string>[count];
        for (int i = 0; i < count; i++)
            strings[i] = new Dictionary<string, string>();
        if (!table)
            return;

        string[] lines = table.text.Split('\n');
        List<string> header = SplitRow(lines[0]);
        for (int l = 1; l < lines.Length; l++)
        {
            List<string> row = SplitRow(lines[l]);
            if (row[0].Length == 0)
                continue;
            string key = row[0].LocConvert();
            for (int c = 1; c < header.Count && c < row.Count; c++)
            {
                Language language;
                if (Enum.TryParse(header[c], out language))
                    strings[(int)language][key] = row[c];
            }
        }
    }

    /// <summary>
    /// Splits a CSV row; a cell in double quotes may hold commas, and "" inside it is a quote.
    /// </summary>
    static List<string> SplitRow(string line)
    {
        var cells = new List<string>();
        var cell = new StringBuilder();
        bool quoted = false;
        line = line.TrimEnd('\r');
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (c == '"')
            {
                if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                    cell.Append(line[++i]);
                else
                    quoted = !quoted;
            }
            else if (c == ',' && !quoted)
            {
                cells.Add(cell.ToString());
                cell.Length = 0;
            }
            else
                cell.Append(c);
        }
        cells.Add(cell.ToString());
        return cells;
    }
}
