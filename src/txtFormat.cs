/*
 * Sets a label once at start from a translated format with up to three translated substitutions,
 * and formats second counts as zero-padded minutes:seconds.
 */
using UnityEngine;

public class txtFormat : MonoBehaviour {

	public string format;
	public string param1;
	public string param2;
	public string param3;
	public UILabel lbl;

	public static string timerMinutes(float s) {
		return timerMinutes((int) Mathf.Round(s));
	}

	public static string timerMinutes(int secondes) {
		int min = secondes / 60;
		secondes = secondes % 60;
		// For example, 125 seconds gives "02:05", and 6000 gives "100:00".
		return (min < 10 ? "0" : "") + min + ":" + (secondes < 10 ? "0" : "") + secondes;
	}

	// Use this for initialization
	public void Start () {
		string txt = TextManager.translate[format];
		if (param1 != null) {
			// Each placeholder receives the translation of its param key, not the key itself.
			txt = txt.Replace ("%1$s", TextManager.translate [param1]);
		}
		if (param2 != null) {
			txt = txt.Replace ("%2$s", TextManager.translate [param2]);
		}
		if (param3 != null) {
			txt = txt.Replace ("%3$s", TextManager.translate [param3]);
		}
		lbl.text = txt;
	}
}
