// Replaces the NGUI library: widgets (UIWidget, UILabel, UISprite, UISlicedSprite, UITexture) and UIAtlas.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour {
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public int depth;
	public Pivot pivot = Pivot.Center;

	public float alpha {
		get { return color.a; }
		set { color.a = value; }
	}

	/// <summary>
	/// Empty in this stub. NGUI's UIWidget version rounds the widget's position and scale to whole
	/// pixels.
	/// </summary>
	public virtual void MakePixelPerfect () {
	}
}

public class UILabel : UIWidget {
	public string text = "";
}

public class UISprite : UIWidget {
	public UIAtlas atlas;
	public string spriteName;

	public UIAtlas.Sprite GetAtlasSprite () {
		return atlas.GetSprite (spriteName);
	}

	public override void MakePixelPerfect () {
		UIAtlas.Sprite s = GetAtlasSprite ();
		if (s != null)
			transform.localScale = new Vector3 (s.outer.width, s.outer.height, transform.localScale.z);
	}
}

public class UISlicedSprite : UISprite {
}

public class UITexture : UIWidget {
	public Texture mainTexture;

	public override void MakePixelPerfect () {
		transform.localScale = new Vector3 (mainTexture.width, mainTexture.height, transform.localScale.z);
	}
}

public class UIAtlas : MonoBehaviour {
	public class Sprite {
		public string name;
		public Rect outer;
		public Rect inner;
	}

	List<Sprite> sprites = new List<Sprite> ();
	UIAtlas mReplacement;

	// An atlas never replaces itself: setting it to itself clears the replacement.
	public UIAtlas replacement {
		get { return mReplacement; }
		set { mReplacement = value != this ? value : null; }
	}

	public List<Sprite> spriteList {
		get { return mReplacement != null ? mReplacement.spriteList : sprites; }
		set { if (mReplacement != null) mReplacement.spriteList = value; else sprites = value; }
	}

	public Sprite GetSprite (string name) {
		return spriteList.Find (s => s.name == name);
	}
}
