using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the current choice in its label and sends its value to target's functionName, at Start
/// and on each change. texts, when present, are the translation keys shown for the values.
/// </summary>
public class textSelector : MonoBehaviour
{
    public List<string> values;
    public List<string> texts;
    public UILabel label;
    public int index;
    public GameObject target;
    public string functionName;

    void Start()
    {
        select(index);
    }

    public void onNext()
    {
        select((index + 1) % values.Count);
    }

    public void onPrev()
    {
        select((index + values.Count - 1) % values.Count);
    }

    /// <summary>
    /// A new number goes before the first larger numeric value, so numbers stay in order.
    /// </summary>
    public void insert(int v)
    {
        string s = v.ToString();
        int i = values.IndexOf(s);
        if (i < 0)
        {
            i = values.FindIndex(x => int.TryParse(x, out int n) && n > v);
            if (i < 0) i = values.Count;
            values.Insert(i, s);
            if (texts != null && i < texts.Count) texts.Insert(i, s);
        }
        select(i);
    }

    void select(int i)
    {
        index = i;
        label.text = texts != null && i < texts.Count ? TextManager.translate[texts[i]] : values[i];
        target.SendMessage(functionName, values[i]);
    }
}
