using UnityEngine;

public class grille : MonoBehaviour {

    public int x;
    public int y;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void place(ChessRules metrics)
    {
        // The y offset of half a cell moves the marker half a square up from the row origin.
        transform.localPosition = metrics.zero() + metrics.dx() * Vector3.right * x + metrics.dy() * Vector3.up * (y + 0.5f);
    }
}
