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
            if (uic != null)
            {
                if (uic != mycam)
                {
                    // The old masks are saved in camera order; OnDisable restores them by walking
                    // the same array in the same order.
                    list.Add((int)uic.eventReceiverMask);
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
            // Cameras destroyed since OnEnable are skipped here without using up a saved mask.
            if (!c) continue;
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
