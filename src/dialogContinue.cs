using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Modal dialog: while enabled, every other UICamera stops receiving events and piece touches are
/// off, so only this dialog answers input.
/// </summary>
public class dialogContinue : MonoBehaviour {

    private List<int> list;
    public UICamera mycam;
    public Camera[] cameras;

    public UITweener tw;

    // Use this for initialization
    void Start () {
        // A stored zero means there is no game to resume, so the dialog hides itself at once.
        if (PlayerPrefs.GetInt("last_game") == 0) {
            hide_continue_last_game_aux();
        } 
    }

    // Update is called once per frame
    void Update () {
	
	}

    void OnEnable()
    {
        Piece.touch_enabled = false;

        list = new List<int>();
        cameras = Camera.allCameras;
        foreach (Camera c in cameras)
        {
            UICamera uic = c.gameObject.GetComponent<UICamera>();
            // One mask is saved for each camera of the array, so OnDisable pairs them by position
            // even past a camera destroyed in between.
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
            // Cameras destroyed since OnEnable are skipped, their saved mask with them.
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

    void continue_last_game()
    {
        LoadSceneScript.LoadLevel("ingame");
    }

    public void hide_continue_last_game()
    {
        // The flag is cleared before the tween starts, so the dialog stays away on the next Start.
        PlayerPrefs.SetInt("last_game", 0);
        PlayerPrefs.Save();
        tw.enabled = true;
    }
    public void hide_continue_last_game_aux()
    {
        gameObject.SetActive(false);
    }
}
