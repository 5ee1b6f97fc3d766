/*
 * Drives the game from text commands. The constructor resets the engine, sets a 720x1280
 * full-screen Android screen and points the prefs at the given file. It then registers the five
 * scene builders from Scenes, loads "home" and runs frames for the settle time. Run splits a
 * command line into words, and Do turns them into simulated touches, key presses, a one-frame
 * pause or a timed wait. On success Run steps frames for the settle time again and returns
 * Printer's text of the screen. Frames run in real time, about one every 16 ms, and an exception
 * from a frame is written to standard error so the loop keeps going.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

// Does the engine's part: builds the scenes, runs the frames in real time, turns commands into touches and keys.
public class Host
{
    readonly float settle;

    public Host(string prefsFile, float settleSeconds = 1f)
    {
        settle = settleSeconds;
        Engine.Reset();
        Screen.SetResolution(720, 1280, true);
        Application.platform = RuntimePlatform.Android;
        PlayerPrefs.FilePath = prefsFile;
        var plugin = new GameObject("Plugin");
        plugin.AddComponent<PluginScript>();
        // DontDestroyOnLoad keeps the plugin object alive through the scene loads that follow.
        Object.DontDestroyOnLoad(plugin);
        Engine.AddScene("home", Scenes.Home);
        Engine.AddScene("Loading", Scenes.Loading);
        Engine.AddScene("ingame", Scenes.Ingame);
        Engine.AddScene("sceneLoadGame", Scenes.LoadGame);
        Engine.AddScene("stats", Scenes.Stats);
        Application.LoadLevel("home");
        Frames(settle);
    }

    static void Frames(float seconds)
    {
        var sw = Stopwatch.StartNew();
        // The do-while always runs at least one frame, so "wait 0" still steps once. The 16 ms
        // sleep gives roughly 60 frames a second.
        do
        {
            Frame();
            Thread.Sleep(16);
        } while (sw.Elapsed.TotalSeconds < seconds);
    }

    static void Frame()
    {
        try { Engine.Frame(); }
        catch (Exception e) { Console.Error.WriteLine(e); }
    }

    // The n-th active object of that name (a copy's "(Clone)" suffix left out), or null.
    public GameObject Find(string name, int n = 0)
    {
        // Because of short-circuit evaluation, n is only decremented on a match, so n = 1 returns
        // the second matching object and a negative n matches nothing.
        foreach (var go in Engine.Objects)
            if (go != null && go.activeInHierarchy && (go.name == name || go.name == name + "(Clone)") && n-- == 0) return go;
        return null;
    }

    static ChessRules Rules()
    {
        foreach (var go in Engine.Objects)
            if (go != null && go.activeInHierarchy && go.GetComponent<ChessRules>() != null) return go.GetComponent<ChessRules>();
        return null;
    }

    /// <summary>
    /// Lower-case files and digit ranks only: "e2" passes, while "E2" or "e9" fall through to the
    /// name lookup.
    /// </summary>
    static bool IsSquare(string s) { return s.Length == 2 && s[0] >= 'a' && s[0] <= 'h' && s[1] >= '1' && s[1] <= '8'; }

    // A square's centre, as Piece.place puts it, on the screen through the pieces' camera.
    static Vector2 SquarePoint(ChessRules r, string s)
    {
        // The file steps dx from zero() and the rank steps dy with half a step added. For example
        // e2 gives 4·dx across and 1.5·dy up, before the point goes through the rules' transform
        // into world space.
        var local = r.zero() + Vector3.right * r.dx() * (s[0] - 'a') + Vector3.up * r.dy() * (s[1] - '1' + 0.5f);
        return r.mainCamera.GetComponent<Camera>().WorldToScreenPoint(r.transform.TransformPoint(local));
    }

    static void Touch(Vector2 from, Vector2 to)
    {
        UICamera.Press(from);
        Frame();
        // A tap (from == to) skips the drags; otherwise there are four quarter-length drags with a
        // frame after each. The release gets no frame here, so Run's settle frames process it.
        for (int i = 0; i < 4 && from != to; i++)
        {
            UICamera.Drag((to - from) / 4);
            Frame();
        }
        UICamera.Release();
    }

    public string Run(string command)
    {
        var a = command.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string err = Do(a);
        // Errors, and the empty string that quit returns, come back without settling or printing.
        if (err != null) return err;
        Frames(settle);
        return Printer.Print();
    }

    string Do(string[] a)
    {
        if (a.Length == 0) return "commands: tap NAME [N] | tap e2 | drag e2 e4 | key escape | pause | wait SECONDS | quit";
        var r = Rules();
        switch (a[0])
        {
            // Case order matters: while a ChessRules is active, a square-like word taps the board,
            // so an object with such a name can only be tapped by name when no rules are active.
            case "tap" when a.Length >= 2 && IsSquare(a[1]) && r != null:
                var p = SquarePoint(r, a[1]);
                Touch(p, p);
                return null;
            case "tap" when a.Length >= 2:
                // A non-numeric third word falls back to index 0.
                var go = Find(a[1], a.Length > 2 && int.TryParse(a[2], out int n) ? n : 0);
                Camera cam = null;
                // Walks up from the object to the first transform holding a Camera and projects
                // through it. No object or no camera gives the error.
                for (var t = go != null ? go.transform : null; t != null && cam == null; t = t.parent) cam = t.GetComponent<Camera>();
                if (cam == null) return "no object " + a[1] + " on the screen";
                var q = (Vector2)cam.WorldToScreenPoint(go.transform.position);
                Touch(q, q);
                return null;
            case "drag" when a.Length == 3 && IsSquare(a[1]) && IsSquare(a[2]) && r != null:
                Touch(SquarePoint(r, a[1]), SquarePoint(r, a[2]));
                return null;
            case "key" when a.Length == 2 && Enum.TryParse(a[1], true, out KeyCode k):
                Engine.PressKey(k);
                return null;
            case "quit":
                return "";
            case "pause":
                Engine.Pause(true);
                Frame();
                Engine.Pause(false);
                return null;
            // Invariant culture makes "0.5" parse the same under any locale.
            case "wait" when a.Length == 2 && float.TryParse(a[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float s):
                Frames(s);
                return null;
        }
        return "unknown command: " + string.Join(" ", a);
    }
}
