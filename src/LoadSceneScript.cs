/*
 * LoadLevel stores the target in a static, disables cameras and opens the Loading scene, whose
 * Update then starts one async load of that target.
 */
using System;
using UnityEngine;
using AndroidPlugin;

public class LoadSceneScript : MonoBehaviour
{
    bool loaded;
    static string levelToLoad = "home";

    void Update()
    {
        if (loaded) return;

        Application.LoadLevelAsync(levelToLoad);
        loaded = true;
    }

    public static void LoadLevel(String i)
    {
        levelToLoad = i;
        Common.DisableCameras();
        Application.LoadLevel("Loading");
    }

}
