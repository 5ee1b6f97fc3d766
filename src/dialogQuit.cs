using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Quit or leave-game dialog; the quit flag picks between closing the app and going back home.
/// </summary>
public class dialogQuit : MonoBehaviour {

    private List<int> list;
    public bool quit;

    public UICamera mycam;
    public Camera[] cameras;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnEnable()
    {
        Piece.touch_enabled = false;
        Debug.Log("enable");

        list = new List<int>();
        cameras = Camera.allCameras;
        foreach (Camera c in cameras)
        {
            UICamera uic = c.gameObject.GetComponent<UICamera>();
            // One mask is stored for each camera of the captured array, which OnDisable walks
            // again.
            list.Add(uic != null ? (int)uic.eventReceiverMask : 0);
            if (uic != null)
            {
                if (uic != mycam)
                {
                    uic.eventReceiverMask = 0;
                }
            }
        }
    }

    void OnDisable()
    {
        Piece.touch_enabled = true;
        int index = 0;
        foreach (Camera c in cameras)
        {
            int mask = list[index++];
            // A destroyed camera is passed over; the cameras after it still get their masks.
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

    public void onCancel()
    {
        gameObject.SetActive(false);
    }

    public void onHome()
    {
        if (quit)
        {
            Application.Quit();
        }
        else
        {
            // Leaving for home drops the saved game, so no resume is offered later.
            PlayerPrefs.SetInt("last_game", 0);
            if (GetComponent<AdsShower>() != null) GetComponent<AdsShower>().skip = true;
            LoadSceneScript.LoadLevel("home");
        }
    }
}
