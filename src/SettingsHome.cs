/*
 * Adds a loadGame GameObject field to the SettingsScript panel behaviour.
 */
using UnityEngine;

public class SettingsHome : SettingsScript
{
    public GameObject loadGame;
}
