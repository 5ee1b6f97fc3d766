/*
 * Holds references to three labels and two sprites for display.
 */
using UnityEngine;

public class MovePresentationScript : MonoBehaviour
{
	public UILabel lbl1;
	public UILabel lbl2;
	public UILabel counter;
	public UISprite s1;
	public UISprite s2;	
}
