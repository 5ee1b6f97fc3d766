// Replaces the NGUI library: tweens (UITweener, TweenScale, TweenPosition), linear over their duration.
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
	public float duration = 1f;
	public string callWhenFinished;
	public GameObject eventReceiver;

	float elapsed;
	bool finished;

	protected abstract void Sample (float f);

	public void Reset () {
		elapsed = 0;
		finished = false;
		Sample (0);
	}

	void OnEnable () {
		if (finished)
			Reset ();
	}

	void Update () {
		elapsed += Time.deltaTime;
		// NGUI's UITweener also offers eased methods and Loop or PingPong styles. This stub plays
		// each tween only once.
		float f = System.Math.Min (1f, elapsed / duration);
		Sample (f);
		if (f < 1)
			return;
		finished = true;
		enabled = false;
		if (!string.IsNullOrEmpty (callWhenFinished))
			(eventReceiver != null ? eventReceiver : gameObject).SendMessage (callWhenFinished, SendMessageOptions.DontRequireReceiver);
	}
}

public class TweenScale : UITweener {
	public Vector3 from, to;

	protected override void Sample (float f) {
		transform.localScale = from + (to - from) * f;
	}
}

public class TweenPosition : UITweener {
	public Vector3 from, to;

	protected override void Sample (float f) {
		transform.localPosition = from + (to - from) * f;
	}

	public static TweenPosition Begin (GameObject go, float duration, Vector3 pos) {
		TweenPosition tp = go.GetComponent<TweenPosition> ();
		if (tp == null)
			tp = go.AddComponent<TweenPosition> ();
		tp.from = go.transform.localPosition;
		tp.to = pos;
		tp.duration = duration;
		tp.Reset ();
		tp.enabled = true;
		return tp;
	}
}
