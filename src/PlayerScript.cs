/*
 * Runs one player's header: the name label, the chess clock, the highlight and the stack of pieces
 * that player has captured. remaining holds the seconds left when the current turn began, and
 * timerStart holds the Time.time at which it began, or 0 when the clock is stopped. The time shown
 * is remaining − (Time.time − timerStart). ToPlay starts a turn, justPlayed folds the elapsed time
 * into remaining, and pauseTimer with continueTimer pushes the clock back by the length of a
 * pause. An initialTime of −1 turns the clock off.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerScript : MonoBehaviour
{
	
	public UILabel label;
	public ChessRules rules;
	public bool ai;
	public UILabel name;
	public GameObject bound;
    public float remaining;
    public float timerStart; //heure de départ timer
    public float timerStartPause;

	public static int initialTime = 300;
	/// <summary>
	/// Seconds added to remaining after each move; −1 means no increment.
	/// </summary>
	public static int timeAddon = 5;
	public bool showTimer = true;

	public void showHideTimer ()
	{
		label.enabled = showTimer;
	}
	
	// Use this for initialization
	public void Start ()
	{
		nameMe();
		
		remaining = initialTime;
		label.text = "––:––";
	}

	public void updateChrono()
	{
		if(PlayerScript.initialTime != -1)
		{
			float tPourAffichage = remaining-Time.time +timerStart;
			int tint = (int)Mathf.Round(tPourAffichage);
			label.text = txtFormat.timerMinutes(tint);
		}
	}

	void nameMe ()
	{
		name.text = ai ? eloManager.aiName (ChessRules.difficulty) : TextManager.translate ["Player"];
	}
	
	int n;
	
	// Update is called once per frame
	void Update ()
	{
		++n;
		if (n == 15) 
		{
			nameMe ();
		}
		showHideTimer ();
		
		// Refreshes every fifth frame while a turn is running and not paused, and changes the
		// label only when the rounded second changes. Once time runs out, the shown value is
		// clamped to 0 and rules.timeOver() is called.
		if (n % 5 == 0 && timerStart != 0f && PlayerScript.initialTime != -1) 
		{
			if(timerStartPause == 0f)
			{
				float tPourAffichage = remaining-Time.time +timerStart;
				
				
				if (tPourAffichage < 0) {
					tPourAffichage = 0;
					rules.timeOver ();
				}
				int tint = (int)Mathf.Round(tPourAffichage);
				if (tint != shownSeconds) {
					label.text = txtFormat.timerMinutes(tint);
					shownSeconds = tint;
				}
			}
		}
	}
	
	int shownSeconds;
	
	public bool white;
	
	public UISprite sprite;
	public UISprite bg;
	
	public void bgLightOn ()
	{
		if (white) {
			sprite.spriteName = "Header_White_On";
		} else {
			sprite.spriteName = "Header_Black_On";
		}
		bg.color = UnityEngine.Color.white;
		ReSize();
	}

	public void bgLightOff ()
	{
		if (white) {
			sprite.spriteName = "Header_White_Off";
		} else {
			sprite.spriteName = "Header_Black_Off";
		}
		bg.color = UnityEngine.Color.gray;
		ReSize();
		
	}
	
	void ReSize ()
	{
		var inner = sprite.GetAtlasSprite ().inner;
		var size = inner.size;
		
		sprite.GetComponent<UIStretch>().relativeSize = new Vector2 (size.x / 46, size.y / 63) / 2;
		sprite.GetComponent<UIStretch>().initialSize = size;
		sprite.GetComponent<UIStretch>().Update();
		sprite.GetComponent<UIStretch>().Update();
		sprite.GetComponent<UIStretch>().Update();
	}

	public void EndGame(){
		bgLightOff ();
	}

	public void ToPlay(){
		bgLightOn ();
		timerStart = Time.time;
		
	}

	public void cancel () {
		timerStart = 0;
	}

	public void OtherToPlay(){
		bgLightOff ();
		if(PlayerScript.initialTime != -1)
		{
			label.text = txtFormat.timerMinutes(remaining);
		}
		
	}

	public void justPlayed()
	{
		if (timeAddon != -1) 
		{
			// Example: remaining is 300, the turn began at Time.time 10 and the move was made at
			// 40, so 300 + 5 − 40 + 10 = 275 seconds are left.
			remaining = remaining +timeAddon - Time.time +timerStart;
			timerStart = 0f;
		} else {
			remaining = remaining - Time.time +timerStart;
			timerStart = 0f;
		}
	}

	public void ended()
	{
		timerStart = 0;		
	}

	public void pauseTimer()
	{
		if(timerStart != 0 && timerStartPause == 0)
		{
			timerStartPause = Time.time;
		}
	}
	public void continueTimer()
	{
		if(timerStart != 0 && timerStartPause != 0)
		{
			// Adding the pause length to remaining cancels the time that passed while paused; a
			// 12-second pause adds 12.
			remaining = remaining + Time.time - timerStartPause;
			timerStartPause = 0;
		}
	}

	public GameObject stack;

	public int nPieceCapturees;

	/// <summary>
	/// Lays captured pieces out in rows of five to the left of the stack origin, spaced 30 units
	/// across and 25 down. For index 7: x = 2 − 5 = −3, y = 1, f = −1 − 0.8 = −1.8, so the target
	/// is (−90, −45, 0). Each later piece gets a higher sprite depth so it draws above the earlier
	/// ones.
	/// </summary>
	public void place (PieceCapturee p)
	{
		p.rules = rules;
		int larg = 5;
		int h = 4;
		int x = nPieceCapturees % larg;
		int y = nPieceCapturees / larg;
		x -= larg;
		var f = -y - h / 5f;
		p.target = new Vector3 (x * 30, f * 25, 0);
		p.GetComponent<UISprite> ().depth = nPieceCapturees;
		++nPieceCapturees;
		pieces_capturees.Add (p);
	}
	
	public List<PieceCapturee> pieces_capturees = new List<PieceCapturee>();

}
