using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Number picker dialog: it blocks the other cameras, lets the user step a value, and passes it to
/// the selector on ok.
/// </summary>
public class dialogScript : MonoBehaviour {

    private List<int> list;
    public UICamera mycam;

    public UILabel titre;
    public UILabel valeurLbl;

    public textSelector selector;
    public int valeurInt=0;
    
    void OnEnable()
    {
        list = new List<int>();
        foreach (Camera c in Camera.allCameras)
        {
            UICamera uic = c.gameObject.GetComponent<UICamera>();
            if (uic != null)
            {
                if (uic != mycam)
                {
                    list.Add((int)uic.eventReceiverMask);
                    uic.eventReceiverMask = 0;
                }
            }
        }
        if (valeurLbl != null)
        {
            valeurLbl.text = string.Empty + valeurInt;
        }
    }
    void OnDisable()
    {
        int index = 0;
        // The restore lists the cameras again instead of keeping the array from OnEnable, so the
        // masks only line up if the set of cameras is unchanged.
        foreach (Camera c in Camera.allCameras)
        {
            if (!c) return;
            UICamera uic = c.gameObject.GetComponent<UICamera>();
            if (uic != null)
            {
                if (uic != mycam)
                {
                    uic.eventReceiverMask = list[index++];
                }
            }
        }
    }

    public void incr()
    {
        Debug.Log("incr");
        valeurInt++;
        valeurLbl.text = string.Empty + valeurInt;
    }
    public void decr()
    {
        Debug.Log("decr");
        valeurInt--;
        valeurLbl.text = string.Empty + valeurInt;
    }
    public void ok()
    {
        // The dialog closes before the value is inserted; the value is kept for the next time it
        // opens.
        gameObject.SetActive(false);
        selector.insert(valeurInt);
    }
    public void no()
    {
        gameObject.SetActive(false);
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
