/*
 * Builds the saved-game list one entry per frame: each Update instantiates the template for the
 * next saved slot, and only entries whose pvp matches the static twoPlayers are shown and stacked
 * downward. Deleting starts with OnErase, which opens the confirm panel and moves touch input to
 * its camera. OnDelete or OnCancelDelete then closes it and lets Update restore the list camera.
 * OnLoadGame and OnDelete act on the entry held in ReplayScript.exActif.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadingScript : MonoBehaviour
{
    public GameObject barre;
    public GameObject loadGameModele;
    public GameObject loadGameParent;
    public UICamera cameraLoadGame;
    Vector3 exV;
    int len;
    int i;
    bool fst = true;
    List<ReplayScript> listReplay;
    ReplayScript exloadgame;
    public static bool twoPlayers;
    public bool toActiveTouch;
    public UIScrollBar scrollBar;
    public UIDraggablePanel dragPannel;
    public GameObject delgame;
    public UICamera thisCam;
    public UICamera delCam;
    public int delCamMasq;
    public int thisCamMasq;

    void Start()
    {
        delCamMasq = delCam.eventReceiverMask;
        delCam.eventReceiverMask = 0;
        // Starts at -1 because Update increments before building, so the first frame builds slot
        // 0.
        i = -1;
        exV = Vector3.zero;
        len = SavedGame.globalUid();
        listReplay = new List<ReplayScript>(len);
        delgame.SetActive(false);
    }
    void Update()
    {
        // Clamping starts only once i passes twice the slot count: with 3 slots, built at i 0 to
        // 2, it starts at i = 7.
        if (i > len * 2)
        {
            if (scrollBar.scrollValue < 0.001)
            {
                scrollBar.scrollValue = 0;
                dragPannel.RestrictWithinBounds(true);
            }
            else if (scrollBar.scrollValue > 0.999)
            {
                scrollBar.scrollValue = 1;
                dragPannel.RestrictWithinBounds(true);
            }
        }
        if (Input.GetKey(KeyCode.Escape))
        {
            LoadSceneScript.LoadLevel("home");
        }
        i++;
        if (i < len)
        {
            GameObject c = GameObject.Instantiate(loadGameModele) as GameObject;
            c.transform.parent = loadGameParent.transform;
            c.transform.localScale = Vector3.one;
            c.transform.localPosition = exV + Vector3.left * c.transform.localPosition.x;
            ReplayScript lgS = c.GetComponent<ReplayScript>();
            lgS.setCameras(cameraLoadGame);
            lgS.index = i;
            lgS.loadingScript = this;
            lgS.computeMoves(new SavedGame(i));
            listReplay.Add(lgS);
            // Hidden entries don't advance exV, so visible ones stack without gaps; with
            // backgrounds 100 high they sit at y 0, -100 and -200.
            lgS.gameObject.SetActive(lgS.game.pvp == twoPlayers);
            if (lgS.game.pvp == twoPlayers)
            {
                exV -= new Vector3(0, lgS.background.transform.localScale.y, 0);
                // fst marks only the first visible entry, and the previous visible entry loses
                // last, so only the newest one keeps it.
                lgS.first = fst;
                if (exloadgame != null)
                {
                    exloadgame.last = false;
                }
                exloadgame = lgS;
                lgS.last = true;
                fst = false;
            }
        }
        if (toActiveTouch)
        {
            // Runs every frame while the flag is set and restores the mask saved by OnErase.
            thisCam.eventReceiverMask = thisCamMasq;
        }
    }


    public void OnCancelDelete()
    {
        delgame.SetActive(false);
        toActiveTouch = true;
        delCam.eventReceiverMask = 0;
        barre.SetActive(false);
    }
    public void OnDelete()
    {
        if (ReplayScript.exActif != null)
        {
            Debug.Log("OnDelete");
            ReplayScript.exActif.transform.parent = null;
            ReplayScript.exActif.gameObject.SetActive(false);
            SavedGame.delete(ReplayScript.exActif);
            // RemoveAt relies on each entry's index equalling its list position, which the loop
            // below restores after the removal.
            listReplay.RemoveAt(ReplayScript.exActif.index);
            // The later slots moved down one, so an entry still to be built comes from one slot lower.
            len--;
            i--;
            // The remaining entries are laid out again from y 0, keeping their x and z, and
            // renumbered in list order.
            exV = Vector3.zero;
            int index = 0;
            foreach (ReplayScript lgS in listReplay)
            {
                lgS.gameObject.transform.localPosition = new Vector3(lgS.gameObject.transform.localPosition.x, exV.y, lgS.gameObject.transform.localPosition.z);
                lgS.gameObject.SetActive(lgS.game.pvp == twoPlayers);
                lgS.index = index;
                index++;
                if (lgS.game.pvp == twoPlayers)
                {
                    exV -= new Vector3(0, lgS.background.transform.localScale.y, 0);
                }
            }
            Destroy(ReplayScript.exActif.gameObject);
            ReplayScript.exActif = null;
        }
        // Runs whether or not an entry was selected: it closes the panel and hands touch input
        // back to the list.
        barre.SetActive(false);
        delgame.SetActive(false);
        toActiveTouch = true;
        delCam.eventReceiverMask = 0;
    }

    public void OnLoadGame()
    {
        if (ReplayScript.exActif != null)
        {
            ChessRules.savedGame = ReplayScript.exActif.game;
            LoadSceneScript.LoadLevel("ingame");
        }
    }

    public void gotoHome()
    {
        LoadSceneScript.LoadLevel("home");
    }

    public void OnErase()
    {
        delgame.SetActive(true);
        toActiveTouch = false;
        delCam.eventReceiverMask = delCamMasq;
        // The list camera's mask is saved and zeroed, so the list ignores touches until cancel or
        // delete sets toActiveTouch.
        thisCamMasq = thisCam.eventReceiverMask;
        thisCam.eventReceiverMask = 0;
    }




}
