/*
 * Unity component holding only public references: two labels, two sound objects, a button and a
 * difficulty object.
 */
using UnityEngine;

public class GoodJobScript : MonoBehaviour {
    public UILabel title;
    public UILabel points;
    public GameObject sound1;
    public GameObject sound2;
    public GameObject button;
    public GameObject difficulty;

}
