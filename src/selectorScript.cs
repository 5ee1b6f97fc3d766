using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Steps through its pictures, passing the cleared ones, and sends the chosen picture (or its
/// index as a string) to target's functionName.
/// </summary>
public class selectorScript : MonoBehaviour
{
    [System.Serializable]
    public class Picture
    {
        public Object picture;
    }

    public List<Picture> pictures;
    public int index;
    public GameObject target;
    public string functionName;
    public bool sendIndex;

    public void onNext()
    {
        step(1);
    }

    public void onPrev()
    {
        step(-1);
    }

    void step(int d)
    {
        do
        {
            index = (index + d + pictures.Count) % pictures.Count;
        } while (pictures[index].picture == null);
        target.SendMessage(functionName, sendIndex ? (object)index.ToString() : pictures[index].picture);
    }
}
