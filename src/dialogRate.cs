/*
 * While enabled, the dialog takes input away from the rest of the scene. It turns off Piece touch
 * handling, saves every UICamera's event receiver mask in camera order, and zeroes each mask
 * except mycam's. OnDisable restores the masks in that same order. rate and hide deactivate the
 * object, which runs OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;

public class dialogRate : MonoBehaviour {
    /// <summary>
    /// One entry per camera, in the order of cameras. Cameras without a UICamera store 0.
    /// </summary>
    List<int> list;

    public UICamera mycam;

    void OnEnable()
    {
        Piece.touch_enabled = false;
        //Undo all mouse events
        Debug.Log ("enable");
        list = new List<int> ();

        // This snapshot is kept so OnDisable walks the same cameras. Cameras created later are not
        // touched.
        cameras = Camera.allCameras;

        foreach (Camera cam in cameras) {
            UICamera uic = cam.gameObject.GetComponent<UICamera> ();
            list.Add (uic != null ? (int)uic.eventReceiverMask : 0);
            if (uic == null) {
                continue;
            }
            if (uic == mycam) {
                continue;
            }
            uic.eventReceiverMask = 0;
        }
    }

    void OnDisable()
    {
        Piece.touch_enabled = true;
        //Redo mouse events
        Debug.Log ("disable");
        int i = 0;
        foreach (Camera cam in cameras)
            {
                int mask = list [i++];
                // A destroyed camera still uses up its saved entry, which keeps the later indices
                // aligned.
                if (!cam) {
                    continue;
                }
                UICamera uic = cam.gameObject.GetComponent<UICamera>();
                if(uic == null)
                {
                    continue;
                }
                if (uic == mycam) {
                    continue;
                }
                // OnEnable saved one mask for each camera, so a skipped camera uses up its own.
                uic.eventReceiverMask = mask;
            }
    }

    private void rate()
    {
        Application.OpenURL ("https://play.google.com/store/apps/details?id="+PluginScript.Instance.getPName());
        gameObject.SetActive (false);
    }

    public void hide()
    {
        gameObject.SetActive (false);
    }

	/// <summary>
	/// OnEnable overwrites this array, so anything assigned beforehand is replaced.
	/// </summary>
	public Camera[] cameras;

}
