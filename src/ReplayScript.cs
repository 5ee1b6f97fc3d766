/*
 * Shows one saved game in a list of replays: its date, AI level and a board thumbnail, plus a
 * highlight when the entry is selected. exActif, shared by all entries, holds the selected one.
 * Selecting another entry clears the previous highlight, and selecting the same entry again
 * toggles it off; loadingScript.barre is shown only while an entry is selected. computeMoves fills
 * the labels and queues the game, then Update waits 15 frames and builds the thumbnail one square
 * per frame.
 */
using UnityEngine;

public class ReplayScript : MonoBehaviour {
	
	public UILabel date;
	public LoadingScript loadingScript;
	public GameObject background;
	public static ReplayScript exActif;
	public int index;
	public UILabel difficulty;
	public UITexture ChessBoard;

	public bool first = false;
	public bool last = false;
	int x, y;
	
	SavedGame toCompute;
	
	void Start () {

	}
	
	public void unselect () {
		background.GetComponent<UISlicedSprite>().color = new Color(1,1,1,1);
	}

	public void select_ () {
		background.GetComponent<UISlicedSprite>().color = new Color(1.0f,0.73333335f,0,1);
	}

	public void selectMe () {
		if (exActif == this) {
			unselect();
			exActif = null;
			if (loadingScript != null && loadingScript.barre != null)
				loadingScript.barre.SetActive(false);
			return;
		}
		if (exActif != null)
			exActif.unselect ();
		select_();
		exActif = this;
		if (loadingScript != null && loadingScript.barre != null)
			loadingScript.barre.SetActive(true);
	}
	
	public SavedGame game;
	
	int n;
	public GameObject piecePrefab;
	public GameObject texture;

	public void setCameras (UICamera cam) {
		var anchors = GetComponentsInChildren<UIAnchor>();
		foreach (var anchor in anchors) {
			anchor.uiCamera = cam.GetComponent<Camera>();
		}
		var stretches = GetComponentsInChildren<UIStretch>();
		foreach (var stretch in stretches) {
			stretch.uiCamera = cam.GetComponent<Camera>();
		}
		var textScales = GetComponentsInChildren<TextScale>();
		foreach (var textScale in textScales) {
			textScale.camera = cam.GetComponent<Camera>();
		}
	}

	void Update () {
		if(n == 5)
		{
			this.gameObject.GetComponent<UIAnchor>().enabled = false;
			this.texture.gameObject.GetComponent<UIAnchor>().enabled = false;
		}
		++n;
		if (n < 15)
			return;

		if (background == null)
			return;
		
		// Walks the 64 squares row by row with x changing fastest and adds at most one piece
		// sprite per frame. A color of 0 means an empty square, and the walk stops once y reaches
		// 8.
		if (toCompute != null) {
			game = toCompute;
			
			if (game.piecesColors != null) {
				if (game.piecesColors [x] [y] != 0) {
					var o = Instantiate (piecePrefab) as GameObject;
					var p = o.GetComponent<UISprite> ();
					var c = game.piecesColors [x] [y];
					var k = game.piecesKinds [x] [y];
					p.spriteName = PieceSprite.spriteName (c, k, p.atlas);

					p.transform.parent = texture.transform;
					var fs = 160.0f / ChessBoard.mainTexture.width * ChessBoard.transform.localScale.x;
					p.MakePixelPerfect (); //pour etre numerique
					p.transform.localScale = new Vector3 (fs, fs, 1);
					// Player-versus-player games swap row and column. Games where the player had
					// black are turned 180°, so square (0,1) is drawn at (7,6).
					int fx, fy;
					if(game.pvp)
					{
						fx = y;
						fy = x;
					}
					else
					{
						if(!game.playedWhite)
						{
							fx = 7 - x;
							fy = 7 - y;
						}
						else
						{
							fx = x;
							fy = y;
						}
					}
					p.transform.localPosition = new Vector3 ((fs / 2) + fs * (fx + 0.5f), fs * (fy - 3.5f), -2);
				}			
			}
			
			++x;
			if (x == 8) {
				++y;
				x = 0;
			}
			
			if (y == 8) {
				toCompute = null;
			}
			
		}

	}
	
	public void computeMoves (SavedGame game)
	{
		difficulty.gameObject.SetActive(!game.pvp);
		difficulty.text = eloManager.aiName(game.aiLvl);
		toCompute = game;
		this.game = game;
		x = 0;
		y = 0;

		try {
			// game.date holds DateTime.ToBinary data; a value that FromBinary cannot read falls
			// back to the invalid-date text.
			this.date.text = System.DateTime.FromBinary (game.date).ToShortDateString () + "\n" + System.DateTime.FromBinary (game.date).ToShortTimeString ();
		} catch (System.Exception) {
			this.date.text = "date invalide...";
		}

	}
}
