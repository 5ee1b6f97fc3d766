/*
 * Runs a chess game in a Unity scene. It keeps an 8×8 grid of Piece references indexed [x][y],
 * with rank 0 as White's back row, plus two attack grids that reset rebuilds from the live piece
 * list li; every legality, check and highlight query reads those arrays. Moves are played through
 * Piece.tryMove, recorded by add_history and closed by justPlayed, which flips the side to move,
 * drives the two PlayerScript clocks and calls checkState, which can end the game. For a computer
 * side, Update starts an AIThread that either asks the native "ia" library or picks a random move
 * on a background thread, then applies the result on the main thread once ready is set. Games
 * persist as a SavedGame snapshot and as a move-by-move PlayerPrefs autosave, which checksavedGame
 * replays during startup.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;

/// <summary>
/// Implements Metrics by returning the zero_, dx_, dy_ and boardScale_ values that updateMetrics
/// computes from the board texture.
/// </summary>
public class ChessRules : MonoBehaviour, Metrics {
	public Sounds sounds;
	/// <summary>
	/// Staged by onChangeDifficulty and copied into difficulty only by OnPlayNewDifficulty, so
	/// moving the selector does not change the search of the game in progress.
	/// </summary>
	private int new_difficulty;
	/// <summary>
	/// These statics outlive the LoadLevel("ingame") reload, so the mode chosen before a reload is
	/// still in force when the new scene's Start and checksavedGame read it; AIPlayBlack starting
	/// true makes the default a human White against a computer Black.
	/// </summary>
	public static int difficulty;
	public static SavedGame savedGame;
	public static bool AIPlayWhite;
	public static bool AIPlayBlack = true;

	public UICamera mainCamera;
	public UICamera UICamera;
	public GameObject piecePrefab;
	public UITexture board;
	public Mode2Players mode2players;
	public List<Piece> li;
	[HideInInspector]
	public List<GameObject> cases;
	public GameObject colliders;
	public GameObject colliderPrefab;
	[HideInInspector]
	public Piece whiteKing;
	[HideInInspector]
	public Piece blackKing;
	public PlayerScript player1;
	public PlayerScript player2;
	private PlayerScript playerWhite;
	private PlayerScript playerBlack;
	/// <summary>
	/// Set by AIPlay and cleared by AIThread.apply and cancelLastMove; while it is true, Update
	/// starts no further search and sleeps each frame.
	/// </summary>
	private static bool aiInPlay;
	/// <summary>
	/// Stays null until the third Update frame builds the collider grid, which is why every
	/// highlight method checks for null before touching it.
	/// </summary>
	public UISprite[][] highlight;
	private Move lastMove;
	public Piece[][] dataBoard;
	/// <summary>
	/// True where a black piece attacks the square; reset hands each piece the grid of its own
	/// colour through markMenaces, so dataMenacesWhite is the White equivalent.
	/// </summary>
	public bool[][] dataMenacesBlack;
	public bool[][] dataMenacesWhite;
	private State state;
	public GameObject captureePrefab;
	public GameObject promotionBox;
	public GameObject promotionWhite;
	public GameObject promoionBlack;
	private Piece promoPiece;

	/// <summary>
	/// The value arrives as a string of digits; int.Parse throws on anything else.
	/// </summary>
	public void onChangeDifficulty(object o) {
		string s = (string)o;
		int v = int.Parse(s);
		new_difficulty = v;
	}

	public void OnPlayNewDifficulty() {
		difficulty = new_difficulty;
		OnNewGame();
	}

	/// <summary>
	/// Receives the raw bytes of the Resources asset "AI/book"; AIThread calls it at most once per
	/// process.
	/// </summary>
	[DllImport("ia")]
	private static extern void PluginInit(byte[] b1);

	/// <summary>
	/// The position is passed as the 64-bit boards built by fingerPrint, with square (x, y) at bit
	/// x + 8*y; the long result is unpacked in AIThread.apply, and ncut receives the random noise
	/// value.
	/// </summary>
	[DllImport("ia")]
	private static extern long PluginPlay(int difficulty, System.UInt64 pions, System.UInt64 tours, System.UInt64 cavals, System.UInt64 fous, System.UInt64 reine,
		System.UInt64 roi, System.UInt64 blacks, System.UInt64 whites, System.UInt64 passant,
		int peutPetitRoqueBlancs, int peutGrandRoqueBlancs, int peutPetitRoqueNoirs, int peutGrandRoqueNoirs,
		int white, int ncut);

	/// <summary>
	/// Castling rights: peutPlusRoquer clears them, cancelLastMove restores them from the Move that
	/// saved them, and getSauvegarde and checksavedGame carry them through a save.
	/// </summary>
	private bool petitRoqueNoir = true;
	private bool petitRoqueBlanc = true;
	private bool grandRoqueNoir = true;
	private bool grandRoqueBlanc = true;

	/// <summary>
	/// x is the file the king lands on, 6 for the short side and 2 for the long side; any other x
	/// returns false. A right holds only if its flag is set, the king's square, the crossed square
	/// and the landing square are not attacked by the other colour, and the squares between king
	/// and rook are empty. Example: White with x = 6 needs dataMenacesBlack[4..6][0] all false and
	/// dataBoard[5][0] and dataBoard[6][0] both null.
	/// </summary>
	public bool peutRoquer(int x, Piece.Color color) {
		switch (color) {
			case Piece.Color.White:
				if (x == 6) {
					return (	// petit roque
						petitRoqueBlanc
						&& !dataMenacesBlack [6] [0] && !dataMenacesBlack [5] [0] && !dataMenacesBlack [4] [0]
						&& dataBoard [5] [0] == null
						&& dataBoard [6] [0] == null
					);
				}
				else if (x == 2) {
					// On the long side, file 1 only has to be empty; only files 2 to 4 are tested
					// for attack.
					return (
						grandRoqueBlanc
						&& !dataMenacesBlack [2] [0] && !dataMenacesBlack [3] [0] && !dataMenacesBlack [4] [0]
						&& dataBoard [3] [0] == null
						&& dataBoard [2] [0] == null
						&& dataBoard [1] [0] == null
					);
				}
				// A White request with x other than 2 or 6 leaves the switch here and falls
				// through to the final false.
				break;
			case Piece.Color.Black:
				if (x == 6) { // petit roque
					return (
						petitRoqueNoir
						&& !dataMenacesWhite [6] [7] && !dataMenacesWhite [5] [7] && !dataMenacesWhite [4] [7]
						&& dataBoard [5] [7] == null
						&& dataBoard [6] [7] == null
					);
				}
				else if (x == 2) {
					return (
						grandRoqueNoir
						&& !dataMenacesWhite [2] [7] && !dataMenacesWhite [3] [7] && !dataMenacesWhite [4] [7]
						&& dataBoard [3] [7] == null
						&& dataBoard [2] [7] == null
						&& dataBoard [1] [7] == null
					);
				}
				break;

		}
		return false;
	}

	/// <summary>
	/// The four current flags are copied into m first, so undoing this move can put them back. A
	/// king move then clears both rights of its colour; a rook clears one right only when it is
	/// still on its own corner when this runs, file 0 for the long side and file 7 for the short
	/// side.
	/// </summary>
	public void peutPlusRoquer(Piece p, Move m) {
		m.petitRoqueNoir = petitRoqueNoir;
		m.petitRoqueBlanc = petitRoqueBlanc;
		m.grandRoqueNoir = grandRoqueNoir;
		m.grandRoqueBlanc = grandRoqueBlanc;
		if (p.kind == Piece.Kind.Roi) {
			if (p.color == Piece.Color.White) {
				petitRoqueBlanc = false;
				grandRoqueBlanc = false;
			} else {
				petitRoqueNoir = false;
				grandRoqueNoir = false;
			}
		} else if (p.kind == Piece.Kind.Tour) {
			if (p.color == Piece.Color.White && p.caseY == 0) {
				if (p.caseX == 0) {
					grandRoqueBlanc = false;
				} else if (p.caseX == 7) {
					petitRoqueBlanc = false;
				}
			} else if (p.color == Piece.Color.Black && p.caseY == 7) {
				if (p.caseX == 0) {
					grandRoqueNoir = false;
				} else if (p.caseX == 7) {
					petitRoqueNoir = false;
				}
			}
		}
	}

	/// <summary>
	/// Builds a snapshot of the board, the castling rights, whose turn it is, the mode and the
	/// clocks; empty squares are saved as described below.
	/// </summary>
	public SavedGame getSauvegarde() {
		SavedGame ret = new SavedGame();
		ret.piecesColors = new Piece.Color[8][];
		ret.piecesKinds = new Piece.Kind[8][];
		for (int x=0; x<8; x++) {
			ret.piecesColors [x] = new Piece.Color[8];
			ret.piecesKinds [x] = new Piece.Kind[8];
			for (int y=0; y<8; y++) {
				// An empty square is saved as colour 0 and Kind.Empty, which the previews skip.
				ret.piecesColors [x][y] = (dataBoard[x][y] == null) ? (Piece.Color)0 : dataBoard[x][y].color;
				ret.piecesKinds [x][y] = (dataBoard[x][y] == null) ? Piece.Kind.Empty : dataBoard[x][y].kind;
			}
		}
		// moves is assigned the history list itself rather than a copy of it.
		ret.moves = history;
		// pvp is true only when neither side is played by the computer.
		ret.pvp = ! (AIPlayWhite || AIPlayBlack);
		ret.aiLvl = difficulty;
		ret.petitRoqueNoir = petitRoqueNoir;
		ret.petitRoqueBlanc = petitRoqueBlanc;
		ret.grandRoqueNoir = grandRoqueNoir;
		ret.grandRoqueBlanc = grandRoqueBlanc;
		ret.incrUID ();
		ret.whiteToPlay = WhiteToPlay;
		// checksavedGame reads this back: pvp means no computer side, playedWhite means the
		// computer plays Black, otherwise it plays White.
		ret.playedWhite = ! AIPlayWhite;
		// The date is stored as DateTime.ToBinary's 64-bit form.
		ret.date = DateTime.Now.ToBinary ();
		ret.timeWhite = playerWhite.remaining;
		ret.timeBlack = playerBlack.remaining;
		ret.timeAddonWhite = PlayerScript.timeAddon;
		ret.timeInitial = PlayerScript.initialTime;
		return ret;
	}

	public bool zalriviaIsOpen = false;

	/// <summary>
	/// Non-null while a search is pending; Update polls its ready flag and cancelLastMove drops it
	/// to abandon a result.
	/// </summary>
	private AIThread thread;

	/// <summary>
	/// Runs one search per instance. The constructor starts the worker; run leaves either an engine
	/// result in move or a randomly chosen Move in moveM and then sets ready; apply, called from
	/// Update on the main thread, plays whichever one was set.
	/// </summary>
	class AIThread {
		public ChessRules r;
		/// <summary>
		/// Static, so the book is loaded into the plugin once per process and shared by every later
		/// instance.
		/// </summary>
		private static bool initialized;
		/// <summary>
		/// Written by the worker only after move or moveM has been set, and read by Update to
		/// decide when apply may run.
		/// </summary>
		public bool ready;
		private long move;
		private Move moveM;

		public AIThread(ChessRules r) {
			this.r = r;

			// The worker gets the highest priority and the calling main thread is lowered; the
			// Sleep(100) then blocks the caller, which is Update via AIPlay, for 100 ms.
			var t = new Thread (run);
			t.Priority = System.Threading.ThreadPriority.Highest;
			Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
			t.Start ();
			Thread.Sleep (100);
		}

		/// <summary>
		/// Shared by all instances. A new worker polls every 100 ms while another search has it
		/// set, so a worker left running after an undo finishes before the next one starts.
		/// </summary>
		private static bool inCompute = false;

		private void run() {
			var rand = new System.Random ();
			while (inCompute) {
				Thread.Sleep (100);
			}
			inCompute = true;
			// Outside the editor, the engine runs on Android, iPhone and WP8 every time; elsewhere
			// it runs when difficulty < 3 and rand.Next(difficulty + 2) returns 0. Examples:
			// difficulty 0 gives a 1 in 2 chance, difficulty 2 gives 1 in 4, and difficulty 3 or
			// more always takes the random branch. In the editor the random branch is always used.
			if (!Application.isEditor
				&& (Application.platform == RuntimePlatform.Android
                    || Application.platform == RuntimePlatform.IPhonePlayer
                    || Application.platform==RuntimePlatform.WP8Player
                    || (ChessRules.difficulty<3 && rand.Next(ChessRules.difficulty+2)==0))) {
				Debug.Log("initialized = " + initialized);
				if (!initialized) {
					var ta = (TextAsset)Resources.Load ("AI/book", typeof(TextAsset));
					if (ta == null) {
						Debug.Log ("BOOK IS NULL");
					} else {
						Debug.Log ("BOOK IS NOT NULL");
					}
					var b = ta.bytes;
					Debug.Log ("BOOK LEN : " + b.Length);
					PluginInit (b);
					initialized = true;
				}
				FingerPrint f;
				// The board is read under the same lock that the undo path takes, so the snapshot
				// is never of a half-undone position.
				lock (r) f = r.fingerPrint ();
				// k = rand % 25 lies between 0 and 24, and noise = (int)(4 * exp(-k/25 * (d² +
				// 1))) therefore lies between 0 and 4. At difficulty 0, k = 0 gives 4 and k = 24
				// gives (int)1.53 = 1. At difficulty 2, k = 5 gives (int)1.47 = 1 and k = 10 gives
				// 0. The depth argument (1 + d) / 2 maps difficulties 0 to 4 to 0, 1, 1, 2 and 2.
				int noise = (int)(4 * Mathf.Exp(- (rand.Next () % 25) / 25.0f * (ChessRules.difficulty * ChessRules.difficulty + 1) ) );
				move = ChessRules.PluginPlay ((1 + ChessRules.difficulty) / 2, f.pions, f.tours, f.cavals, f.fous, f.reine, f.roi, f.blacks, f.whites, f.passant,
					f.peutPetitRoqueBlancs, f.peutGrandRoqueBlancs, f.peutPetitRoqueNoirs, f.peutGrandRoqueNoirs, f.white, noise);
				inCompute = false;
				ready = true;
			}
			else {
				Thread.Sleep (5000);
				// The random branch waits 5 s before picking a move, then gathers every move
				// allMoves reports for the side to move, under the board lock.
				List<Move> moves = new List<Move>();

				lock (r) {
					for (int i = 0; i < r.li.Count; i++) {
						var p = r.li [i];
						// Equality is left-associative, so this reads (p.color == White) ==
						// WhiteToPlay, which selects the pieces of the side to move.
						if (p.color == Piece.Color.White == r.WhiteToPlay) {
							p.allMoves(moves);
						}
					}
				}

				// With no candidates, ready is set and both move and moveM are left unset, so
				// apply plays nothing and only reruns checkState.
				if (moves.Count == 0) {
					inCompute = false;
					ready = true;
					return;
				}

				// Next() is never negative, so the modulo always gives a valid index.
				int idx = rand.Next () % moves.Count;
				moveM = moves [idx];
				inCompute = false;
				ready = true;

			}
		}

		/// <summary>
		/// A random move that opens the promotion box is completed at once as a queen. An engine
		/// result packs the from-square in bits 0 to 7, the to-square in bits 8 to 15 and the
		/// promotion above them, each square numbered x + 8*y. Example: 0x1C0C gives from 12, which
		/// is (4, 1), and to 28, which is (4, 3). A non-zero promotion field is offset by one
		/// before it is cast to Piece.Kind.
		/// </summary>
		public void apply () {
			if (moveM != null) {
				r.dataBoard [moveM.fromX] [moveM.fromY].tryMove (moveM.toX, moveM.toY);
				if (r.promotionBox.activeSelf) {
					r.onPromotion (Piece.Kind.Reine);
				}
			} else if (move != 0) {
				// The engine's result is played on whichever platform it came from; zero is no move.
				Debug.Log ("move = " + move);
				int mask = 0xff;
				int from = (int)(move & mask);
				int to = (int)((move >> 8) & mask);
				int promo = (int)((move >> 16));
				r.dataBoard [from % 8] [from / 8].tryMove (to % 8, to / 8);

				if (promo != 0) {
					Debug.Log ("Promotion...");
					r.onPromotion ((Piece.Kind)(promo + 1));
				}
			}
			// Re-evaluates check, mate and draw for the new side to move, then clears aiInPlay so
			// Update may start the next search.
			r.checkState ();
			aiInPlay = false;
			r.thread = null;
		}
	}

	/// <summary>
	/// The settings hide tween calls this through callWhenFinished; the coroutine waits one frame
	/// before showing the confirm box.
	/// </summary>
	public void onGotoHome2() {
		StartCoroutine (onGotoHome3 ());
	}

	public IEnumerator onGotoHome3() {
		yield return 1;
		ui.backConfirm.SetActive (true);
	}

	/// <summary>
	/// If settings are open, they are hidden first, and the confirm box appears only when the hide
	/// tween finishes and calls onGotoHome2 on this object.
	/// </summary>
	public void onGotoHome() {
		if (ui.settings.activeSelf) {
			uistate = UIState.InGame;
			ui.settingsScript.hide ();
			ui.settingsScript.tween.callWhenFinished = "onGotoHome2";
			ui.settingsScript.tween.eventReceiver = gameObject;
		} else {
			ui.backConfirm.SetActive (true);
		}
	}

	/// <summary>
	/// Toggles the confirm box and does nothing while settings are visible.
	/// </summary>
	public void showBackConfirm() {
		if (!ui.settings.activeSelf) {
			ui.backConfirm.SetActive (!ui.backConfirm.activeSelf);
		}
	}

	/// <summary>
	/// Unity calls this when the app pauses; the confirm box opens unless it or the replay is
	/// already showing.
	/// </summary>
	public void OnApplicationPause(bool paused) {
		if (paused && !ui.backConfirm.activeSelf && ! ui.replayObject.gameObject.activeSelf) {
			showBackConfirm ();
		}
	}

	/// <summary>
	/// Acts only from the settings screen, turning touch and both clocks back on after OnClickMenu
	/// stopped them.
	/// </summary>
	public void OnClickBackUI() {
		if (uistate == UIState.InSettings) {
			Piece.touch_enabled = true;
			ui.settingsScript.hide ();
			uistate = UIState.InGame;
			player1.continueTimer ();
			player2.continueTimer ();
		}
	}

	public void OnClickMenu () {
		uistate = UIState.InSettings;
		Piece.touch_enabled = false;
		ui.settings.SetActive (true);
		ui.SavedMessage.SetActive (false);
		player1.pauseTimer ();
		player2.pauseTimer ();
	}

	/// <summary>
	/// Undoes the last history entry. Every undo step below only corrects caseX and caseY, li and
	/// the flags; reset at the end rebuilds dataBoard and the attack grids from them. Any pending
	/// search is dropped first, and the worker's result is ignored because thread becomes null.
	/// </summary>
	private void cancelLastMove() {
		if (Piece.selected != null) {
			Piece.selected.dragEnd ();
		}
		thread = null;
		lastMove = null;
		aiInPlay = false;
		if (history.Count == 0) {
			return;
		}

		Move m = history [history.Count - 1];
		history.RemoveAt (history.Count - 1);
		
		checkUndoButton ();

		// The moved piece is still at its destination, because the board has not been rebuilt yet.
		var piece = dataBoard [m.toX] [m.toY];
		piece.caseX = m.fromX;
		piece.caseY = m.fromY;
		// m.p is the captured piece. It goes back into li, under this transform, with its sprite
		// and component turned on again, reversing capture.
		if (m.p != null) {
			li.Add (m.p);
			m.p.transform.parent = this.transform;
			m.p.resetBitmap ();
			m.p.place ();
			m.p.GetComponent<UISprite> ().enabled = true;
			m.p.enabled = true;

			// WhiteToPlay still holds the post-move side, so the capturer is the other player,
			// which matches the player capture chose before the turn flipped; its newest captured
			// icon is removed and destroyed.
			var player = WhiteToPlay ? playerBlack : playerWhite;
			var pc = player.pieces_capturees [player.nPieceCapturees - 1];

			player.pieces_capturees.RemoveAt (player.nPieceCapturees - 1);
			player.nPieceCapturees--;

			pc.transform.parent = null;
			GameObject.Destroy (pc.gameObject);
		}
		// A promoted piece goes back to being a pawn.
		if (m.promotion != Piece.Kind.Empty) {
			piece.kind = Piece.Kind.Pion;
			piece.resetBitmap ();
			piece.place ();
		}

		// After castling the rook sits beside the king's landing square: on toX - 1 for the short
		// side, sent back to file 7, and on toX + 1 for the long side, sent back to file 0.
		// Example: a White short castle puts the king on 6, so the rook on 5 returns to 7.
		if (m.petitRoque) { 
			var tour = dataBoard[m.toX-1][m.toY];
			tour.caseX = 7;
		}
		if (m.grandRoque) {
			var tour = dataBoard[m.toX+1][m.toY];
			tour.caseX = 0;
		}
		// Only king and rook moves change castling rights in peutPlusRoquer, so only those restore
		// the saved flags.
		if (piece.kind == Piece.Kind.Tour || piece.kind == Piece.Kind.Roi) {
			petitRoqueNoir = m.petitRoqueNoir;
			petitRoqueBlanc = m.petitRoqueBlanc;
			grandRoqueNoir = m.grandRoqueNoir;
			grandRoqueBlanc = m.grandRoqueBlanc;
		}

		Debug.Log (" piece expassant = " + Piece.expassant);

		Debug.Log (" m.expassant = " + m.expassant);
		Debug.Log (" m.expassantBool = " + m.expassantBool);

		// Restores the en passant target and its passant flag as they stood before the move.
		piece.passant = false;
		Piece.expassant = m.expassant;
		if (Piece.expassant != null) {
			Piece.expassant.passant = m.expassantBool;
		}

		// The turn flips back; in auto-rotation mode a rotation is queued in the opposite
		// direction to the one justPlayed queued.
		WhiteToPlay = !WhiteToPlay;
		reset ();
		if (mode2players == Mode2Players.AutoRotation) {
			addonRotation += addonRotationBase * (WhiteToPlay? 1 : -1);
			startAnim = Time.time;
			rotated = 0;
		}
	}

	/// <summary>
	/// With the computer as White and fewer than two moves, there is no earlier human turn to
	/// return to. After an undo that hands the move to a computer side, the method calls itself
	/// once more. Example against computer Black: after e4 e5, undoing e5 leaves Black to move, so
	/// e4 is undone as well and White is to move.
	/// </summary>
	public void OnClickBackIngame() {
		if (history.Count < 2 && AIPlayWhite) {
			return;
		}
		player1.cancel ();
		player2.cancel ();
		// A search still running reads the board under the same lock, so it never sees it half undone.
		lock (this) cancelLastMove ();
		(WhiteToPlay?playerWhite:playerBlack).ToPlay ();
		(WhiteToPlay?playerBlack:playerWhite).OtherToPlay ();
		show_hide_highlight ();
		// The recursion stops once the side to move is a human, or when the guard above or an
		// empty history stops the undo.
		if (WhiteToPlay && AIPlayWhite) {
			OnClickBackIngame ();
		} else if (!WhiteToPlay && AIPlayBlack) {
			OnClickBackIngame ();
		}
	}

	/// <summary>
	/// Replay opens only after the settings hide tween finishes and calls onShowReplay2.
	/// </summary>
	public void onShowReplay() {
		ui.settingsScript.hide ();
		ui.settingsScript.tween.eventReceiver = gameObject;
		ui.settingsScript.tween.callWhenFinished = "onShowReplay2";
		ui.settings.GetComponent<AdsHider> ().skip = true;
	}

	/// <summary>
	/// The replay view is handed the live history list.
	/// </summary>
	public void onShowReplay2() {
		ui.replayObject.gameObject.SetActive (true);
		ui.replayObject.moves (history);
		uistate = UIState.InReplay;
	}

	/// <summary>
	/// Leaves the replay and restarts touch and both clocks.
	/// </summary>
	public void onHideReplay() {
		Piece.touch_enabled = true;
		ui.replayObject.gameObject.SetActive (false);
		player1.continueTimer ();
		player2.continueTimer ();
		uistate = UIState.InGame;
	}

	/// <summary>
	/// The save button stays hidden until the next justPlayed shows it again.
	/// </summary>
	public void OnSaveGame (GameObject g) {
		ui.saveButton.SetActive (false);
		var sg = getSauvegarde ();
		sg.save ();
		ui.SavedMessage.SetActive (true);
	}

	/// <summary>
	/// A new board texture changes the texture height that updateMetrics divides by, so the metrics
	/// and collider positions are recomputed.
	/// </summary>
	public void OnChangeDamier(object newTexture) {
		board.mainTexture = (Texture)newTexture;
		updateMetrics();
	}

	/// <summary>
	/// Only the pieces still in li are redrawn; captured pieces have already left the list.
	/// </summary>
	public void OnChangePieces(object newAtlas) {
		PiecesPack.replacement = ((GameObject)newAtlas).GetComponent<UIAtlas>();
		foreach (Piece p in li) {
			p.resetBitmap ();
		}
	}

	public void OnNewGame() {
		// A new game drops the autosave, or checksavedGame would replay this game again.
		PlayerPrefs.SetInt ("last_game", 0);
		LoadSceneScript.LoadLevel("ingame");
	}

	public void onGotoStats() {
		LoadSceneScript.LoadLevel("stats");
	}

	public void OnShowTimer(GameObject timer) {
		UICheckbox chk = timer.GetComponent<UICheckbox>();
		player1.showTimer = chk.isChecked;
		player2.showTimer = chk.isChecked;
		player1.showHideTimer();
		player2.showHideTimer();
	}

	/// <summary>
	/// Hidden when nothing has been played, or when the only move is the computer White's opening,
	/// which OnClickBackIngame refuses to undo.
	/// </summary>
	private void checkUndoButton() {
		ui.undoButton.SetActive (history.Count != 0 && !(history.Count == 1 && AIPlayWhite));
	}

	public void OnShowLegalMoves(GameObject b) {
		UICheckbox chk = b.GetComponent<UICheckbox>();
		showLegalMoves = chk.isChecked;
		show_hide_highlight ();
	}

	public void OnSound(GameObject g) {
		UICheckbox chk = g.GetComponent<UICheckbox> ();
		// The checkbox sets the volume to full or to silence for both the listener and NGUI.
		AudioListener.volume = chk.isChecked ? 1 : 0;
		NGUITools.soundVolume = AudioListener.volume;
	}

    /// <summary>
    /// The selector sends the enum value as a string. Auto-rotation in a two-player game turns the
    /// board by 180 degrees per turn and sets it at once to match the side to move; with a computer
    /// side, or in any other mode, only baseRotation applies.
    /// </summary>
    public void OnChangeMode (object newMode) {
        mode2players = (Mode2Players)int.Parse ((string)newMode);
        if (mode2players == Mode2Players.AutoRotation) {
            if (!AIPlayBlack && !AIPlayWhite) {
                baseRotation = 0;
                addonRotationBase = 180;

                board.transform.parent.localRotation = Quaternion.Euler (Vector3.back * (baseRotation + (WhiteToPlay?0:180)));
            } else {
                board.transform.parent.localRotation = Quaternion.Euler (Vector3.back * baseRotation);
            }
        } else {
            board.transform.parent.localRotation = Quaternion.Euler (Vector3.back * baseRotation);
            addonRotationBase = 0;
        }
    }

    private int baseRotation;

    /// <summary>
    /// Unity calls this before Start, and checksavedGame calls it again after a load may have
    /// changed who plays. With the computer on White only, the board is fixed at 180 degrees. A
    /// two-player game turns 180 degrees per move. Any other case has no rotation.
    /// </summary>
    private void Awake() {
		if (!AIPlayBlack && AIPlayWhite) {
			baseRotation = 180;
			addonRotationBase = 0;
		} else if (!AIPlayBlack && !AIPlayWhite) {
			baseRotation = 0;
			addonRotationBase = 180;
		} else {
			baseRotation = 0;
            addonRotationBase = 0;
		}
	}

	/// <summary>
	/// Against the computer, the clock is switched off with initialTime -1 and choice 1 is removed
	/// from the mode selector, moving past it if it was selected. It then creates 32 pieces, starts
	/// their board state and assigns the players.
	/// </summary>
	private void Start () {
		Piece.touch_enabled = true;
		if (AIPlayWhite || AIPlayBlack) {
			PlayerScript.initialTime = -1;
			ui.selectorMode.pictures [1].picture = null;
			if (ui.selectorMode.pictures[ui.selectorMode.index].picture == null) {
				ui.selectorMode.index++;
			}
		}
		aiInPlay = false;
		ui.settingsScript.hideNow ();
		UICamera.gameObject.SetActive (true);
		ui.goodJob.gameObject.SetActive (false);
		ui.badJob.gameObject.SetActive (false);
		ui.nullJob.gameObject.SetActive (false);
		ui.SavedMessage.SetActive (false);
		promotionBox.SetActive (false);

		// li layout: 0 to 7 are White's back rank on files 0 to 7, 8 to 15 are White pawns, 16 to
		// 23 are Black's back rank and 24 to 31 are Black pawns.
		li = new List<Piece> (); 
		for (int i = 0; i < 32; i++) {
			var go = (GameObject)Instantiate(piecePrefab);
			var p = go.GetComponent<Piece>();
			p.rules = this;
			p.metrics = this;
			li.Add(p);
			go.transform.parent = this.transform;
			go.transform.localPosition = Vector3.zero;
		}

		for (int i = 0; i < 16; i++) {
			li[i].color = Piece.Color.White;
			li[i + 16].color = Piece.Color.Black;
		}

		for (int i = 8; i < 16; i++) {
			li[i].kind = Piece.Kind.Pion;
			li[i + 16].kind = Piece.Kind.Pion;
		}

		li[0].kind = Piece.Kind.Tour;
		li[7].kind = Piece.Kind.Tour;
		li[16].kind = Piece.Kind.Tour;
		li[23].kind = Piece.Kind.Tour;

		li[1].kind = Piece.Kind.Cavalier;
		li[6].kind = Piece.Kind.Cavalier;
		li[17].kind = Piece.Kind.Cavalier;
		li[22].kind = Piece.Kind.Cavalier;

		li[2].kind = Piece.Kind.Fou;
		li[5].kind = Piece.Kind.Fou;
		li[18].kind = Piece.Kind.Fou;
		li[21].kind = Piece.Kind.Fou;

		// Queen on file 3 and king on file 4, which is the king square that peutRoquer and
		// peutPlusRoquer assume.
		li[3].kind = Piece.Kind.Reine;
		li[4].kind = Piece.Kind.Roi;
		li[19].kind = Piece.Kind.Reine;
		li[20].kind = Piece.Kind.Roi;

		whiteKing = li[4];
		blackKing = li[20];

		// Ranks: White pieces on 0, White pawns on 1, Black pawns on 6 and Black pieces on 7.
		for (int i = 0; i < 8; i++) {
			li[i].caseX = i;
			li[i + 8].caseX = i;
			li[i + 16].caseX = i;
			li[i + 24].caseX = i;
			li[i].caseY = 0;
			li[i + 8].caseY = 1;
			li[i + 16].caseY = 7;
			li[i + 24].caseY = 6;
		}
		reset ();

		// When the computer plays White, player2 is White and player1 is Black.
		if (AIPlayWhite) {
			playerWhite = player2;
			playerBlack = player1;
		} else {
			playerWhite = player1;
			playerBlack = player2;
		}
		playerWhite.ai = AIPlayWhite;
		playerBlack.ai = AIPlayBlack;
	}

	/// <summary>
	/// Runs once, from Update on frame 5, after the collider grid exists. A loaded SavedGame resets
	/// the castling flags so the replay can change them move by move, sets the mode flags, replays
	/// every move through tryMove, restores the clocks or disables them against the computer, and
	/// finally puts back the saved castling flags.
	/// </summary>
	private void checksavedGame() {
		if (savedGame != null) {
			// Restaure une partie
			if (AIPlayBlack) {
				Common.track ("/LoadGame/AiPlayBlack/difficulty_" + difficulty);
			} else if (AIPlayWhite) {
				Common.track ("/LoadGame/AiPlayWhite/difficulty_" + difficulty);
			} else {
				Common.track ("/LoadGame/TwoPlayers/");
			}

			petitRoqueNoir = true;
			petitRoqueBlanc = true;
			grandRoqueNoir = true;
			grandRoqueBlanc = true;
			if (savedGame.pvp) {
				AIPlayWhite = false;
				AIPlayBlack = false;
			} else if (savedGame.playedWhite) {
				AIPlayWhite = false;
				AIPlayBlack = true;
			} else { 
				AIPlayWhite = true;
				AIPlayBlack = false;
			}
			// Builds the board from the starting pieces so the replayed from-squares can be found.
			reset ();
			foreach (var m in savedGame.moves) {
				// initialized stays false until the end of this method, so any justPlayed
				// triggered during the replay skips clocks, rotation and checkState.
				dataBoard [m.fromX] [m.fromY].tryMove (m.toX, m.toY);
				if (m.promotion != Piece.Kind.Empty) {
					onPromotion (m.promotion);
				}
			}
			if (savedGame.pvp) {
				PlayerScript.initialTime = (int)savedGame.timeInitial;
				PlayerScript.timeAddon = (int)savedGame.timeAddonWhite;
				playerWhite.remaining = savedGame.timeWhite;
				playerBlack.remaining = savedGame.timeBlack;
				player1.Start ();
				player2.Start ();
			} else {
				difficulty = savedGame.aiLvl;
				PlayerScript.initialTime = -1;
				player1.Start ();
				player2.Start ();
			}
			reset ();
			playerWhite.ai = AIPlayWhite;
			playerBlack.ai = AIPlayBlack;
			petitRoqueNoir = savedGame.petitRoqueNoir;
			petitRoqueBlanc = savedGame.petitRoqueBlanc;
			grandRoqueNoir = savedGame.grandRoqueNoir;
			grandRoqueBlanc = savedGame.grandRoqueBlanc;
		} else {
			if (AIPlayBlack) {
				Common.track ("/NewGame/AiPlayBlack/difficulty_" + difficulty);
			} else if (AIPlayWhite) {
				Common.track ("/NewGame/AiPlayWhite/difficulty_" + difficulty);
			} else {
				Common.track ("/NewGame/TwoPlayers");
			}
		}
		// A non-zero last_game means an unfinished game exists from the move-by-move autosave. It
		// is replayed only when no saved game was loaded above, whose replay has just written it.
		if (savedGame == null && PlayerPrefs.GetInt ("last_game") != 0) {
			continue_last_game ();
		}
		if (AIPlayWhite && WhiteToPlay) {
			AIPlay ();
		} else if (AIPlayBlack && !WhiteToPlay) {
			AIPlay ();
		}
		// The static is cleared so the next scene load starts fresh instead of loading this game
		// again.
		savedGame = null;
		// Rotation depends on the mode flags, which a load may have changed, so they are
		// recomputed and applied below.
		Awake ();
		if (AIPlayBlack || AIPlayWhite) {
			StatPart.difficulty = difficulty;
			StatPart.start ();
		}
		board.transform.parent.localRotation = Quaternion.Euler (Vector3.back * baseRotation);
		// From here on justPlayed updates clocks and state, and AIPlay is allowed to start
		// searches.
		initialized = true;

		checkUndoButton ();
	}

	/// <summary>
	/// Replays the autosave. nosave keeps add_history, showPromo and onPromotion from rewriting the
	/// keys while they are read. last_game holds the index of the last stored move, so the loop
	/// runs 0 through num inclusive. Example: after three moves, keys 0 to 2 exist and num is 2.
	/// The loop stops early at an empty from-square, and a stored promotion is applied only if the
	/// move opened the promotion box.
	/// </summary>
	private void continue_last_game() {
		Debug.Log ("CONTINUE LAST GAME "+(history.Count));
		nosave = true;
		AIPlayBlack = PlayerPrefs.GetInt ("last_game_AIPlayBlack") != 0;
		AIPlayWhite = PlayerPrefs.GetInt ("last_game_AIPlayWhite") != 0 ;
		difficulty = PlayerPrefs.GetInt ("last_game_difficulty");
		int num = PlayerPrefs.GetInt ("last_game");
		Debug.Log ("num=" + num);
		for (int i = 0; i <= num; i++) {
			Debug.Log ("CONTINUE LAST GAME STEP "+i+" - "+history.Count+" / "+num);
			int fx = PlayerPrefs.GetInt ("last_game_" + i + "_fx");
			int fy = PlayerPrefs.GetInt ("last_game_" + i + "_fy");
			int tx = PlayerPrefs.GetInt ("last_game_" + i + "_tx");
			int ty = PlayerPrefs.GetInt ("last_game_" + i + "_ty");
            if (dataBoard [fx] [fy] == null) {
                break;
            }
			dataBoard [fx] [fy].tryMove (tx, ty);
			if (promotionBox.activeSelf && PlayerPrefs.GetInt ("last_game_" + i + "_promotion") != 0) {

				var promo =(Piece.Kind) PlayerPrefs.GetInt ("last_game_" + i + "_promotion");
				Debug.Log ("PROMOTION " + promo.ToString() + " num=" + i);
				onPromotion (promo);
			}

		}
		playerWhite.ai = AIPlayWhite;
		playerBlack.ai = AIPlayBlack;
		// Clock settings and remaining times are restored after both players restart their clocks.
		PlayerScript.initialTime = PlayerPrefs.GetInt ("last_game_timer_init");
		PlayerScript.timeAddon = PlayerPrefs.GetInt ("last_game_timer_addon");
		player1.Start ();
		player2.Start ();
		player1.remaining = PlayerPrefs.GetInt ("last_game_timerP1");
		player2.remaining = PlayerPrefs.GetInt ("last_game_timerP2");
		player1.updateChrono ();
		player2.updateChrono ();
		nosave = false;
	}

	/// <summary>
	/// Moves in the order they were played; undo pops from the end.
	/// </summary>
	private List<Move> history = new List<Move>();

	/// <summary>
	/// The first move of a game also stores the difficulty, mode and clock settings. Every move
	/// stores both clocks and its squares under num, the index the move is about to take. Example:
	/// the third move writes last_game_2_fx and the other keys for index 2, and sets last_game to
	/// 2.
	/// </summary>
	public void add_history(Move m) {
		if (!nosave) {
			int num = history.Count;
			if (num == 0) {
				PlayerPrefs.SetInt ("last_game_difficulty", difficulty);
				PlayerPrefs.SetInt ("last_game_AIPlayBlack", AIPlayBlack?1:0);
				PlayerPrefs.SetInt ("last_game_AIPlayWhite", AIPlayWhite?1:0);
				PlayerPrefs.SetInt ("last_game_timer_init", PlayerScript.initialTime);
				PlayerPrefs.SetInt ("last_game_timer_addon", PlayerScript.timeAddon);
			}
			PlayerPrefs.SetInt ("last_game_timerP1", (int)player1.remaining);
			PlayerPrefs.SetInt ("last_game_timerP2", (int)player2.remaining);
			PlayerPrefs.SetInt ("last_game_" + num + "_fx", m.fromX);
			PlayerPrefs.SetInt ("last_game_" + num + "_fy", m.fromY);
			PlayerPrefs.SetInt ("last_game_" + num + "_tx", m.toX);
			PlayerPrefs.SetInt ("last_game_" + num + "_ty", m.toY);
			PlayerPrefs.SetInt ("last_game", num);
		}
		lastMove = m;
		history.Add (m);

		checkUndoButton ();
	}

	public bool showLegalMoves;

	private UIState uistate = UIState.InGame;

	public UIObjects ui;

	/// <summary>
	/// Keeps the marker's x and y and moves it to z = -20.
	/// </summary>
	public void HighlightZORDER(int x, int y) {
		highlight [x] [y].transform.localPosition = new Vector3 (highlight[x][y].transform.localPosition.x, highlight[x][y].transform.localPosition.y, -20);
	}

	/// <summary>
	/// Clears every marker except the mover's own pieces that the opponent attacks, which get the
	/// danger sprite, then redraws the last move. It returns as soon as it finds an unbuilt row or
	/// cell.
	/// </summary>
	public void highlightEnd() {
		if (!showLegalMoves) {
			return;
		}
		if (highlight == null) {
			return;
		}
		for (int x = 0; x < 8; x++) {
			if (highlight [x] == null) {
				return;
			}
			for (int y = 0; y < 8; y++) {
				if (highlight [x] [y] == null) {
					return;
				}
				if (dataBoard [x] [y] != null) {
					// && binds tighter than ||, so this reads as either White to move with an
					// attacked White piece, or Black to move with an attacked Black piece.
					if (WhiteToPlay && dataBoard [x] [y].color == Piece.Color.White && dataMenacesBlack [x] [y] || !WhiteToPlay && dataBoard [x] [y].color == Piece.Color.Black && dataMenacesWhite [x] [y]) {
						highlight [x] [y].enabled = true;
						highlight [x] [y].spriteName = "Mark_Danger";
						HighlightZORDER (x, y);
						continue;
					}
				}
				highlight[x][y].enabled = false;
			}
		}
		HighlightLastMove ();
	}

	/// <summary>
	/// Marks the destination of the last recorded move.
	/// </summary>
	private void HighlightLastMove () {
		if (!showLegalMoves) {
			return;
		}
		if (lastMove != null) {
			highlight [lastMove.toX] [lastMove.toY].enabled = true;
			highlight [lastMove.toX] [lastMove.toY].spriteName = "Mark_LasPlayed";
			HighlightZORDER (lastMove.toX, lastMove.toY);
		}
	}

	/// <summary>
	/// With legal moves off, every marker is hidden; otherwise highlightEnd redraws them.
	/// </summary>
	public void show_hide_highlight() {
		if (highlight == null) {
			return;
		}
		if (! showLegalMoves) {
			for (int x = 0; x < 8; x++) {
				if (highlight [x] == null) {
					return;
				}
				for (int y = 0; y < 8; y++) {
					if (highlight [x] [y] == null) {
						return;
					}
					highlight [x] [y].enabled = false;
				}
			}
		} else {
			highlightEnd ();
		}
	}

	/// <summary>
	/// Marks every destination the piece's allMoves reports, then its own square. The last-move
	/// marker is drawn last, so it wins when it shares a square with a destination.
	/// </summary>
	public void Highlight(int x, int y) {
		if (!showLegalMoves) {
			return;
		}
		if (dataBoard [x] [y] == null) {
			return;
		}
		List<Move> moves = new List<Move>();
		dataBoard [x] [y].allMoves (moves);

		foreach (var m in moves) {
			highlight [m.toX] [m.toY].enabled = true;
			highlight [m.toX] [m.toY].spriteName = "Mark_Move";
			HighlightZORDER (m.toX, m.toY);
		}
		highlight [x] [y].enabled = true;
		highlight [x] [y].spriteName = "Mark_Selected";
		HighlightZORDER (x, y);

		HighlightLastMove ();
	}

	/// <summary>
	/// Board geometry served through the Metrics methods and refreshed by updateMetrics.
	/// </summary>
	public Vector3 zero_;
	public float dx_;
	public float dy_;
	public float boardScale_;

	public Vector3 zero () {
		return zero_;
	}

	public float dx () {
		return dx_;
	}

	public float dy () {
		return dy_;
	}

	public float boardScale () {
		return boardScale_;
	}

	/// <summary>
	/// One square spans 160 texture pixels. Example: a board scaled to 1280 with a 1280-pixel-high
	/// texture gives boardScale_ 1 and dx_ = dy_ = 160. Placed at (0, 0), zero_ is (-560, -640),
	/// that is 3.5 squares left and 4 squares down.
	/// </summary>
	private void updateMetrics () {
		boardScale_ = board.transform.localScale.x / board.mainTexture.height;
		dx_ = boardScale_ * 160;
		dy_ = boardScale_ * 160;
		zero_ = new Vector3(
			board.transform.localPosition.x - 3.5f * dx_,
			board.transform.localPosition.y - 4 * dy_,
			0
		);

		// Existing colliders are placed again after a change of board texture.
		if (highlight != null) {
			for (int x = 0; x < 8; x++) {
				for (int y = 0; y < 8; y++) {
					var grille = highlight [x] [y].GetComponent<grille> ();
					grille.place (this);
				}
			}
		}
	}

	/// <summary>
	/// Sets the flag that makes Escape do nothing in Update.
	/// </summary>
	private void ZALRIVIAListOpen () {
		PluginScript.Instance.hidePub (0);
		zalriviaIsOpen = true;
	}

	private void ZALRIVIAListClose () {
		PluginScript.Instance.showPub (0,0,0);
		zalriviaIsOpen = false;
	}

	/// <summary>
	/// Counts frames, driving the staged setup in Update: frame 2 for the camera, frame 3 for the
	/// grid and frame 5 for loading.
	/// </summary>
	int n;

	/// <summary>
	/// While a search runs, each frame sleeps 100 ms. Escape closes settings, leaves the replay or
	/// toggles the confirm box, and does nothing while zalriviaIsOpen is set.
	/// </summary>
	private void Update() {
		if (aiInPlay) {
			Thread.SpinWait (1);
			Thread.Sleep (100);
		}
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (zalriviaIsOpen) {
				return;
			}
			if (uistate == UIState.InSettings) {
				OnClickBackUI ();
			} else if (uistate == UIState.InReplay) {
				onHideReplay ();
			} else {
				showBackConfirm ();
			}
		}
		n++;

		if (n == 3) {
			updateMetrics ();
			for (int i=0;i<li.Count;i++){
				li[i].resetBitmap();
			}
			// Builds the 64 colliders, each with a hidden sprite, its grille coordinates and a
			// scale of one square, 160 * boardScale_, then starts White's clock.
			highlight = new UISprite[8][];

			for (int x = 0; x < 8; x++) {
				highlight [x] = new UISprite[8];					
				for (int y = 0; y < 8; y++) {
					var go = (GameObject)Instantiate(colliderPrefab);
					go.name = "collider " + x + " " + y;
					var sprite = go.GetComponent<UISprite>();
					sprite.enabled = false;
					var grille = go.GetComponent<grille> ();
					grille.x = x;
					grille.y = y;
					go.transform.parent = colliders.transform;
					grille.place (this);
					go.transform.localRotation = Quaternion.Euler(Vector3.zero);
					go.transform.localScale = Vector3.one * 160 * boardScale_;
					cases.Add (go);
					highlight [x] [y] = sprite;
				}
			}

			playerWhite.ToPlay ();
			playerBlack.OtherToPlay ();
		} else if (n == 2) {
			// Fits the main camera's viewport between the bottom reference point and player1's
			// bound, with each point converted to viewport coordinates and scaled by its camera's
			// rect height.
			var bottomp = (Vector2)ui.boundBottomUICamera.GetComponent<Camera> ().WorldToViewportPoint (ui.bottom_point_ref.transform.position);
			var playerp = (Vector2)UICamera.GetComponent<Camera> ().WorldToViewportPoint (player1.bound.transform.position);
			playerp *= UICamera.GetComponent<Camera> ().rect.height;
			bottomp *= ui.boundBottomUICamera.GetComponent<Camera> ().rect.height;
			mainCamera.GetComponent<Camera> ().rect = new Rect (0, bottomp.y+ui.boundBottomUICamera.GetComponent<Camera>().rect.y, mainCamera.GetComponent<Camera>().rect.width,
				playerp.y - bottomp.y + ui.boundBottomUICamera.GetComponent<Camera> ().rect.height - UICamera.GetComponent<Camera>().rect.height);
		} else if (n == 5) {
			checksavedGame ();
		}

		// True while any piece in li is animating; board rotation and new searches wait until it
		// is false.
		bool anim = inAnim ();

		if (!anim) {
			// Each idle frame turns the board by 5% of the pending addonRotation and removes that
			// amount; 180 queued gives 9 degrees this frame and leaves 171.
			float v = 0.05f;
			float cur = addonRotation * v;
			board.transform.parent.Rotate (Vector3.forward * cur);
			addonRotation -= cur;
		}

		// startAnim is held at the current time while pieces move, so the eased turn begins once
		// they stop. Over time_retournement, rot follows addonRotation * (1 + sin((t - 0.5) * π))
		// / 2, which is 0 at t = 0, half at 0.5 and all of it at 1. Only the change since the last
		// frame is applied, and afterwards the remainder is applied and both values are reset to
		// zero.
		if (!anim) {
			var timeElapsed = Time.time - startAnim;
			if (timeElapsed < time_retournement) {
				timeElapsed /= time_retournement;
				var rot = addonRotation * (1 + Mathf.Sin ((timeElapsed - 0.5f) * 3.1415926f)) / 2;
				board.transform.parent.Rotate (Vector3.forward * (rot - rotated));
				rotated = rot;
			} else {
				board.transform.parent.Rotate (Vector3.forward * (addonRotation - rotated));
				addonRotation = 0;
				rotated = 0;
			}
		} else {
			startAnim = Time.time;
		}

		// A search starts only when none is running, nothing is animating, the side to move is the
		// computer's and the game has not ended.
		if (!aiInPlay && !anim) {
			if (WhiteToPlay && AIPlayWhite || !WhiteToPlay && AIPlayBlack) {
				if (state == State.None || state == State.Check) {
					AIPlay ();
				}
			}
		}

		// The result is applied here on the main thread, because apply changes scene objects that
		// the Unity API lets only the main thread touch.
		if (thread != null) {
			if (thread.ready) {
				thread.apply ();
				thread = null;
			} else {
				Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
			}
		}
	}

	/// <summary>
	/// Pat covers stalemate, insufficient material and threefold repetition in checkState.
	/// </summary>
	private enum State {
		None,
		Check,
		CheckMate,
		Pat,
		TimeOver
	}

	private enum UIState {
		InGame,
		InSettings,
		InReplay
	}

	private bool inAnim() {
		for (int i=0;i<li.Count;i++) {
			var p = li[i];
			if (p.inAnim ()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Rebuilds dataBoard and both attack grids from scratch using the pieces in li, so any change
	/// to caseX, caseY or li must be followed by a call here before check or castling queries.
	/// </summary>
	public void reset() {
		dataBoard = new Piece[8][];
		dataMenacesBlack = new bool[8][];
		dataMenacesWhite = new bool[8][];
		for (int i=0;i<8;i++){
			dataBoard [i] = new Piece[8];
			dataMenacesBlack[i] = new bool[8];
			dataMenacesWhite[i] = new bool[8];
		}
		foreach (var p in li) {
			dataBoard [p.caseX] [p.caseY] = p;
		}
		foreach (var p in li) {
			p.markMenaces (p.color == Piece.Color.White ? dataMenacesWhite : dataMenacesBlack);
		}
	}

	public bool inBoard(int x, int y) {
		return x >= 0 && y >= 0 && y < 8 && x < 8;
	}

	/// <summary>
	/// True when colour c is the side to move.
	/// </summary>
	public bool turn(Piece.Color c) {
		return (c == Piece.Color.White) == WhiteToPlay;
	}

	public bool WhiteToPlay = true;

	[HideInInspector]
	public float addonRotation;
	[HideInInspector]
	public float addonRotationBase;

	public UILabel labelEchec;

	public bool initialized;

	public UIAtlas PiecesPack;

	private float startAnim;
	private float rotated;

	/// <summary>
	/// The fingerprint is taken before the turn flips, so its white field names the side that just
	/// moved, the same for every history entry. The clocks swap, an auto-rotation is queued, and
	/// the state and markers are refreshed, but only once initialized is true.
	/// </summary>
	public void justPlayed() {
		lastMove.fingerPrint = fingerPrint ();
		ui.saveButton.SetActive (true);
		if (initialized) {
			if (WhiteToPlay) {
				playerWhite.justPlayed ();
			} else {
				playerBlack.justPlayed ();
			}
		}
		WhiteToPlay = !WhiteToPlay;
		if (initialized) {
			if (WhiteToPlay) {
				playerWhite.ToPlay ();
				playerBlack.OtherToPlay ();
			} else {
				playerBlack.ToPlay ();
				playerWhite.OtherToPlay ();
			}
			if (mode2players == Mode2Players.AutoRotation) {
				addonRotation += addonRotationBase * (WhiteToPlay?1:-1);
				startAnim = Time.time;
				rotated = 0;
			}
			checkState ();
			highlightEnd ();
		}
	}

	/// <summary>
	/// True when colour c has no queen, rook or pawn and at most one bishop or knight in li.
	/// Examples: king plus knight gives fou + cavalier = 1, so true; king, bishop and knight gives
	/// 2, so false. Kings are not counted.
	/// </summary>
	public bool no_material(Piece.Color c) {
		int pion = 0;
		int fou = 0;
		int reine = 0;
		int tour = 0;
		int cavalier = 0;
		foreach (var p in li) {
			if (p.color != c) {
				continue;
			}
			switch (p.kind) {
				case Piece.Kind.Cavalier:
					cavalier++;
				break;
				case Piece.Kind.Fou:
					fou++;
				break;
				case Piece.Kind.Pion:
					pion++;
				break;

				case Piece.Kind.Reine:
					reine++;
				break;
				case Piece.Kind.Tour:
					tour++;
				break;
			}
		}
		if ((reine > 0) || (tour > 0) || (pion > 0) || (fou + cavalier > 1)) {
			return false;
		}
		return true;
	}

	public void checkState () {
		// In check with no moves is mate, in check otherwise is Check, no moves without check is
		// Pat, and anything else is None.
		state = echec () ? noMove () ? State.CheckMate : State.Check : noMove () ? State.Pat : State.None;

		if (no_material(Piece.Color.White) && no_material(Piece.Color.Black)) {
			state = State.Pat;
		}
		if (state == State.Check && AIPlayBlack && !WhiteToPlay) {
			Common.achievement ("com.renrivan.game.Chess.AiPlayBlack_" + difficulty + "_Check");
		}
		if (state == State.Check && AIPlayWhite && WhiteToPlay) {
			Common.achievement ("com.renrivan.game.Chess.AiPlayWhite_" + difficulty + "_Check");
		}
		// Counts the history entries whose fingerPrint equals that of lastMove, the latest move
		// included; a position reached a third time gives 3 and a draw. This needs lastMove to be
		// set.
		int nrep = 0;
		foreach (var m in history) {
			if (m.fingerPrint == lastMove.fingerPrint) {
				nrep++;
			}
		}
		if (nrep == 3) {
			state = State.Pat;
		}

		if (state == State.Check) {
			labelEchec.text = TextManager.translate ["Chess !"];
			labelEchec.alpha = 1;
		} else if (state == State.CheckMate) {
			labelEchec.text = string.Empty;
			endGame ();
		} else if (state == State.Pat) {
			labelEchec.text = string.Empty;
			labelEchec.alpha = 0;
			endGame ();
		} else {
			labelEchec.text = string.Empty;
		}
	}

	/// <summary>
	/// The side to move is treated as the loser in endGame.
	/// </summary>
	public void timeOver() {
		state = State.TimeOver;
		endGame ();
	}	

	private bool endGameCalled;

	/// <summary>
	/// Runs once per scene. It clears the autosave, increments the finished-game counter and
	/// unlocks achievements at 10, 50, 100, 200 and 1000 games. In a draw it shows the draw panel.
	/// Otherwise the side to move has lost: if that side is a human against the computer, the loss
	/// panel shows; otherwise the win panel shows, naming White when Black is to move in a
	/// two-player game.
	/// </summary>
	public void endGame() {
		if (endGameCalled) {
			return;
		}
		endGameCalled = true;
		PlayerPrefs.SetInt ("last_game", 0);
		PlayerPrefs.Save ();
		int ngames = 1 + PlayerPrefs.GetInt ("NGameDone");
		
		if (PluginScript.Instance != null) {
			if (AIPlayBlack) {
				Common.track ("/CountEndGame/AiPlayBlack/difficulty_" + difficulty + "/NGamesDone_" + ngames);
			}
			if (AIPlayWhite) {
				Common.track ("/CountEndGame/AiPlayWhite/difficulty_" + difficulty + "/NGamesDone_" + ngames);
			}
		}
		if (PluginScript.Instance != null) {
			Common.submitScore ("com.renrivan.game.Chess.TotalScore", ngames);
		}
		PlayerPrefs.SetInt ("NGameDone", ngames);

		if (ngames >= 10) {
			Common.achievement("com.renrivan.game.Chess.GameWin10");
		}
		if (ngames >= 50) {
			Common.achievement("com.renrivan.game.Chess.GameWin50");
		}
		if (ngames >= 100) {
			Common.achievement("com.renrivan.game.Chess.GameWin100");
		}
		if (ngames >= 200) {
			Common.achievement("com.renrivan.game.Chess.GameWin200");
		}
		if (ngames >= 1000) {
			Common.achievement("com.renrivan.game.Chess.GameWin1000");
		}

		Piece.touch_enabled = false;
		ui.undoButton.SetActive (false);
		ui.settingsButton.gameObject.SetActive (false);
		ui.statsButton.SetActive (true);
		ui.homeButton.gameObject.SetActive (true);

		if (state == State.Pat) {
			ui.nullJob.gameObject.SetActive (true);
			ui.nullJob.sound1.SetActive(true);
			if (AIPlayBlack || AIPlayWhite) {
				ui.nullJob.difficulty.SetActive (true);
				ui.nullJob.button.SetActive (false);
			} else {
				ui.nullJob.difficulty.SetActive (false);
				ui.nullJob.button.SetActive (true);
				ui.nullJob.points.enabled = false;
			}
			if (AIPlayBlack || AIPlayWhite ) {
				StatPart.draw ();
			}
			if (AIPlayBlack) {
				Common.achievement ("com.renrivan.game.Chess.AiPlayBlack_" + difficulty + "_Pat");
				Common.track ("/EndGame/AiPlayBlack/difficulty_" + difficulty + "/Pat");
			} else if (AIPlayWhite) {
				Common.achievement ("com.renrivan.game.Chess.AiPlayWhite_" + difficulty + "_Pat");
				Common.track ("/EndGame/AiPlayWhite/difficulty_" + difficulty + "/Pat");	
			} else {
				Common.achievement ("com.renrivan.game.Chess.PatTwoPlayers" );
				Common.track ("/EndGame/twoplayers/Pat");
			}
		} else if (WhiteToPlay && AIPlayBlack || !WhiteToPlay && AIPlayWhite) {
			if (AIPlayBlack) {
				Common.track ("/EndGame/AiPlayBlack/difficulty_" + difficulty + "/Lost");
			} else if (AIPlayWhite){
				Common.track ("/EndGame/AiPlayWhite/difficulty_" + difficulty + "/Lost");
			}

			ui.badJob.gameObject.SetActive (true);
			if (AIPlayBlack || AIPlayWhite ) {
				ui.badJob.difficulty.SetActive (true);
				ui.badJob.button.SetActive (false);
			} else {
				ui.badJob.difficulty.SetActive (false);
				ui.badJob.button.SetActive (true);
			}
			if (state == State.TimeOver) {
				ui.badJob.title.text = TextManager.translate["Time Over !"];
				ui.badJob.sound2.SetActive (true);
			} else {
				ui.badJob.title.text = TextManager.translate["Check Mate !"];
				ui.badJob.sound1.SetActive (true);
			}
		} else {
			ui.goodJob.gameObject.SetActive (true);
			if (AIPlayBlack || AIPlayWhite) {
				ui.goodJob.difficulty.SetActive (true);
				ui.goodJob.button.SetActive (false);
			} else {
				ui.goodJob.difficulty.SetActive (false);
				ui.goodJob.button.SetActive (true);
			}
			if (AIPlayBlack || AIPlayWhite) {
				StatPart.won (this);
				if (PlayerPrefs.GetInt ("neverask4rate") != 1) {
					ui.ask4Rate.SetActive (true);
				}
				ui.goodJob.sound1.SetActive (true);
				if (AIPlayBlack) {
					Common.achievement ("com.renrivan.game.Chess.AiPlayBlack_" + difficulty + "_Won");
					Common.track ("/EndGame/AiPlayBlack/difficulty_" + difficulty + "/Won");
				} else if (AIPlayWhite) {
					Common.achievement ("com.renrivan.game.Chess.AiPlayWhite_" + difficulty + "_Won");
					Common.track ("/EndGame/AiPlayWhite/difficulty_" + difficulty + "/Won");
				}
			} else if (!WhiteToPlay) {
				ui.goodJob.points.enabled = false;
				Common.track ("/EndGame/twoplayers/white_wins");
				if (state == State.TimeOver) {
					ui.goodJob.sound2.SetActive (true);
					ui.goodJob.title.text = TextManager.translate ["Whites Wins !\n(Time Over)"];
				} else {
					ui.goodJob.sound1.SetActive (true);
					ui.goodJob.title.text = TextManager.translate ["Whites Wins !"];
				}
			} else {
				ui.goodJob.points.enabled = false;
				Common.track ("/EndGame/twoplayers/blacks_wins");
				if (state == State.TimeOver) {
					ui.goodJob.sound2.SetActive (true);
					ui.goodJob.title.text = TextManager.translate ["Blacks Wins !\n(Time Over)"];
				} else {
					ui.goodJob.sound1.SetActive (true);
					ui.goodJob.title.text = TextManager.translate ["Blacks Wins !"];
				}
			}
		}

		player1.ended ();
		player2.ended ();
	}

	/// <summary>
	/// Reads whether the king of the side to move stands on a square the other colour attacks.
	/// </summary>
	public bool echec() {
		Piece roi = WhiteToPlay ? whiteKing : blackKing;
		bool[][] menaces = WhiteToPlay ? dataMenacesBlack : dataMenacesWhite;
		return menaces [roi.caseX] [roi.caseY];
	}

	/// <summary>
	/// Stops at the first piece of the side to move that reports any move.
	/// </summary>
	public bool noMove() {
		var moves = new List<Move>();
		for (int i = 0; i < li.Count; i++) {
			var p = li[i];
			if ((p.color == Piece.Color.White) == WhiteToPlay) {
				p.allMoves(moves);
				if (moves.Count != 0) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Removes the piece from li, so the next reset drops it from the board, and hands a captured
	/// icon to the side to move, which is still the capturer because the turn has not flipped. The
	/// icon's position and size are mapped from the main camera to the UI camera, and its scale is
	/// taken from the screen offset of one piece-size step. Abs keeps both components positive.
	/// </summary>
	public void capture(Piece p){
		if (p.color == Piece.Color.White && AIPlayWhite && p.kind == Piece.Kind.Reine) {
			Common.achievement ("com.renrivan.game.Chess.AiPlayWhite_" + difficulty +"_QueenDestroyed");
		}
		if (p.color == Piece.Color.Black && AIPlayBlack && p.kind == Piece.Kind.Reine) {
			Common.achievement ("com.renrivan.game.Chess.AiPlayBlack_" + difficulty +"_QueenDestroyed");
		}
		p.GetComponent<UISprite> ().enabled = false;
		p.enabled = false;
		var player = WhiteToPlay ? playerWhite : playerBlack;
		li.Remove (p);
		var go = (GameObject)Instantiate(captureePrefab);
		var old_pos = UICamera.GetComponent<Camera>().ScreenToWorldPoint (mainCamera.GetComponent<Camera>().WorldToScreenPoint (p.transform.position));
		p.transform.localPosition += p.transform.localScale;
		go.transform.parent = player.stack.transform;
		go.transform.position = UICamera.GetComponent<Camera>().ScreenToWorldPoint (mainCamera.GetComponent<Camera>().WorldToScreenPoint (p.transform.position));
		var deltaPos = go.transform.localPosition;
		go.transform.position = old_pos;
		go.transform.localScale = deltaPos - go.transform.localPosition;
		var sprite = go.GetComponent<UISprite>();
		sprite.enabled = false;
		sprite.spriteName = p.ui.spriteName;
		p.transform.parent = null;
		p.transform.localScale = Vector3.zero;
		sprite.enabled = true;
		player.place (go.GetComponent<PieceCapturee>());

		go.transform.localScale = new Vector3 (System.Math.Abs(go.transform.localScale.x), System.Math.Abs(go.transform.localScale.y), go.transform.localScale.z);
	}

	/// <summary>
	/// While true, moves and promotions are not written to the autosave keys.
	/// </summary>
	private bool nosave;

	/// <summary>
	/// Blocks touch until a piece is chosen and sets the promotion key of the pending move to 0, so
	/// if the app stops before a choice, continue_last_game skips the promotion.
	/// </summary>
	public void showPromo(Piece p) {
		Piece.touch_enabled = false;
		promoPiece = p;
		promotionBox.SetActive (true);
		promotionWhite.SetActive (WhiteToPlay);
		promoionBlack.SetActive (!WhiteToPlay);

		if (!nosave) {
			int num = history.Count - 1;
			Debug.Log ("PROMOTION clear num ="+num);
			PlayerPrefs.SetInt ("last_game_"+num+"_promotion",0);
			PlayerPrefs.Save ();
		}
	}
		

	public void onPromotionReine() {
		onPromotion (Piece.Kind.Reine);
	}

	public void onPromotionTour() {
		onPromotion (Piece.Kind.Tour);
	}

	public void onPromotionCavalier() {
		onPromotion (Piece.Kind.Cavalier);
	}

	public void onPromotionFou() {
		onPromotion (Piece.Kind.Fou);
	}

	/// <summary>
	/// Stores the choice for the autosave and on lastMove, which cancelLastMove reads to demote it,
	/// changes the piece that showPromo recorded, rebuilds the board and only then calls
	/// justPlayed, so a promoting move ends its turn here.
	/// </summary>
	public void onPromotion(Piece.Kind p) {
		if (!nosave) {
			int num = history.Count - 1;
			Debug.Log ("PROMOTION : num=" + num);
			PlayerPrefs.SetInt ("last_game_"+num+"_promotion", (int)p);
			PlayerPrefs.Save ();
		}
		lastMove.promotion = p;
		Piece.touch_enabled = true;
		promoPiece.kind = p;
		promotionBox.SetActive (false);
		reset ();
		justPlayed ();
	}

	/// <summary>
	/// Each occupied square sets bit x + 8*y in its colour board and in its kind board; for example
	/// (4, 0) is bit 4 and (4, 7) is bit 60. The castling flags and the side to move are stored as
	/// 0 or 1.
	/// </summary>
	public FingerPrint fingerPrint () {
		var f = new FingerPrint ();
		f.peutPetitRoqueBlancs = petitRoqueBlanc ? 1 : 0;
		f.peutGrandRoqueBlancs = grandRoqueBlanc ? 1 : 0;
		f.peutPetitRoqueNoirs = petitRoqueNoir ? 1 : 0;
		f.peutGrandRoqueNoirs = grandRoqueNoir ? 1 : 0;
		f.white = WhiteToPlay ? 1 : 0;
		for (int x = 0; x < 8; x++) {
			for (int y = 0; y < 8; y++) {
				ulong mask = (1UL << (x + (y * 8)));
				if (dataBoard [x] [y] != null) {
					if (dataBoard [x] [y].color == Piece.Color.White) {
						f.whites |= mask;						
					} else {
						f.blacks |= mask;
					}
					switch (dataBoard [x] [y].kind) {
						case Piece.Kind.Pion:
							f.pions |= mask;
							break;
						case Piece.Kind.Cavalier:
							f.cavals |= mask;
							break;
						case Piece.Kind.Fou:
							f.fous |= mask;
							break;
						case Piece.Kind.Reine:
							f.reine |= mask;
							break;
						case Piece.Kind.Roi:
							f.roi |= mask;
							break;
						case Piece.Kind.Tour:
							f.tours |= mask;
							break;
					}
				}
			}
		}
		return f;
	}
		

	/// <summary>
	/// Duration in seconds of the eased board turn in Update.
	/// </summary>
	private const float time_retournement = 0.7f;

	/// <summary>
	/// Ignored until checksavedGame sets initialized. aiInPlay is raised before the worker starts,
	/// so Update cannot start a second one.
	/// </summary>
	private void AIPlay() {
		if (!initialized) {
			return;
		}
		aiInPlay = true;
		thread = new AIThread (this);
	}
}
