/*
 * Every half second, tints this object's widget light green while game services report signed in,
 * white otherwise, keeping its alpha.
 */
using UnityEngine;

public class playservicesStatusColor : MonoBehaviour {

    private float lt = 0;
    void Update()
    {
        if (Time.time - lt > 0.5f)
        {
            lt = Time.time;
            UIWidget w = GetComponent<UIWidget>();
            w.color = AndroidPlugin.GameServices.isSignedIn() ? new Color(0x9D / 255.0f, 0xFF / 255.0f, 0x89 / 255.0f, w.alpha) : new Color(1, 1, 1, w.alpha);
        }
    }	
}
