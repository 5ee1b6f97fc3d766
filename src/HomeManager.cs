/*
 * Drives the home menu: UI callbacks write game options into static fields of ChessRules,
 * PlayerScript, StatPart and LoadingScript, and every scene change goes through
 * LoadSceneScript.LoadLevel. Choosing a mode records twoPlayers, then opens that mode's settings
 * panel directly or first shows the whatToDo dialog when saved games exist. Some panel hides
 * continue by naming a method of this object in the tween's callWhenFinished. Escape, polled in
 * Update, closes the first open panel in onBackButton's chain, one panel per press.
 */
using System;
using AndroidPlugin;
using UnityEngine;

public class HomeManager : MonoBehaviour {

    public GameObject whatToDo;
    public UILabel titleWhatToDo;
    public SettingsScript settingsOnePlayer;
    public SettingsScript settingsTwoPlayers;
    public SettingsHome settingsHome;
    public SettingsHome settingsSoundAbout;
    /// <summary>
    /// Set by SetOnePlayer and SetTwoPlayers; GotoInGame2 reads it to pick the settings panel, and
    /// onPlay reads it to clear both AI flags.
    /// </summary>
    bool twoPlayers;
    public dialogPlayServices playServices;
    public dialogContinue continuer;
    public GameObject aboutGameObject;
    public bool mmusiaIsOpen;
    public GameObject back;
    /// <summary>
    /// Counts frames in Update; only the first frame, when n is 1, sends the tracking call and
    /// shows the promo.
    /// </summary>
    int n;

    void Start()
    {
        // The flag is set after the first attempt whether or not sign-in succeeds, so automatic
        // sign-in is tried at most once per stored preferences; Amazon builds skip the attempt and
        // leave the flag unset.
        if (!Core.IsAmazon() && PlayerPrefs.GetInt("DontSignInAuto") != 1)
        {
            if (!GameServices.isSignedIn())
            {
                GameServices.signIn();
            }
            PlayerPrefs.SetInt("DontSignInAuto", 1);
        }
    }

    public void OnClickGameCenter()
    {
        if (PluginScript.Instance != null)
            PluginScript.Instance.showLeaderboardAchievements();
    }

    public void onPrivacPolicies()
    {
        Application.OpenURL("http://www.chessgame.example/privacypolicy/");
    }

    public void OnClickSettings()
    {
        settingsSoundAbout.gameObject.SetActive(true);
    }
    public void OnClickPlayServices()
    {
        playServices.gameObject.SetActive(true);
    }

    public void SetOnePlayer()
    {
        twoPlayers = false;
        // With a zero count the choice dialog is skipped and the one-player settings panel opens
        // directly.
        if (SavedGame.nai() == 0)
        {
            GotoInGame2();
        }
        else
        {
            whatToDo.gameObject.SetActive(true);
            titleWhatToDo.text = "One Player";
            // LoadingScript reads this static to list only the games of this mode.
            LoadingScript.twoPlayers = false;
            settingsHome.loadGame.SetActive(SavedGame.nai() != 0);
        }
    }

    public void SetTwoPlayers()
    {
        twoPlayers = true;
        if (SavedGame.npvp() == 0)
        {
            GotoInGame2();
        }
        else
        {
            whatToDo.gameObject.SetActive(true);
            titleWhatToDo.text = "Two Players";
            LoadingScript.twoPlayers = true;
            settingsHome.loadGame.SetActive(SavedGame.npvp() != 0);
        }
    }

    public void GotoInGame()
    {
        settingsHome.hide();
        // The hide animation runs first; when it finishes, the tween calls GotoInGame2 on this
        // object by name, so the string must match that method.
        settingsHome.tween.callWhenFinished = "GotoInGame2";
        settingsHome.tween.eventReceiver = gameObject;
    }

    public void GotoInGame2()
    {
        if (twoPlayers)
            settingsTwoPlayers.gameObject.SetActive(true);
        else
        {
            settingsOnePlayer.gameObject.SetActive(true);
        }
    }

    public void onChangeDifficulty(System.Object o)
    {
        String s = (String)o;
        // The UI passes the value as a string, so a non-numeric value throws here and neither
        // static is updated.
        int v = Int32.Parse(s);
        StatPart.difficulty = v;
        ChessRules.difficulty = v;
    }

    public void OnChangePlayAs(System.Object o)
    {
        String s = (String)o;

        // 0 makes the AI play black and 1 makes it play white. 2 picks at random, because the int
        // overload of Random.Range excludes its maximum and returns 0 or 1. Any other value leaves
        // both flags unchanged.
        switch (int.Parse(s))
        {
            case 0:
                ChessRules.AIPlayBlack = true;
                ChessRules.AIPlayWhite = false;
                break;
            case 1:
                ChessRules.AIPlayBlack = false;
                ChessRules.AIPlayWhite = true;
                break;
            case 2:
                bool aswhite = UnityEngine.Random.Range(0, 2) == 1;
                ChessRules.AIPlayBlack = aswhite;
                ChessRules.AIPlayWhite = !aswhite;
                break;
        }
    }

    public void onChangeGameTimer(System.Object o)
    {
        String s = (String)o;
        Debug.Log("Change Timer ! " + o);
        // Off is stored as -1; otherwise the value is minutes converted to seconds, so "5" gives
        // 300.
        if (s.Equals("Off"))
        {
            PlayerScript.initialTime = -1;
            return;
        }
        int mv = Int32.Parse(s);
        PlayerScript.initialTime = mv * 60;
    }

