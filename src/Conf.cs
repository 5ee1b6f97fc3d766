/*
 * Runs once in Awake and reads the static isIDTGV, which must already be set: when true it saves
 * neverask4rate as 1, and either switch can destroy this GameObject.
 */
using UnityEngine;

public class Conf : MonoBehaviour
{
    public bool disableOnIDTGV;
    public bool enableOnlyOnIDTGV = false;
    public static bool isIDTGV = false;

    void Awake()
    {
        if (isIDTGV)
        {
            PlayerPrefs.SetInt("neverask4rate", 1);
            PlayerPrefs.Save();
        }

        if (disableOnIDTGV && isIDTGV)
        {
            Destroy(gameObject);
        }
        if (enableOnlyOnIDTGV && !isIDTGV)
        {
            Destroy(gameObject);
        }
    }
}
