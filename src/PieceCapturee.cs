/*
 * Slides a captured piece toward target and shrinks it, blending by deltaTime × 2 each frame. A
 * zero targetScale becomes half the current scale on first use.
 */
using UnityEngine;

public class PieceCapturee : MonoBehaviour {

	public ChessRules rules;
	public Vector3 target = new Vector3();
	public Vector3 targetScale = new Vector3();

	void Start () {
	
	}
	
	void Update () {
		var f = Time.deltaTime * 2;
		this.transform.localPosition = this.transform.localPosition * (1 - f) + target * f;

		if (targetScale == Vector3.zero) {
			targetScale = this.transform.localScale * 0.5f;
		}
		this.transform.localScale = this.transform.localScale * (1 - f) + targetScale * f;
	}
}
