// Stand-in for the analytics and game-services helper: tracking, achievements, scores, camera shutdown.
using System;
using UnityEngine;

public static class Common
{
    public static void track(string page) { Console.WriteLine("Common.track " + page); }

    public static void achievement(string id) { Console.WriteLine("Common.achievement " + id); }

    public static void submitScore(string board, int score) { Console.WriteLine("Common.submitScore " + board + " " + score); }

    public static void DisableCameras()
    {
        Console.WriteLine("Common.DisableCameras");
        foreach (Camera c in Camera.allCameras)
            c.enabled = false;
    }
}
