/*
 * Modal number picker: while it is enabled, every UICamera but mycam has its event mask cleared,
 * and the masks come back on disable; valeurLbl shows valeurInt. incr and decr step the value by
 * one; ok hides the dialog and hands the value to selector.insert, and no just hides it.
 */
using UnityEngine;
using System.Collections.Generic;

public class dialogScript : MonoBehaviour {

    private List<int> list;
    public UICamera mycam;
    Camera[] cameras;

    public UILabel titre;
    public UILabel valeurLbl;

    public textSelector selector;
    /// <summary>
    /// Not reset in OnEnable, so the picker reopens on the last value chosen.
    /// </summary>
    public int valeurInt=0;
    
    void OnEnable()
    {
        list = new List<int>();
        cameras = Camera.allCameras;
        foreach (Camera c in cameras)
        {
            UICamera uic = c.gameObject.GetComponent<UICamera>();
            // Cameras without a UICamera still get a 0 entry, keeping list aligned with cameras.
            list.Add(uic != null ? (int)uic.eventReceiverMask : 0);
            if (uic != null)
            {
                if (uic != mycam)
                {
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
        // The restore walks the cameras kept by OnEnable, one saved mask each, so a camera
        // enabled, disabled or destroyed meanwhile moves no mask to another.
        foreach (Camera c in cameras)
        {
            int mask = list[index++];
            if (!c) continue;
            UICamera uic = c.gameObject.GetComponent<UICamera>();
            if (uic != null)
            {
                if (uic != mycam)
                {
                    uic.eventReceiverMask = mask;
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
        // Deactivating first runs OnDisable, so the other cameras' masks are back before insert is
        // called.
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