    public void OnChangeTimerMoves(System.Object o)
    {
        String s = (String)o;
        // Off is stored as -1; any other value is stored unscaled, so "3" gives 3.
        if (s.Equals("Off"))
        {
            PlayerScript.timeAddon = -1;
            return;
        }
        int mv = Int32.Parse(s);
        PlayerScript.timeAddon = mv;
    }

    public void onPlay()
    {
        // Two-player mode overrides whatever OnChangePlayAs set, so the AI plays neither side.
        if (twoPlayers)
        {
            ChessRules.AIPlayBlack = false;
            ChessRules.AIPlayWhite = false;
        }
        LoadSceneScript.LoadLevel("ingame");
    }


    public void onBackButton()
    {
        if ((settingsOnePlayer.tween.enabled && settingsOnePlayer.gameObject.activeSelf) ||
            (settingsTwoPlayers.tween.enabled && settingsTwoPlayers.gameObject.activeSelf) ||
            (settingsHome.tween.enabled && settingsHome.gameObject.activeSelf))
        {
            /* Do not quit when tweening : This cause some weird bug */
            Debug.Log("various tweens enabled " + settingsOnePlayer.tween.enabled + " " + settingsTwoPlayers.tween.enabled + " " + settingsHome.tween.enabled);
            return;
        }
        if (continuer.enabled && continuer.gameObject.activeSelf)
        {
            Debug.Log("continuer enabled");
            continuer.hide_continue_last_game();
        }
        else if (aboutGameObject.gameObject.activeSelf)
        {
            aboutGameObject.GetComponent<SettingsScript>().hide();
        }
        else if (settingsOnePlayer.gameObject.activeSelf)
        {
            Debug.Log("Settings 1 hide");
            settingsOnePlayer.hide();
            // When the hide finishes, the tween calls SetOnePlayer, which runs one-player mode
            // selection again.
            settingsOnePlayer.tween.callWhenFinished = "SetOnePlayer";
            settingsOnePlayer.tween.eventReceiver = gameObject;
        }
        else if (settingsTwoPlayers.gameObject.activeSelf)
        {
            Debug.Log("Settings 2 hide");
            settingsTwoPlayers.hide();
            settingsTwoPlayers.tween.callWhenFinished = "SetTwoPlayers";
            settingsTwoPlayers.tween.eventReceiver = gameObject;
        }
        else if (settingsHome.gameObject.activeSelf)
        {
            settingsHome.hide();
            Debug.Log("Settings home hide");
        }
        else if (settingsSoundAbout.gameObject.activeSelf)
        {
            settingsSoundAbout.hide();
            Debug.Log("Settings About hide");
        }
        else if (playServices.gameObject.activeSelf)
        {
            playServices.hide();
        }
        else if (back.gameObject.activeSelf)
        {
            // With nothing else open, Escape toggles the back dialog: one press shows it and the
            // next hides it.
            back.gameObject.SetActive(false);
        }
        else
        {
            back.gameObject.SetActive(true);
            Debug.Log("Show dialog");
        }

    }

    public void onAbout()
    {
        aboutGameObject.SetActive(true);
    }

    public void onClickStats()
    {
        LoadSceneScript.LoadLevel("stats");
    }

    public void appofday()
    {
        Debug.Log("APPOFDAY Clicked");
        AppOfTheDayU5.Instance.Clicked();
    }

    public void facebook()
    {
        Common.achievement("com.renrivan.game.Chess.Facebook");
        PluginScript.Instance.showFacebook("FACEBOOK_PAGE_ID");
    }

    public void share()
    {
        String title = TextManager.translate["Chess"];
        String shareText = TextManager.translate["I love playing %1$s! I highly recommend you download it: %2$s"];
        // The link and then the title go into the positional placeholders by plain string
        // replacement, here and in the share title and subject.
        shareText = shareText.Replace("%2$s", "http://goo.gl/EJ4nh");
        shareText = shareText.Replace("%1$s", title);
        Debug.Log(shareText);

        PluginScript.Instance.share(shareText, TextManager.translate["share_title"].Replace("%1$s", title), TextManager.translate["share_subject"].Replace("%1$s", title), "http://goo.gl/EJ4nh");
        Common.achievement("com.renrivan.game.Chess.Share");
    }

    void OnShowSaved()
    {
        LoadSceneScript.LoadLevel("sceneLoadGame");
    }

    void MMUSIAListOpen()
    {
        // Update skips the Escape handling while this flag is set, so the back chain does not run
        // while the list is open.
        mmusiaIsOpen = true;
    }

    void MMUSIAListClose()
    {
        mmusiaIsOpen = false;
    }

    void Update()
    {
        n++;
        if (n == 1)
        {
            Common.track("/Home");
            PluginScript.Instance.showPromo();
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (mmusiaIsOpen) return;
            onBackButton();
        }
    }

    public void OnSound(GameObject g)
    {
        // The checkbox either mutes or restores full volume, and NGUI's sound volume is kept equal
        // to it.
        AudioListener.volume = g.GetComponent<UICheckbox>().isChecked ? 1 : 0;
        NGUITools.soundVolume = AudioListener.volume;

        Debug.Log("AudioListener.volume = " + AudioListener.volume);
    }
}
