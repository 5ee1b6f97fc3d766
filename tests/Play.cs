using System;
using System.IO;
using Xunit;

// One engine stand-in a process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the host on a fresh prefs file, as `dotnet run --project host FILE` does, and reads what the stand-ins print.
public static class Play
{
    public static Host Start()
    {
        var prefs = Path.GetTempFileName();
        File.Delete(prefs);
        return new Host(prefs, 0.5f);
    }

    // What the stand-ins printed on standard output while the action ran.
    public static string Printed(Action action)
    {
        var old = Console.Out;
        var text = new StringWriter();
        Console.SetOut(text);
        try { action(); } finally { Console.SetOut(old); }
        return text.ToString();
    }

    // Runs "wait 0.5" until the screen shows that text, at most 5 s.
    public static string Until(Host host, string text)
    {
        string screen = "";
        for (int i = 0; i < 10 && !screen.Contains(text); i++) screen = host.Run("wait 0.5");
        return screen;
    }
}
