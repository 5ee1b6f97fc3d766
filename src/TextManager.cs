using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// translate[key] gives the English text of key, from the "key=value" lines of Resources/Lang/en;
/// a key missing there is its own text.
/// </summary>
public class TextManager
{
    public static readonly TextManager translate = new TextManager();
    Dictionary<string, string> table;

    public string this[string key]
    {
        get
        {
            if (table == null)
            {
                table = new Dictionary<string, string>();
                TextAsset ta = (TextAsset)Resources.Load("Lang/en", typeof(TextAsset));
                foreach (string line in ta.text.Split('\n'))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) table[line.Substring(0, eq)] = line.Substring(eq + 1).TrimEnd('\r');
                }
            }
            string s;
            return table.TryGetValue(key, out s) ? s : key;
        }
    }
}
