/*
 * Play-services menu that stays modal while it is active. Enabling it grows the panel from zero
 * scale, clears the event masks of every other UICamera and turns off piece touches; disabling it
 * puts both back. While open, it checks the sign-in state twice a second to gray the achievements
 * and leaderboards labels and swap the connect/disconnect caption. The buttons toggle sign-in, or
 * open the service screens only when signed in. Closing goes through hide, whose shrink tween ends
 * in hide_aux, which deactivates the object and so runs OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;

public class dialogPlayServices : MonoBehaviour {

    private List<int> list;
    public UICamera mycam;
    public Camera[] cameras;
    public UILabel connection;
    public UILabel leaderboards;
    public UILabel achievments;

    public Color gray;

    public TranslatedString connect;
    public TranslatedString disconnect;

    /// <summary>
    /// Time of the last check; starting at 0, the first check runs once the game clock passes half
    /// a second.
    /// </summary>
    private float lt = 0;


    public TweenScale tw;
    void Update ()
    {
        if (Time.time - lt > 0.5f)
        {
            lt = Time.time;
            bool connected = AndroidPlugin.GameServices.isSignedIn();
            achievments.color = connected ? Color.white : gray;
            leaderboards.color = connected ? Color.white : gray;
            connection.text = connected ? disconnect.str : connect.str;
        }
    }

    void OnSignInSignOut()
    {
        if (AndroidPlugin.GameServices.isSignedIn())
        {
            AndroidPlugin.GameServices.signOut();
        }
        else
        {
            AndroidPlugin.GameServices.signIn();
        }
    }

    void OnAchievments()
    {

        if (AndroidPlugin.GameServices.isSignedIn())
        {

            AndroidPlugin.GameServices.Achievements.show();
        }
    }

    void OnLeaderboards()
    {
        if (AndroidPlugin.GameServices.isSignedIn())
        {
            AndroidPlugin.GameServices.Leaderboards.showAll();
        }
    }

    void OnEnable()
    {
        // The tween calls finishedLoading by name when the grow ends, so the labels are resized at
        // full scale.
        tw.callWhenFinished = "finishedLoading";
        tw.from = Vector3.zero;
        tw.to = Vector3.one;
        tw.Reset();
        tw.enabled = true;

        Piece.touch_enabled = false;

        list = new List<int>();
        cameras = Camera.allCameras;
        foreach (Camera c in cameras)
        {
            UICamera uic = c.gameObject.GetComponent<UICamera>();
            // A mask is saved for each camera, 0 when it has no UICamera, so OnDisable can pair
            // them by position.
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

    void finishedLoading()
    {
        achievments.GetComponent<TextScale>().resize();
        leaderboards.GetComponent<TextScale>().resize();
        connection.GetComponent<TextScale>().resize();
    }

    void OnDisable()
    {
        Debug.Log("disabled");
        Piece.touch_enabled = true;

        int index = 0;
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

    void continue_last_game()
    {
        LoadSceneScript.LoadLevel("ingame");
    }

    public void hide()
    {
        tw.Reset();
        tw.callWhenFinished = "hide_aux";
        tw.from = Vector3.one;
        tw.to = Vector3.zero;
        tw.enabled = true;
    }

    public void hide_aux()
    {
        Debug.Log("aux");
        gameObject.SetActive(false);
    }
}
