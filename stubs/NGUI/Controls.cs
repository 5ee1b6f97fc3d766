// Replaces the NGUI library: UICheckbox, UIScrollBar, UIDraggablePanel, UIAnchor, UIStretch and NGUITools (nothing is drawn, so nothing is laid out).
using UnityEngine;

public class UICheckbox : MonoBehaviour {
	public bool isChecked = true;

	void OnClick () {
		isChecked = !isChecked;
	}
}

public class UIScrollBar : MonoBehaviour {
	public float scrollValue;
}

public class UIDraggablePanel : MonoBehaviour {
	public bool RestrictWithinBounds (bool instant) {
		return false;
	}
}

public class UIAnchor : MonoBehaviour {
	public Camera uiCamera;
	public UIWidget widgetContainer;
	public bool dontMoveX;
}

public class UIStretch : MonoBehaviour {
	public Camera uiCamera;
	public Vector2 relativeSize = new Vector2 (1, 1);
	public Vector2 initialSize = new Vector2 (1, 1);

	public void Update () {
	}
}

public static class NGUITools {
	public static float soundVolume = 1f;
}
