using System;
using System.IO;
using UnityEngine;

// The start: `dotnet run --project host [prefs-file]`, then one command a line on standard input.
public static class Program
{
    public static void Main(string[] args)
    {
        var prefs = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".chess-prefs");
        var host = new Host(prefs);
        Console.WriteLine(Printer.Print());
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
            Console.WriteLine(host.Run(line));
        PlayerPrefs.Save(); // the engine writes the prefs when the app quits
    }
}
