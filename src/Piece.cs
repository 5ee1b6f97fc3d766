/*
 * Drives one chess piece on the board: it draws the piece's sprite, eases it toward the square
 * held in caseX and caseY, lets the player drag it, and decides whether a move is legal. A press
 * calls dragBegin, drags move the sprite in screen space, and the release calls dragTo, which
 * reads the square under the sprite and passes it to tryMove. tryMove asks allowedMove, which
 * first checks the piece's own movement pattern. It then tries the move on the shared rules state
 * and rejects it if the mover's king is left threatened. The static selected and expassant fields
 * are shared by all pieces: the first holds the piece being dragged, the second the piece that
 * moved last.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class Piece : MonoBehaviour
{
	public ChessRules rules;
	public Metrics metrics;
	public int caseX, caseY;
	public BoxCollider collider;
	/// <summary>
	/// Global gate read by dragBegin; while it is false no piece can start a drag.
	/// </summary>
	public static bool touch_enabled = true;
	public Kind kind_ = Kind.Pion;
	public Color color_ = Color.Black;
	/// <summary>
	/// Assigning through kind or color refreshes the sprite at once. Writing kind_ or color_
	/// directly leaves the old sprite until resetBitmap runs again.
	/// </summary>
	public Kind kind
	{
		get
		{
			return kind_;
		}
		set
		{
			kind_ = value;
			resetBitmap ();
		}
	}
	
	public Color color
	{
		get
		{
			return color_;
		}
		set
		{
			color_ = value;
			resetBitmap ();
		}
	}

	private UISprite ui_;
	public UISprite ui
	{
		get 
		{
			if (ui_ == null)
				ui_ = GetComponent<UISprite>();
			return ui_;
		}
	}

	/// <summary>
	/// Looks up the sprite name for the current color and kind in the sprite's own atlas, and
	/// resets the collider to a unit cube centred on the piece.
	/// </summary>
	public void resetBitmap ()
	{
		ui.spriteName = PieceSprite.spriteName (color_, kind_, ui.atlas);
		collider.size = new Vector3(1, 1, 1);
		collider.center = new Vector3(0, 0, 0);
	}
	
	public Vector3 normalScale;

	/// <summary>
	/// Counts the frames seen by Update. The first frame loads the sprite, the first nine snap the
	/// piece onto its square, and later frames ease it there.
	/// </summary>
	int n;

	void Update ()
	{
		// Only the side to move, and only when the AI does not play it, gets an active collider,
		// so the other pieces cannot be touched.
		collider.enabled = isDragable ();
		if (metrics == null)
			return;
		++n;
		if (n == 1)
			resetBitmap ();
		
		// While dragged, the piece keeps the position set by OnDrag and the enlarged scale set by
		// dragBegin.
		if (indrag == false) {
			transform.localScale = new Vector3 (160, 160, 1) * metrics.boardScale ();
			normalScale = transform.localScale;
			// Square centre: column caseX times dx and row caseY plus a half times dy, both
			// measured from metrics.zero(). For caseX 2 and caseY 3 this is zero + 2·dx right +
			// 3.5·dy up.
			var t = metrics.zero () + metrics.dx () * Vector3.right * caseX + metrics.dy () * Vector3.up * (caseY + 0.5f);
			if (n < 10) {
				transform.localPosition = t;
			} else {
				gameObject.name = "" + kind + " " + color + " " + caseX + "-" + caseY;
				// Each frame the piece covers a fraction f of the remaining distance. At 60 frames
				// per second f is about 0.25 and is capped to 0.2, so the piece closes a fifth of
				// the gap per frame.
				var f = Time.deltaTime * 15;
				if (f > 0.2f)
					f = 0.2f;
				transform.localPosition = transform.localPosition * (1f - f) + t * f;
			}

			//auto-retournement
			if (rules){
				// In ReversePieces mode a piece is turned 180° when both sides are human and it is
				// black, or when the AI plays its color. In both branches the board parent's
				// rotation is undone first.
				if (rules.mode2players == Mode2Players.ReversePieces){
					transform.localEulerAngles = -rules.board.transform.parent.localEulerAngles + Vector3.back*((ChessRules.AIPlayWhite == false && ChessRules.AIPlayBlack == false && color_ == Color.Black) || (ChessRules.AIPlayWhite == true && color_ == Color.White) ||  (ChessRules.AIPlayBlack == true && color_ == Color.Black) ? 180 : 0);
				}else{
					transform.localEulerAngles = -rules.board.transform.parent.localEulerAngles;
				}
			}
		}
	}

	/// <summary>
	/// Snaps the piece onto its square with no easing, using the same centre formula as Update.
	/// </summary>
	public void place ()
	{
		var t = metrics.zero () + metrics.dx () * Vector3.right * caseX + metrics.dy () * Vector3.up * (caseY + 0.5f);
		transform.localPosition = t;
	}

	public int position_caseX ()
	{
		// Adds 0.5 to round to the nearest column; y needs no offset because positions already sit
		// half a square up. Flooring keeps a drop just off the board's edge off it.
		return (int)System.Math.Floor ((transform.localPosition - metrics.zero ()).x / metrics.dx () + 0.5f);
	}
	
	public int position_caseY ()
	{
		return (int)System.Math.Floor ((transform.localPosition - metrics.zero ()).y / metrics.dy ());
	}
	
	/// <summary>
	/// Acts only after dragBegin has set indrag. It projects the piece to screen space, shifts it
	/// by the pointer delta and projects it back, so the piece follows the pointer at its current
	/// depth. Its sprite depth is raised to 100, above the resting depth of 10 that dragEnd sets.
	/// </summary>
	public void OnDrag (Vector2 delta)
	{
		if (indrag == false)
			return;
		dragued = true;
		var screenPos = rules.mainCamera.GetComponent<Camera>().WorldToScreenPoint (transform.position);
		screenPos += new Vector3 (delta.x, delta.y, 0);
		transform.position = rules.mainCamera.GetComponent<Camera>().ScreenToWorldPoint (screenPos);
		ui.depth = 100;
	}

	public static Piece selected = null;
	
	/// <summary>
	/// A press first ends any selection held by another piece. Pressing the selected piece again
	/// drops it, while pressing any other piece starts a drag. A release tries a move only if
	/// OnDrag actually moved the piece, so a plain tap leaves the piece selected.
	/// </summary>
	public void OnPress (bool pressed)
	{
		if (selected != null && selected != this)
				selected.dragEnd ();
		
		if (pressed) {
			if (selected == this) {
				dragEnd ();
			} else
				dragBegin ();
		} else {
			if (dragued)
				dragTo ();
		}
	}
	
	bool dragued;
	bool indrag = false;
	
	public void dragBegin ()
	{
		// dragued is cleared before the guards, so a drag from an earlier press cannot trigger
		// dragTo on this release.
		dragued = false;
		if (selected != null && selected == this)
			return;
		if (indrag == true) // already
			return;
		if (!touch_enabled)
			return;
		if (!isDragable()) // si pas en mode "drag": fait return
			return;
		rules.Highlight (caseX, caseY);
		indrag = true;
		selected = this;
		// Enlarges the piece by 30% while it is held; dragEnd restores normalScale.
		this.transform.localScale = normalScale * 1.3f;
	}
	
	public void dragEnd ()
	{
		rules.highlightEnd ();
		indrag = false;
		selected = null;
		this.transform.localScale = normalScale;
		ui.depth = 10;
	}
	
	/// <summary>
	/// Reads the square under the sprite. If it differs from the current square, the active touch
	/// is removed and tryMove is called, and the drag ends in every case. An illegal or unchanged
	/// drop leaves caseX and caseY as they were, so Update eases the piece back.
	/// </summary>
	public void dragTo ()
	{
		var px = position_caseX ();
		var py = position_caseY ();
		if (px != caseX || py != caseY) {
			UICamera.RemoveTouch (UICamera.currentTouchID);
			tryMove (px, py);
			dragEnd ();
		} else
			dragEnd (); // cancel
	}
	
	[Serializable] public enum Kind
	{
		Empty = 0,
		Pion = 1,
		Reine = 2,
		Cavalier = 3,
		Tour = 4,
		Fou = 5,
		Roi = 6,
	}
	
	/// <summary>
	/// Colors start at 1, so 0 in a color table means an empty square, which is how ReplayScript
	/// reads piecesColors.
	/// </summary>
	[Serializable] public enum Color
	{
		White = 1,
		Black = 2,

	}

	/// <summary>
	/// Walks from the target (x, y) toward this piece one step at a time and returns true if it
	/// reaches the piece's own square before meeting any occupied square. The target square itself
	/// is not tested here. Example: a rook on (0,0) asked about (0,3) steps with dy -1 through
	/// (0,2) and (0,1), and returns true if both are empty.
	/// </summary>
	private bool check (int x, int y, int dx, int dy)
	{
		for (;;) {
			x += dx;
			y += dy;
			if (x == caseX && y == caseY)
				return true;
			if (rules.dataBoard [x] [y] != null)
				break;
		}
		return false;   
	}

	/// <summary>
	/// Rook pattern: the target must share the piece's column or row, and the step direction points
	/// from the target back toward the piece.
	/// </summary>
	private bool tourMove (int x, int y)
	{
		if (x == caseX)
			return check (x, y, 0, y > caseY ? -1 : 1);
		if (y == caseY)
			return check (x, y, x > caseX ? -1 : 1, 0);
		return false;
	}

	/// <summary>
	/// Bishop pattern: the column and row differences must be equal (one diagonal) or opposite (the
	/// other), and p points back toward the piece. From (2,0) to (5,3) both differences are 3, p is
	/// -1, and check steps through (4,2), (3,1) and (2,0).
	/// </summary>
	private bool fouMove (int x, int y)
	{
		var p = x > caseX ? -1 : 1;
		if (x - caseX == y - caseY)
			return check (x, y, p, p);
		if (x - caseX == caseY - y)
			return check (x, y, p, -p);
		return false;
	}

	/// <summary>
	/// Decides legality in two stages: the piece's own movement pattern on the current board, then
	/// a trial of the move on the shared rules state. It returns false at once when it is not this
	/// color's turn or the target holds a piece of the same color.
	/// </summary>
	private bool allowedMove (int x, int y)
	{
		if (!rules.turn (color_))
			return false;

		var target = rules.dataBoard [x] [y];
		if (target != null)
			if (target.color == this.color)
				return false;
			
		switch (kind_) {
		case Kind.Cavalier:
			{
				// Accepts only a column change of 2 with a row change of 1, or a column change of
				// 1 with a row change of 2. The last test rejects any other column change,
				// including 0.
				if (System.Math.Abs (x - caseX) == 2)
					if (System.Math.Abs (y - caseY) != 1)
						return false;
				if (System.Math.Abs (x - caseX) == 1)
					if (System.Math.Abs (y - caseY) != 2)
						return false;
				if (System.Math.Abs (x - caseX) != 2 && System.Math.Abs (x - caseX) != 1)
					return false;
			}
			break;

		case Kind.Fou:

			if (!fouMove (x, y))
				return false;

			break;

		case Kind.Pion:
			{
				// En passant candidate: an enemy piece standing beside this pawn, in the target
				// column and on the same row, with its passant flag set, while the target square
				// is empty.
				var passant = (caseX == x + 1 || caseX == x - 1) && rules.dataBoard [x] [caseY] != null && rules.dataBoard [x] [caseY].passant && target == null && rules.dataBoard [x] [caseY].color != this.color ? rules.dataBoard [x] [caseY] : null;
				if (passant != null && passant.color == this.color)
					return false;

				if (color_ == Color.White) {
					if (y != caseY + 1) {
						// A two-square advance is allowed only from row 1 to row 3 for white, or
						// from row 6 to row 4 for black, and only with the target and the square
						// between both empty. (y + caseY) / 2 gives the middle row, e.g. (3 + 1) /
						// 2 = 2.
						if (y == 3 && caseY == 1 && target == null && rules.dataBoard [x] [(y + caseY) / 2] == null) {
							// OK
						} else {
							return false;
						}
					}
				} else {
					if (y != caseY - 1) {
						if (y == 4 && caseY == 6 && target == null && rules.dataBoard [x] [(y + caseY) / 2] == null) {
							// OK
						} else {
							return false;
						}
					}
				}

				// A capture must be diagonal, so a piece straight ahead blocks the pawn. A
				// non-capturing move must stay in its column unless an en passant victim exists.
				// In that case the victim becomes the target, so the trial below removes it.
				if (target != null) {
					if (caseX != x + 1 && caseX != x - 1) {
						return false;
					}
				} else {
					if (passant == null) {
						if (x != caseX)
							return false;
					} else {
						// fall back to passant evaluation
						target = passant;
					}
				}

				break;
			}

		case Kind.Reine:
		
			if (!(tourMove (x, y) || fouMove (x, y)))
				return false;
		
			break;

		case Kind.Roi:
		
			// From column 4 on its home row, a king move to column 6 or 2 counts as castling. Its
			// legality then comes entirely from rules.peutRoquer, and the king-safety trial below
			// is skipped.
			if ((x == 6 || x == 2) && caseX == 4 && ((y == 0 && color_ == Color.White) || (y == 7 && color_ == Color.Black))) {
				return rules.peutRoquer (x, color_);
			}

			if (System.Math.Abs (x - caseX) > 1)
				return false;
			if (System.Math.Abs (y - caseY) > 1)
				return false;
		
			break;

		case Kind.Tour:

			if (!tourMove (x, y))
				return false;

			break;
		}

		// Trial move: the piece's coordinates are changed and any captured piece is taken out of
		// rules.li before rules.reset(), and the threat tables are read after that reset. When the
		// king itself moves, whiteKing or blackKing is this piece, so its new square is the one
		// tested.
		var ox = caseX;
		var oy = caseY;

		caseX = x;
		caseY = y;

		int opponentIdx = 0;

		if (target != null) {
			opponentIdx = rules.li.IndexOf (target);
			rules.li.Remove (target);
		}
		rules.reset ();

		bool ok = true;
		if ((color_ == Color.White && rules.dataMenacesBlack [rules.whiteKing.caseX] [rules.whiteKing.caseY]) ||
			(color_ == Color.Black && rules.dataMenacesWhite [rules.blackKing.caseX] [rules.blackKing.caseY]))
						ok = false;

		// Restores the coordinates and reinserts the captured piece at its former index so
		// rules.li keeps its order. It then resets again so the shared state matches the real
		// position.
		caseX = ox;
		caseY = oy;

		if (target != null) {
			rules.li.Insert (opponentIdx, target);
		}
		rules.reset ();

		return ok;
	}
	
	public static Piece expassant = null;

	public bool passant = false;

	/// <summary>
	/// Applies a move that passed allowedMove: it records the move in history and handles en
	/// passant, castling and capture. It also updates the en passant bookkeeping, then either hands
	/// over the turn or, for a pawn reaching the last row, opens promotion.
	/// </summary>
	public bool tryMove (int x, int y)
	{
		if (x < 0 || x > 7 || y < 0 || y > 7)
			return false;
		if (!allowedMove (x, y))
			return false;

		// The Move is built from the old coordinates, before caseX and caseY change below.
		var m = new Move (rules, caseX, caseY, x, y);
		if (kind_ == Kind.Roi || kind_ == Kind.Tour)
			rules.peutPlusRoquer (this, m);

		rules.add_history (m);

		if (this.kind == Kind.Pion) { // passant 
			passant = false;
			// A two-square pawn step marks the pawn as capturable en passant. A diagonal step onto
			// an empty square can only be en passant, so the pawn at (x, caseY) is captured and
			// stored in m.p.
			if (color == Color.White && y == caseY + 2 || color == Color.Black && y == caseY - 2)
				passant = true;
			else {
				if (y != caseY && x != caseX && rules.dataBoard [x] [y] == null) {
					rules.capture (rules.dataBoard [x] [caseY]);
					m.p = rules.dataBoard [x] [caseY];
				}
			}
		}

		if (m.p == null) {
			rules.sounds.move.Play(); 
		} else {
			rules.sounds.pris.Play();
		}

		// Castling moves the king to column 6 or 2 and the rook from column 7 to 5 or from column
		// 0 to 3. caseY is left unchanged because both pieces stay on the home row.
		if (kind_ == Kind.Roi && (x == 6 || x == 2) && caseX == 4) {
			caseX = x;
			
			if (x == 6) {
				rules.dataBoard [7] [caseY].caseX = x - 1;
			} else if (x == 2) {
				rules.dataBoard [0] [caseY].caseX = x + 1;
			}

			m.petitRoque = x == 6;
			m.grandRoque = x == 2;
		} else {
			caseX = x;
			caseY = y;
			var t = rules.dataBoard [x] [y];
			if (t != null)
				rules.capture (t);
		}

		// sauvegarde en cas d'annulation
		m.expassant = Piece.expassant;
		m.expassantBool = Piece.expassant != null ? Piece.expassant.passant : false;
		// The previous mover's passant flag is cleared after being saved in the Move, so only the
		// piece that moved last can still be taken en passant.
		if (Piece.expassant != null)
			Piece.expassant.passant = false;
		Piece.expassant = this;
		
		if (this.kind == Kind.Pion) {
			// A pawn reaching row 0 or 7 opens the promotion choice and returns before
			// rules.reset() and rules.justPlayed().
			if (y == 0 || y == 7) {
				rules.showPromo (this);
				return true;
			}
		}
		rules.reset();
		rules.justPlayed ();
		return true;
	}

	//cette fonction verifie que la piece ci présente et qu'il est bien son tour donc mode de verification 
	public bool isDragable ()
	{
		if (rules == null)
			return false;
		
		// Returns true only when this piece's color is the side to move and the AI does not play
		// that side.
		if (rules.WhiteToPlay ==(color == Piece.Color.White)){
			if(color == Piece.Color.White && ChessRules.AIPlayWhite == true){
				return false;}
			if(color == Piece.Color.Black && ChessRules.AIPlayBlack == true){
				return false;}
			return true;
		}
								
		return false;
	}

	/// <summary>
	/// Marks squares along one ray up to the board edge, including the first occupied square. A
	/// piece standing there, of either color, therefore counts as covered.
	/// </summary>
	private void markMenaces (bool[][] menaces, int x, int y, int dx, int dy)
	{
		for (;;) {
			x += dx;
			y += dy;
			if (!rules.inBoard (x, y))
				break;
			menaces [x] [y] = true;
			if (rules.dataBoard [x] [y] != null)
				break;
		}
	}

	private void markMenacesTour (bool[][] menaces)
	{
		markMenaces (menaces, caseX, caseY, +0, -1);
		markMenaces (menaces, caseX, caseY, +0, +1);
		markMenaces (menaces, caseX, caseY, -1, +0);
		markMenaces (menaces, caseX, caseY, +1, +0);
	}

	private void markMenacesFou (bool[][] menaces)
	{
		markMenaces (menaces, caseX, caseY, -1, -1);
		markMenaces (menaces, caseX, caseY, -1, +1);
		markMenaces (menaces, caseX, caseY, +1, -1);
		markMenaces (menaces, caseX, caseY, +1, +1);
	}

	/// <summary>
	/// Fills a threat table with every square this piece attacks. Pawns mark only their two forward
	/// diagonals, not the square straight ahead. The king marks the 3×3 block around it, its own
	/// square included.
	/// </summary>
	public void markMenaces (bool[][] menaces)
	{
		switch (kind_) {
		case Kind.Cavalier:
			// The two passes, k = -1 and k = 1, cover the eight knight jumps, four per pass.
			for (int k = -1; k <= 1; k += 2) {

				if (rules.inBoard (caseX - 2 * k, caseY - 1))
					menaces [caseX - 2 * k] [caseY - 1] = true;
				if (rules.inBoard (caseX - 2 * k, caseY + 1))
					menaces [caseX - 2 * k] [caseY + 1] = true;
				if (rules.inBoard (caseX - 1 * k, caseY - 2))
					menaces [caseX - 1 * k] [caseY - 2] = true;
				if (rules.inBoard (caseX - 1 * k, caseY + 2))
					menaces [caseX - 1 * k] [caseY + 2] = true;

			}		
			break;

		case Kind.Fou:

			markMenacesFou (menaces);

			break;

		case Kind.Pion:

			if (color_ == Color.White) {
				if (rules.inBoard (caseX - 1, caseY + 1))
					menaces [caseX - 1] [caseY + 1] = true;
				if (rules.inBoard (caseX + 1, caseY + 1))
					menaces [caseX + 1] [caseY + 1] = true;
			} else {
				if (rules.inBoard (caseX - 1, caseY - 1))
					menaces [caseX - 1] [caseY - 1] = true;
				if (rules.inBoard (caseX + 1, caseY - 1))
					menaces [caseX + 1] [caseY - 1] = true;
			}
			break;

		case Kind.Reine:

			markMenacesFou (menaces);
			markMenacesTour (menaces);

			break;

		case Kind.Roi:
			
			for (int i = -1; i <= 1; ++i)
				for (int j = -1; j <= 1; ++j)
			if (rules.inBoard (caseX + i, caseY + j))
						menaces [caseX + i] [caseY + j] = true;						
			break;

		case Kind.Tour:

			markMenacesTour (menaces);

			break;
		}
	}

	/// <summary>
	/// Collects legal moves by testing all 64 squares with allowedMove, and each test runs the
	/// trial with two rules.reset() calls. The list stays empty when it is not this color's turn.
	/// </summary>
	public void allMoves (IList<Move> li)
	{
		for (int i = 0; i < 8; ++i)
			for (int j = 0; j < 8; ++j)
			if (allowedMove (i, j))
				li.Add (new Move (rules, caseX, caseY, i, j));
	}
	
	/// <summary>
	/// Equals, == and != compare by reference only, so these comparisons bypass
	/// UnityEngine.Object's own == overload.
	/// </summary>
	public override bool Equals(object y)
	{
		return object.ReferenceEquals (this, y);
	}
	
	public override int GetHashCode()
	{
		return base.GetHashCode ();
	}
	
	public static bool operator == (Piece x, Piece y)
	{
		return object.ReferenceEquals (x, y);
	}
	
	public static bool operator != (Piece x, Piece y)
	{
		return !object.ReferenceEquals(x, y);
	}
	
	/// <summary>
	/// Reports whether the piece is still travelling to its square. It returns true when metrics is
	/// missing or when the piece is more than √3 (about 1.73) local units from the square centre,
	/// because sqrMagnitude is compared with 3.
	/// </summary>
	public bool inAnim ()
	{
		if (metrics == null)
			return true;
		
		var t = metrics.zero () + metrics.dx () * Vector3.right * caseX + metrics.dy () * Vector3.up * (caseY + 0.5f);
		var d = t - transform.localPosition;
		return d.sqrMagnitude > 3f;
	}
}
