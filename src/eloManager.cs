/*
 * Keeps the player's Elo rating in static fields saved to PlayerPrefs. startGame rates the coming
 * game against the AI's rating, precomputes the won, drawn and lost results, and stores the lost
 * one at once, so an unfinished game counts as a loss until won or draw overwrites it. OnEnable
 * writes the current rating and the three changes into labels.
 */
using UnityEngine;

public class eloManager : MonoBehaviour {

    // points elo

    static int eloPoint_;
    static int ngame;

    // Valeurs
    public UILabel wonLabel;
    static int wonValAdd;
    static int wonVal;
    public UILabel drawLabel;
    static int drawVal;
    static int drawValAdd;
    public UILabel lostLabel;
    static int lostVal;
    static int lostValAdd;

    public UILabel currentLabel;

    /// <summary>
    /// Reads PlayerPrefs only while the cached rating is 0, and loads the game count in that same
    /// branch; a missing or zero rating becomes 1199.
    /// </summary>
    public static int eloPoint()
    {
        if (eloPoint_ == 0)
        {
            eloPoint_ = PlayerPrefs.GetInt("EloPoint");
            ngame = PlayerPrefs.GetInt("EloNgame");
        }
        if (eloPoint_ == 0)
        {
            eloPoint_ = 1199;
        }
        return eloPoint_;
    }

    public static void reset()
    {
        eloPoint_ = 1199;
        PlayerPrefs.SetInt("EloPoint", eloPoint_);
        PlayerPrefs.SetInt("EloNgame", 0);
        PlayerPrefs.Save();
    }

    public static void won()
    {
        eloPoint_ = wonVal;
        PlayerPrefs.SetInt("EloPoint", wonVal);
        PlayerPrefs.Save();
    }
    public static void draw()
    {
        eloPoint_ = drawVal;
        PlayerPrefs.SetInt("EloPoint", drawVal);
        PlayerPrefs.Save();
    }

    public static void startGame(int eloIA)
    {
        eloPoint();
        float d = eloPoint_ - eloIA;
        if (d > 400) d = 400;
        if (d < -400) d = -400;
        // Expected score 1/(1+10^(-d/400)); with d clamped to ±400 it stays between 1/11 and
        // 10/11. Example: rating 1199 against 1200 gives d = -1 and W ≈ 0.4986.
        float W = 1 / (1 + Mathf.Exp(Mathf.Log(10) * -d / 400));

        int K = (ngame < 30 ? 30 : (eloPoint_ < 2400 ? 15 : 10));


        wonValAdd = (int)(K * (1.0f - W));
        drawValAdd = (int)(K * (0.5f - W));
        // Casts truncate toward zero: with K = 30 and W ≈ 0.4986, a win adds 15, a draw 0 and a
        // loss -14.
        lostValAdd = (int)(K * (0.0f - W));


        wonVal = eloPoint_ + wonValAdd;
        drawVal = eloPoint_ + drawValAdd;
        lostVal = eloPoint_ + lostValAdd;

        eloPoint_ = lostVal;
        PlayerPrefs.SetInt("EloPoint", lostVal);
        ngame++;
        PlayerPrefs.SetInt("EloNgame", ngame);
        PlayerPrefs.Save();
    }

    void OnEnable()
    {
        eloPoint();

        if (currentLabel != null)
        {
            currentLabel.text = string.Empty + eloPoint_ + " " + TextManager.translate["points"];
        }
        if (lostLabel != null)
        {
            lostLabel.text = string.Empty + lostValAdd + " " + TextManager.translate["points"];
        }
        if (drawLabel != null)
        {
            drawLabel.text = (drawValAdd < 0 ? string.Empty : "+") + drawValAdd + " " + TextManager.translate["points"];
        }
        if (wonLabel != null)
        {
            wonLabel.text = string.Empty + "+" + wonValAdd + " " + TextManager.translate["points"];
        }
    }

    public static int eloofIA(int ia)
    {
        if (ia == 0) return 800;
        if (ia == 1) return 1000;
        if (ia == 2) return 1200;
        if (ia == 3) return 1600;
        if (ia == 4) return 1800;
        if (ia == 5) return 2000;
        if (ia == 6) return 2100;
        if (ia == 7) return 2200;
        return 1000;
    }

    public static string aiName(int ia)
    {
        string[] il = new string[] { "Child", "Beginner", "Easy", "Medium", "Hard", "Expert", "Master" };
        if (ia < 0) ia = 0;
        // Indices past the last name clamp to it, so level 7 of eloofIA shows the same name as
        // level 6.
        if (ia >= il.Length) ia = il.Length - 1;
        return TextManager.translate[il[ia]];
    }
}
