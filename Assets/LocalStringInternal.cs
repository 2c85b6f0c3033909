using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The launcher's own texts: a tab-separated table whose first row names the languages.
/// </summary>
public static class LocalStringInternal
{
    public enum Language
    {
        KOR,
    }

    public static Language CurrentLanguage { get; set; }

    static string[] s_Languages = new string[0];
    static Dictionary<string, string[]> s_Texts = new Dictionary<string, string[]>();

    public static void Init(TextAsset table)
    {
        s_Texts = new Dictionary<string, string[]>();
        // A final newline leaves an empty last line, which the empty-key check below skips.
        string[] lines = table.text.Split('\n');
        // Trimming '\r' keeps CRLF files working; otherwise the last language name would never
        // match.
        s_Languages = lines[0].TrimEnd('\r').Split('\t');
        for (int i = 1; i < lines.Length; i++)
        {
            string[] row = lines[i].TrimEnd('\r').Split('\t');
            if (row[0].Length > 0)
            {
                // A repeated key overwrites the earlier row.
                s_Texts[row[0]] = row;
            }
        }
    }

    public static string GetString(string key)
    {
        int column = Array.IndexOf(s_Languages, CurrentLanguage.ToString());
        string[] row;
        // Column 0 holds the key, and IndexOf gives -1 for an unlisted language; both give an
        // empty string, as does a row with too few cells.
        if (column > 0 && s_Texts.TryGetValue(key, out row) && column < row.Length)
        {
            return row[column];
        }
        return string.Empty;
    }
}
