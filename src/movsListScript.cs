/*
 * Replays a recorded game. moves builds a column of rows of two plies each, and the next Update
 * runs makeBoard, which sizes the board, creates the 32 pieces and replays the record. The Metrics
 * methods give each Piece the board origin and square size. play and undo move pieces by matching
 * squares and keep captured pieces on a stack, so undos must come in reverse order of plays.
 * select_ steps between plies with them and slides the rows so the chosen one sits at the
 * container's viewport point; while enabled, the panel slides in and other UICameras lose their
 * event masks.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class movsListScript : MonoBehaviour, Metrics {

    /// <summary>
    /// Captured pieces, hidden, in capture order; undo pops the last one.
    /// </summary>
    private List<Piece> prise = new List<Piece>();
    private Vector2 refPoint;
    public UICamera camera;
    public UIAnchor anchorSelected;
    public UISlicedSprite spriteSelected;
    public GameObject piecePrefab;
    public GameObject movesContainer;
    public GameObject movesModel;
    public UITexture board;
    private List<Piece> li;
    public GameObject pannelPieces;
    public Vector3 zero_;
    public float dx_;
    public float dy_;
    public float boardScale_;

    /// <summary>
    /// Frames since moves ran; makeBoard runs only when it is 0.
    /// </summary>
    private int nupdate;
    private List<Move> li_moves;
    private List<MovePresentationScript> movesList;

    public UIWidget bg;
    
    void Start () {
	}  

    #region implement Metrics

    public Vector3 zero()
    {
        return zero_;
    }

    public float dx()
    {
        return dx_;
    }

    public float dy()
    {
        return dy_;
    }

    public float boardScale()
    {
        return boardScale_;
    }
    #endregion

    void makePieces()
    {
        // Indices 0–15 are white and 16–31 black; 0–7 and 16–23 are back ranks on rows 0 and 7,
        // 8–15 and 24–31 pawns on rows 1 and 6, and the column is the index modulo 8.
        li = new List<Piece>(32);
        for (int i = 0; i < 32; i++)
        {
            GameObject go = GameObject.Instantiate(piecePrefab) as GameObject;
            Piece p = go.GetComponent<Piece>();
            p.metrics = this;
            li.Add(p);
            go.transform.parent = pannelPieces.transform;
            go.transform.localPosition = Vector3.zero;
        }
        // couleur
        for (int i = 0; i < 16; i++)
        {
            li[i].color = Piece.Color.White;
            li[i + 16].color = Piece.Color.Black;
        }
        // pions
        for (int i = 8; i < 16; i++)
        {
            li[i].kind = Piece.Kind.Pion;
            li[i + 16].kind = Piece.Kind.Pion;
        }
        // Tours
        li[0].kind = Piece.Kind.Tour;
        li[7].kind = Piece.Kind.Tour;
        li[16].kind = Piece.Kind.Tour;
        li[23].kind = Piece.Kind.Tour;
        // Cavalier
        li[1].kind = Piece.Kind.Cavalier;
        li[6].kind = Piece.Kind.Cavalier;
        li[17].kind = Piece.Kind.Cavalier;
        li[22].kind = Piece.Kind.Cavalier;
        // Fou
        li[2].kind = Piece.Kind.Fou;
        li[5].kind = Piece.Kind.Fou;
        li[18].kind = Piece.Kind.Fou;
        li[21].kind = Piece.Kind.Fou;
        // Reine
        li[3].kind = Piece.Kind.Reine;
        li[4].kind = Piece.Kind.Roi;
        li[19].kind = Piece.Kind.Reine;
        li[20].kind = Piece.Kind.Roi;

        for (int i = 0; i < 8; i++)
        {
            li[i].caseX = i;
            li[i+8].caseX = i;
            li[i+16].caseX = i;
            li[i+24].caseX = i;

            li[i].caseY = 0;
            li[i + 8].caseY = 1;
            li[i + 16].caseY = 7;
            li[i + 24].caseY = 6;

        }
    }

    public string caseText(int x, int y, Move m)
    {
        if (m.petitRoque) return "O-O";
        if (m.grandRoque) return "O-O-O";
        string[] colstr = new string[] { "a", "b", "c", "d", "e", "f", "g", "h" };
        // Columns 0–7 map to letters and rows are shown 1-based, so (4, 3) gives "e4".
        return colstr[x] + (y + 1);
    }

    public void Update()
    {
        // Recomputed each frame from the board position; on the first frame it still uses the old
        // dx_ and dy_, since makeBoard runs after this line.
        zero_ = new Vector3(board.transform.localPosition.x - 3.5f * dx_, board.transform.localPosition.y - (board.mainTexture.height - 1280) * boardScale_ / 2 - 8 * dy_, 0);

        // Viewport point of the moves container, used by select_ to place the chosen row.
        refPoint = (Vector2)camera.GetComponent<Camera>().WorldToViewportPoint(movesContainer.transform.position);

        if (nupdate == 0)
        {
            makeBoard();
        }

        nupdate++;
    }

    public void makeBoard()
    {
        // Square size is the board's scale per texture pixel times 160: a scale of 512 on a
        // 1024-pixel texture gives 0.5 and squares of 80.
        boardScale_ = board.transform.localScale.x / board.mainTexture.height;
        dx_ = boardScale_ * 160;
        dy_ = boardScale_ * 160;
        makePieces();
        // The first row's anchor is turned off so select_ can move it; the later rows are anchored
        // down the chain from it.
        if (movesList.Count > 0)
        {
            UIAnchor a = movesList[0].GetComponent<UIAnchor>();
            a.enabled = false;
            movesList[0].transform.localPosition = new Vector3(movesList[0].transform.localPosition.x, movesList[0].transform.localPosition.y, 0);
        }
        foreach (MovePresentationScript mps in movesList)
        {
            mps.transform.localPosition = new Vector3(0, mps.transform.localPosition.y, 0);
        }
        // Playing every ply sets each row's sprite to the moving piece's icon; undoing back to
        // index 1 then leaves the board after the first ply.
        for (int i = 0; i < li_moves.Count; i++)
        {
            play(i);
        }
        for (int i = li_moves.Count - 1; i >= 1; i--)
        {
            undo(i);
        }
        select_(0);
    }

    public void moves(List<Move> li_moves)
    {
        // With no moves the highlight is hidden, and makeBoard's select_(0) returns at once.
        if (li_moves.Count == 0)
        {
            spriteSelected.gameObject.SetActive(false);
        }
        this.li_moves = li_moves;
        // One row per two plies, rounded up: 5 plies make 3 rows, the last with its second label
        // and sprite hidden.
        movesList = new List<MovePresentationScript>((li_moves.Count + 1) / 2);

        MovePresentationScript[] allMV = movesContainer.GetComponentsInChildren<MovePresentationScript>();
        foreach (MovePresentationScript mps in allMV) Destroy(mps.gameObject);
        if (li != null) foreach (Piece p in li) Destroy(p.gameObject);
        if (prise != null) foreach (Piece p in prise) Destroy(p.gameObject);

        li = new List<Piece>();
        prise = new List<Piece>();
        // These resets make the next Update rebuild the pieces and replay the new list.
        nupdate = 0;
        selected = -1;

        int i = 0;
        UIWidget uiw_anchored = board;

        for (int it = 0; it < li_moves.Count; it += 2)
        {
            Move m1 = li_moves[it];
            Move m2 = (it + 1 < li_moves.Count) ? li_moves[it + 1] : null;
            i++;

            GameObject go = GameObject.Instantiate(movesModel) as GameObject;
            go.transform.parent = movesContainer.transform;
            go.transform.position = Vector3.zero;
            go.transform.localScale = Vector3.one;
            MovePresentationScript mps = go.GetComponent<MovePresentationScript>();
            // Full-move number: it 0 gives 1, it 2 gives 2.
            mps.counter.text = string.Empty + ((it + 1) / 2 + 1);
            mps.lbl1.text = caseText(m1.toX, m1.toY, m1);
            mps.lbl1.name = "move " + i + " " + mps.lbl1.text;
            if (m2 != null)
            {
                mps.lbl2.text = caseText(m2.toX, m2.toY, m2);
                mps.lbl2.name = "move " + i + " " + mps.lbl2.text;
            }
            else
            {
                mps.lbl2.alpha = 0;
                mps.s2.alpha = 0;
            }

            movesList.Add(mps);

            for(int lbl = 1; lbl <= 2; lbl ++)
            {
                TextScale ts = (lbl == 1 ? mps.lbl1 : mps.lbl2).GetComponent<TextScale>();
                ts.camera = camera.GetComponent<Camera>();
            }
            UIAnchor a = go.GetComponent<UIAnchor>();
            // The first row anchors to the board and each later one to the previous row's s1;
            // inner anchors without a container use bg.
            a.widgetContainer = uiw_anchored;
            UIAnchor[] la = go.GetComponentsInChildren<UIAnchor>();
            foreach (UIAnchor ll in la)
            {
                if (ll.widgetContainer == null)
                {
                    ll.widgetContainer = this.bg;
                }
            }
            uiw_anchored = mps.s1;

            if (i != 1)
            {
                a.dontMoveX = true;
            }
        }
    }

    void play(int index)
    {
        if (index < 0 || index >= li_moves.Count) return;
        Move m = li_moves[index];
        for (int j = 0; j < li.Count; j++)
        {
            // Only the first piece found on the from square moves; the break at the end stops the
            // search.
            if (m.fromX == li[j].caseX && m.fromY == li[j].caseY)
            {
                li[j].caseX = m.toX;
                li[j].caseY = m.toY;
                // Even plies are white and fill s1 of row index/2; odd plies fill s2.
                UISprite us = index % 2 == 0 ? movesList[index / 2].s1 : movesList[index / 2].s2;
                us.spriteName = li[j].ui.spriteName;
                us.MakePixelPerfect();
                if (m.promotion != Piece.Kind.Empty) li[j].kind = m.promotion;
                if (m.p != null)
                {
                    for (int k = 0; k < li.Count; k++)
                    {
                        // The captured piece is looked up on m.p's square, not on the destination,
                        // and the mover is excluded since it already stands on the destination.
                        if (j != k && m.p.caseX == li[k].caseX && m.p.caseY == li[k].caseY)
                        {
                            prise.Add(li[k]);
                            li[k].ui.alpha = 0;
                            li.RemoveAt(k);
                            break;
                        }
                    }
                }
                // roque
                if (m.petitRoque || m.grandRoque)
                {
                    // Kingside castling moves the rook from column 7 to 5, queenside from 0 to 3,
                    // on the king's starting row.
                    int colrook = m.petitRoque ? 7 : 0;
                    int colrookCastled = m.petitRoque ? 5 : 3;
                    for (int k = 0; k < li.Count; k++)
                    {
                        if (colrook == li[k].caseX && m.fromY == li[k].caseY)
                        {
                            li[k].caseX = colrookCastled;
                        }
                    }
                }
                break;
            }
        }
    }

    void undo(int index)
    {
        if (index < 0 || index >= li_moves.Count) return;
        Move m = li_moves[index];
        for (int j = 0; j < li.Count; j++)
        {
            // Finds the piece on the destination square; a promoted piece turns back into a pawn.
            if (m.toY == li[j].caseY && m.toX == li[j].caseX)
            {
                li[j].caseX = m.fromX;
                li[j].caseY = m.fromY;
                if (m.promotion != Piece.Kind.Empty) li[j].kind = Piece.Kind.Pion;
                if (m.p != null)
                {
                    // Takes the latest capture, which matches this ply only when undos run in
                    // reverse order of plays; its square, color and kind come from m.p.
                    Piece p = prise[prise.Count - 1];
                    prise.RemoveAt(prise.Count - 1);
                    p.ui.alpha = 255;
                    p.caseX = m.p.caseX;
                    p.caseY = m.p.caseY;
                    p.color = m.p.color_;
                    p.kind = m.p.kind_;
                    li.Add(p);
                    // réapparait
                }
                if (m.petitRoque || m.grandRoque)
                {
                    int colrook = m.petitRoque ? 7 : 0;
                    int colrookCastled = m.petitRoque ? 5 : 3;
                    for (int k = 0; k < li.Count; k++)
                    {
                        if (colrookCastled == li[k].caseX && m.fromY == li[k].caseY)
                        {
                            li[k].caseX = colrook;
                        }
                    }
                }
                break;
            }
        }
    }

    int selected = -1;

    public void onNext()
    {
        select_(selected + 1);
    }

    public void onPrev()
    {
        select_(selected - 1);
    }

    public void onFst()
    {
        select_(0);
    }

    public void onLst()
    {
        select_(li_moves.Count - 1);
    }

    public void select_(int i)
    {
        if (i >= li_moves.Count) return;
        if (i < 0) return;

        spriteSelected.gameObject.SetActive(true);

        // Going back undoes plies from selected down to i+1, so ply i stays applied; going forward
        // plays up to i.
        if (selected > i)
        {
            for (int it = selected; it > i; it--)
            {
                undo(it);
            }
        }
        else if (selected < i)
        {
            for (int it = selected; it <= i; it++)
            {
                play(it);
            }
        }
        selected = i;
        // White plies (even) pin the highlight's top-right corner and black plies its top-left; i
        // then becomes the row index.
        spriteSelected.pivot = (i % 2 == 1) ? UIWidget.Pivot.TopLeft : UIWidget.Pivot.TopRight;
        i /= 2;

        spriteSelected.transform.localPosition = Vector3.zero;
        anchorSelected.widgetContainer = movesList[i].s1;

        Vector3 world = camera.GetComponent<Camera>().ViewportToWorldPoint(refPoint);
        if (i == 0)
        {
            movesList[0].transform.position = world;
            movesList[0].transform.localPosition = new Vector3(movesList[0].transform.localPosition.x, movesList[0].transform.localPosition.y, 0);
            return;
        }

        // The local shift that puts row i on the reference point is added to row 0, which heads
        // the anchored chain; Z is then forced back to 0 on both.
        Vector3 vol = movesList[i].transform.localPosition;
        movesList[i].transform.position = world;
        Vector3 dif = movesList[i].transform.localPosition - vol;
        movesList[0].transform.localPosition += dif;
        movesList[i].transform.localPosition = new Vector3(movesList[i].transform.localPosition.x, movesList[i].transform.localPosition.y, 0);
        movesList[0].transform.localPosition = new Vector3(movesList[0].transform.localPosition.x, movesList[0].transform.localPosition.y, 0);


    }

    private List<int> list;
    public Camera[] cameras;
    
    void OnEnable()
    {
        // The background starts one screen height up and tweens down to 0 in 0.7 seconds.
        bg.gameObject.transform.localPosition = new Vector3(0, Screen.height, 150);
        TweenPosition.Begin(bg.gameObject, 0.7f, new Vector3(0, 0, 150));
        
        Piece.touch_enabled = false;
        Debug.Log("enable");

        list = new List<int>();
        cameras = Camera.allCameras;
        foreach (Camera c in cameras)
        {
            UICamera uic = c.gameObject.GetComponent<UICamera>();
            if (uic != null)
            {
                if (uic != camera)
                {
                    // Masks are saved only for cameras with a UICamera other than this one, in
                    // array order; OnDisable reads them back with the same filter, so positions
                    // match while the same cameras qualify.
                    list.Add(uic.eventReceiverMask);
                    uic.eventReceiverMask = 0;
                }
            }
        }

    }

    void OnDisable()
    {
        Piece.touch_enabled = true;
        Debug.Log("disable");

        int index = 0;
        foreach (Camera c in cameras)
        {
            UICamera uic = c.gameObject.GetComponent<UICamera>();
            if (uic != null)
            {
                if (uic != camera)
                {
                    uic.eventReceiverMask = list[index++];
                }
            }
        }
    }
}
