// Stand-in for the phone's plugin bridge, ads and store promotion: sharing, Facebook, promo, ad banners.
using System;
using UnityEngine;

public class PluginScript : MonoBehaviour
{
    public static PluginScript Instance;

    void Awake() { Instance = this; }

    public string getPName() { return "org.example.chess"; }

    public void share(string text, string title, string subject, string url)
    {
        Console.WriteLine("PluginScript.share \"" + text + "\" \"" + title + "\" \"" + subject + "\" " + url);
    }

    public void showFacebook(string page) { Console.WriteLine("PluginScript.showFacebook " + page); }

    public void showPromo() { Console.WriteLine("PluginScript.showPromo"); }

    public void showLeaderboardAchievements() { Console.WriteLine("PluginScript.showLeaderboardAchievements"); }

    public void hidePub(int id) { Console.WriteLine("PluginScript.hidePub " + id); }

    public void showPub(int id, int x, int y) { Console.WriteLine("PluginScript.showPub " + id + " " + x + " " + y); }
}

public class AppOfTheDayU5
{
    static AppOfTheDayU5 instance;

    public static AppOfTheDayU5 Instance { get { return instance ?? (instance = new AppOfTheDayU5()); } }

    public void Clicked() { Console.WriteLine("AppOfTheDayU5.Clicked"); }
}

public class AdsShower : MonoBehaviour
{
    public bool skip;
}

public class AdsHider : MonoBehaviour
{
    public bool skip;
}
