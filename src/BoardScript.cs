using UnityEngine;

public class BoardScript : MonoBehaviour {
    public UICamera piecesCamera;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	void OnClick() {
		Vector2 lastTouch=UICamera.lastTouchPosition;
		if (Piece.selected!=null) {
			Piece selected=Piece.selected;
			Ray ray=piecesCamera.GetComponent<Camera>().ScreenPointToRay(lastTouch);
			// calculate the position on the z=0.0 plane
			float zdiff=-ray.origin.z/ray.direction.z;
			Vector3 dest=ray.GetPoint(zdiff);
			Vector3 tmp=selected.transform.position; // move back, 
			// The tap point is held in the piece's position only while dragTo runs, then restored.
			selected.transform.position=dest;
			selected.dragTo();
			selected.transform.position=tmp; // in case we could not move
		}
	}
}
