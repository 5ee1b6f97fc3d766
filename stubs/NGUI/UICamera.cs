// Replaces the NGUI library: UICamera (touch delivery to colliders) and UIButtonMessage.
using UnityEngine;

public class UICamera : MonoBehaviour {
	public LayerMask eventReceiverMask = -1;

	public static Vector2 lastTouchPosition;
	public static int currentTouchID = -1;

	static GameObject pressed;
	static bool dragged;

	public static void RemoveTouch (int id) {
		if (id == currentTouchID)
			pressed = null;
	}

	// The nearest UICamera above t (or on it) decides; it takes touches only with its Camera enabled and a non-zero mask.
	static Camera CameraOf (Transform t) {
		for (; t != null; t = t.parent) {
			UICamera uic = t.GetComponent<UICamera> ();
			if (uic == null)
				continue;
			Camera cam = uic.GetComponent<Camera> ();
			return cam.enabled && (int)uic.eventReceiverMask != 0 ? cam : null;
		}
		return null;
	}

	public static GameObject Raycast (Vector2 screen) {
		GameObject best = null;
		float bestCam = 0, bestZ = 0;
		int bestDepth = 0;
		foreach (GameObject go in Engine.Objects) {
			BoxCollider box = go.GetComponent<BoxCollider> ();
			if (box == null || !box.enabled || !go.activeInHierarchy)
				continue;
			Camera cam = CameraOf (go.transform);
			if (cam == null)
				continue;
			Vector3 p = go.transform.InverseTransformPoint (cam.ScreenToWorldPoint (screen));
			if (!(Mathf.Abs (p.x - box.center.x) <= box.size.x / 2 && Mathf.Abs (p.y - box.center.y) <= box.size.y / 2))
				continue;
			float z = go.transform.position.z;
			UIWidget w = go.GetComponent<UIWidget> ();
			int depth = w != null ? w.depth : 0;
			// Later objects win ties, hence >= on the last key.
			if (best == null || cam.depth > bestCam || cam.depth == bestCam && (z < bestZ || z == bestZ && depth >= bestDepth)) {
				best = go;
				bestCam = cam.depth;
				bestZ = z;
				bestDepth = depth;
			}
		}
		return best;
	}

	/// <summary>
	/// In this stub the host calls Press, Drag and Release. NGUI's UICamera reads touches and the
	/// mouse itself each frame.
	/// </summary>
	public static void Press (Vector2 screen) {
		lastTouchPosition = screen;
		currentTouchID = 0;
		dragged = false;
		pressed = Raycast (screen);
		if (pressed != null)
			pressed.SendMessage ("OnPress", true, SendMessageOptions.DontRequireReceiver);
	}

	public static void Drag (Vector2 delta) {
		lastTouchPosition += delta;
		dragged = true;
		if (pressed != null)
			pressed.SendMessage ("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
	}

	public static void Release () {
		if (pressed != null)
			pressed.SendMessage ("OnPress", false, SendMessageOptions.DontRequireReceiver);
		// Any drag cancels the click here. NGUI still sends a click when the touch moved less than
		// its click threshold.
		if (pressed != null && !dragged)
			pressed.SendMessage ("OnClick", SendMessageOptions.DontRequireReceiver);
		pressed = null;
		currentTouchID = -1;
	}
}

public class UIButtonMessage : MonoBehaviour {
	public GameObject target;
	public string functionName;

	void OnClick () {
		(target != null ? target : gameObject).SendMessage (functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
