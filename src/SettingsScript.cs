using UnityEngine;

/// <summary>
/// A panel that scales in when activated. hide() scales it out and deactivates it once the tween
/// ends; the tween's callWhenFinished is left to the callers, who chain their next step on it.
/// </summary>
public class SettingsScript : MonoBehaviour
{
    public TweenScale tween;
    bool hiding;

    void OnEnable()
    {
        hiding = false;
        tween.callWhenFinished = null;
        tween.eventReceiver = null;
        play(Vector3.zero, Vector3.one);
    }

    void Update()
    {
        if (hiding && !tween.enabled)
        {
            hiding = false;
            gameObject.SetActive(false);
        }
    }

    public void hide()
    {
        hiding = true;
        play(Vector3.one, Vector3.zero);
    }

    public void hideNow()
    {
        gameObject.SetActive(false);
    }

    void play(Vector3 from, Vector3 to)
    {
        tween.from = from;
        tween.to = to;
        tween.Reset();
        tween.enabled = true;
    }
}
