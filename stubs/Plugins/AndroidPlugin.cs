// Stand-in for the phone's Android plugin: game services (sign-in, achievements, leaderboards) and the store check.
using System;

namespace AndroidPlugin
{
    public static class GameServices
    {
        static bool signedIn;

        public static bool isSignedIn() { return signedIn; }

        public static void signIn()
        {
            Console.WriteLine("GameServices.signIn");
            signedIn = true;
        }

        public static void signOut()
        {
            Console.WriteLine("GameServices.signOut");
            signedIn = false;
        }

        public static class Achievements
        {
            public static void show() { Console.WriteLine("GameServices.Achievements.show"); }
        }

        public static class Leaderboards
        {
            public static void showAll() { Console.WriteLine("GameServices.Leaderboards.showAll"); }
        }
    }

    public static class Core
    {
        public static bool IsAmazon() { return false; }
    }
}
