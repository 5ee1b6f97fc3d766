/*
 * Drives the app through a Host with text commands (tap, drag, key, wait) and checks the screen
 * text each command returns and the calls captured by Play.Printed. Most tests start from
 * Play.Start, which gives a host on an empty prefs file. Static state such as ChessRules fields,
 * PlayerPrefs and eloManager's cached rating is set or read directly between commands. The rating
 * tests put a SavedGame into ChessRules.savedGame before tapping Play, so a one-player game
 * resumes a few moves before mate or stalemate. End and Ending share that setup, and End calls
 * Rating first so every ending starts from the same rating.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AndroidPlugin;
using UnityEngine;
using Xunit;

public class HomeTests
{
    // Stores that rating and games count in the prefs and clears eloManager's cache, so it loads them.
    static void Rating(int points, int games)
    {
        PlayerPrefs.SetInt("EloPoint", points);
        PlayerPrefs.SetInt("EloNgame", games);
        // The field is private and static, so it is reached by reflection with a null target. If
        // it is renamed, GetField returns null and SetValue throws, which fails every rating test.
        typeof(eloManager).GetField("eloPoint_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
    }

    /// <summary>
    /// Returns a host already in a two-player game at the default clock, for tests that only need
    /// to be in a game.
    /// </summary>
    static Host TwoPlayerGame()
    {
        var host = Play.Start();
        host.Run("tap TwoPlayers");
        host.Run("tap Play");
        return host;
    }

    [Fact]
    public void StartsAtHome()
    {
        // wait 0 advances no time, so this is the screen shown right after start. Trim and
        // removing \r keep the comparison independent of trailing newlines and Windows line
        // endings.
        var screen = Play.Start().Run("wait 0");
        Assert.Equal("scene: home\n[Menu] OnePlayer TwoPlayers Settings PlayServices GameCenter Stats Share Facebook AppOfDay", screen.Trim().Replace("\r", ""));
    }

    [Fact]
    public void OnePlayerGameTakesSideAndDifficulty()
    {
        var host = Play.Start();
        // The one-player settings open at Beginner and White, and each Next tap steps to the
        // following value.
        Assert.Contains("[settingsOnePlayer] DifficultyPrev \"Beginner\" DifficultyNext PlayAsPrev \"White\"", host.Run("tap OnePlayer"));
        host.Run("tap DifficultyNext");
        Assert.Contains("\"Easy\" DifficultyNext PlayAsPrev \"Black\"", host.Run("tap PlayAsNext"));
        host.Run("tap Play");
        // Playing black makes the computer move first, so the test polls until Mark_LasPlayed
        // appears.
        var screen = Play.Until(host, "Mark_LasPlayed");
        Assert.Contains("scene: ingame", screen);
        Assert.Contains("board Wood turned 180", screen);
        Assert.Contains("Mark_LasPlayed", screen);
        Assert.Contains("player2 \"Easy\"", screen);
        // One DifficultyNext from the start gives difficulty 2. The computer takes white because
        // the player chose black.
        Assert.Equal(2, ChessRules.difficulty);
        Assert.True(ChessRules.AIPlayWhite && !ChessRules.AIPlayBlack);
    }

    [Fact]
    public void TwoPlayerGameTakesClockAndIncrement()
    {
        var host = Play.Start();
        host.Run("tap TwoPlayers");
        host.Run("tap TimerNext");
        // IncrementCustom opens a number dialog; after the third Plus it shows 3, and Ok confirms
        // it as the increment next to the 10-minute clock.
        host.Run("tap IncrementCustom");
        host.Run("tap Plus");
        host.Run("tap Plus");
        Assert.Contains("[numberDialog] \"Choose a value\" \"3\"", host.Run("tap Plus"));
        Assert.Contains("TimerPrev \"10\" TimerNext TimerCustom IncrementPrev \"3\"", host.Run("tap Ok"));
        Assert.Contains("player2 \"Player\" \"10:00\"", host.Run("tap Play"));
        // 10:00 less the second used, plus 3.
        Assert.Matches("player1 \"Player\" \"10:0[1-3]\"", host.Run("drag e2 e4"));
        // initialTime is held in seconds: 10 minutes gives 600.
        Assert.Equal(600, PlayerScript.initialTime);
        Assert.Equal(3, PlayerScript.timeAddon);
    }

    [Fact]
    public void BackKeyAtHomeAsksToQuit()
    {
        var host = Play.Start();
        // While the quit dialog is open, tapping OnePlayer does not reach the menu beneath it.
        Assert.Contains("[back] \"Quit?\" Yes No", host.Run("key escape"));
        Assert.DoesNotContain("[settingsOnePlayer]", host.Run("tap OnePlayer"));
        Assert.DoesNotContain("[back]", host.Run("tap No"));
        // No leaves quitRequested false. Only Yes calls Application.Quit, which shows both in the
        // printed text and in the flag.
        Assert.False(Application.quitRequested);
        host.Run("key escape");
        Assert.Contains("Application.Quit", Play.Printed(() => host.Run("tap Yes")));
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void LeaveDialogInGameGoesHome()
    {
        var host = TwoPlayerGame();
        // In a game, escape asks to leave rather than quit. The Home button opens the same dialog,
        // and Yes returns to the home scene.
        Assert.Contains("[backConfirm] \"Leave this game?\" Yes No", host.Run("key escape"));
        Assert.DoesNotContain("[backConfirm]", host.Run("tap No"));
        Assert.Contains("[backConfirm]", host.Run("tap Home"));
        Assert.Contains("scene: home", host.Run("tap Yes"));
    }

    [Fact]
    public void OnlineServicesDialog()
    {
        var host = Play.Start();
        // Sign-in state is static and outlives a host, so the test signs out first. While signed
        // out, Achievements and Leaderboards print nothing.
        if (GameServices.isSignedIn()) GameServices.signOut();
        Assert.Contains("[playServices] \"Connect\"", host.Run("tap PlayServices"));
        Assert.Equal("", Play.Printed(() => { host.Run("tap Achievements"); host.Run("tap Leaderboards"); }));
        host.Run("tap SignIn");
        // Signing in is not immediate, so the test polls until the button reads Disconnect.
        Assert.Contains("[playServices] \"Disconnect\"", Play.Until(host, "Disconnect"));
        Assert.Equal("GameServices.Achievements.show\nGameServices.Leaderboards.showAll\n",
            Play.Printed(() => { host.Run("tap Achievements"); host.Run("tap Leaderboards"); }).Replace("\r", ""));
        Assert.DoesNotContain("[playServices]", host.Run("tap Close"));
    }

    [Fact]
    public void HomeButtonsCallTheServices()
    {
        var host = Play.Start();
        host.Run("tap Settings");
        var printed = Play.Printed(() =>
        {
            // The buttons' effects are only visible as printed calls, so all five taps run inside
            // one capture. Settings is opened first so that Privacy can be reached.
            foreach (var b in new[] { "Share", "Facebook", "Privacy", "AppOfDay", "GameCenter" }) host.Run("tap " + b);
        });
        Assert.Contains("PluginScript.share \"I love playing Chess! I highly recommend you download it: http://goo.gl/EJ4nh\" \"Share Chess\" \"Try Chess\" http://goo.gl/EJ4nh", printed);
        Assert.Contains("PluginScript.showFacebook FACEBOOK_PAGE_ID", printed);
        Assert.Contains("Application.OpenURL http://www.chessgame.example/privacypolicy/", printed);
        Assert.Contains("AppOfTheDayU5.Clicked", printed);
        Assert.Contains("PluginScript.showLeaderboardAchievements", printed);
    }

    [Fact]
    public void RateDialogOpensTheStore()
    {
        var host = Play.Start();
        // Winning a game brings up the rate request. Rate opens the store page and closes the
        // dialog.
        Assert.Contains("[ask4Rate] \"Rate this game?\" Rate Later", End(host, false, Won, "d8 h4", "goodJob"));
        string screen = null;
        var printed = Play.Printed(() => screen = host.Run("tap Rate"));
        Assert.Contains("Application.OpenURL https://play.google.com/store/apps/details?id=org.example.chess", printed);
        Assert.DoesNotContain("[ask4Rate]", screen);
        host = Play.Start();
        // With neverask4rate set to 1, a win no longer asks.
        PlayerPrefs.SetInt("neverask4rate", 1);
        Assert.DoesNotContain("[ask4Rate]", End(host, false, Won, "d8 h4", "goodJob"));
    }

    [Fact]
    public void ResumesTheLastGame()
    {
        // GetTempFileName creates the file, so it is deleted to give Program.Main a prefs path
        // that does not exist yet.
        var prefs = Path.GetTempFileName();
        File.Delete(prefs);
        var old = Console.In;
        // Ends with white's f-pawn taking g8 and promoting to a knight.
        var moves = "e2 e4,e7 e5,h2 h4,g7 g5,h4 g5,f7 f6,g5 f6,a7 a6,f6 f7,e8 e7,f7 g8".Replace(",", "\ndrag ");
        // Program.Main reads its commands from standard input. Console.In is restored in finally
        // even if Main throws. quit ends the run with the game unfinished.
        Console.SetIn(new StringReader("tap TwoPlayers\ntap Play\ndrag " + moves + "\ntap Knight\nquit\n"));
        try { Play.Printed(() => Program.Main(new[] { prefs })); } finally { Console.SetIn(old); }

        // A new host on the same prefs file acts as a restart. The dialog appears during
        // construction, so it is read with Printer.Print rather than from a Run.
        var host = new Host(prefs, 0.5f);
        Assert.Contains("[continuer] \"Continue the last game?\" Continue Dismiss", Printer.Print());
        var screen = host.Run("tap Continue");
        // The N on g8 shows that the knight promotion was stored with the game, so no promotion
        // dialog comes back.
        Assert.Contains("8 rnbq.bNr\n7 .pppk..p\n6 p.......\n5 ....p...\n4 ....P...", screen.Replace("\r", ""));
        Assert.DoesNotContain("[promotion]", screen);

        // Dismiss drops the saved game, so a third host on the same file no longer offers to
        // continue.
        host = new Host(prefs, 0.5f);
        Assert.DoesNotContain("[continuer]", host.Run("tap Dismiss"));
        new Host(prefs, 0.5f);
        Assert.DoesNotContain("[continuer]", Printer.Print());
    }

    // Moves before black's winning Qh4.
    const string Won = "f2f3 e7e5 g2g4";

    // A one-player game at Hard (rating 1800) loaded with those moves, ended by the last move: the screen with that dialog.
    static string End(Host host, bool white, string moves, string last, string dialog)
    {
        // eloManager's cached rating outlives a host, so every ending first resets the rating to
        // 1199 with no games played.
        Rating(1199, 0);
        // Each move is a file letter and rank digit, twice. Subtracting 'a' and '1' gives
        // coordinates from 0, so f2f3 becomes (5,1) to (5,2).
        ChessRules.savedGame = new SavedGame
        {
            aiLvl = 4,
            playedWhite = white,
            moves = moves.Split(' ').Select(m => new Move { fromX = m[0] - 'a', fromY = m[1] - '1', toX = m[2] - 'a', toY = m[3] - '1' }).ToList()
        };
        host.Run("tap OnePlayer");
        // Playing black takes one PlayAsNext from the default White.
        if (!white) host.Run("tap PlayAsNext");
        host.Run("tap Play");
        host.Run("drag " + last);
        // The result dialog can follow the computer's reply, so the test polls for it.
        return Play.Until(host, "[" + dialog + "]");
    }

    // That game's dialog, then the stats scene; a won game's rate dialog is put off first.
    static string Ending(bool white, string moves, string last, string dialog)
    {
        var host = Play.Start();
        var screen = End(host, white, moves, last, dialog);
        // Only a win brings the rate dialog, so only goodJob needs Later before Stats can be
        // tapped.
        if (dialog == "goodJob") host.Run("tap Later");
        return screen + host.Run("tap Stats");
    }

    [Fact]
    public void RatingAfterWonDrawnAndLostGames()
    {
        // Each total is 1199 plus the change shown: 1199+27=1226, 1199+12=1211 and 1199−2=1197.
        var won = Ending(false, Won, "d8 h4", "goodJob");
        Assert.Contains("[goodJob] \"You win !\" \"+27 points\"", won);
        Assert.Contains("[stats] \"1226 points\"", won);
        // Sam Loyd's stalemate in ten.
        var drawn = Ending(true, "e2e3 a7a5 d1h5 a8a6 h5a5 h7h5 h2h4 a6h6 a5c7 f7f6 c7d7 e8f7 d7b7 d8d3 b7b8 d3h7 b8c8 f7g6", "c8 e6", "nullJob");
        Assert.Contains("[nullJob] \"Draw !\" \"+12 points\"", drawn);
        Assert.Contains("[stats] \"1211 points\"", drawn);
        // Fool's mate: the computer answers g4 with Qh4.
        var lost = Ending(true, "f2f3 e7e5", "g2 g4", "badJob");
        Assert.Contains("[badJob] \"Check Mate !\" \"-2 points\"", lost);
        Assert.Contains("[stats] \"1197 points\"", lost);
    }

    [Fact]
    public void RatingFigures()
    {
        // A fresh prefs file keeps these stored ratings from mixing with other tests.
        PlayerPrefs.FilePath = Path.GetTempFileName();
        Func<int, int, int, int[]> game = (points, games, ai) =>
        {
            Rating(points, games);
            eloManager.startGame(ai);
            // Right after startGame, the rating already holds the loss value and is written to
            // prefs with the games count raised by one. draw and won then replace it.
            var r = new[] { eloManager.eloPoint(), PlayerPrefs.GetInt("EloPoint"), PlayerPrefs.GetInt("EloNgame"), 0, 0 };
            eloManager.draw();
            r[3] = eloManager.eloPoint();
            eloManager.won();
            r[4] = PlayerPrefs.GetInt("EloPoint");
            return r;
        };
        // Lost (saved at the start), its games count, then draw and won.
        Assert.Equal(new[] { 1185, 1185, 1, 1200, 1215 }, game(1200, 0, 1200));
        // With 30 games played, the swing shrinks from 15 points to 7 (1200→1193 or 1207), and at
        // 2400 to 5.
        Assert.Equal(new[] { 1193, 1193, 31, 1200, 1207 }, game(1200, 30, 1200));
        Assert.Equal(new[] { 2395, 2395, 31, 2400, 2405 }, game(2400, 30, 2400));
        // Against a computer rated 1600, a loss costs 2 points, a draw gives 12 and a win gives
        // 27. Rated 2100, it gives the same figures, so gaps of 400 and 900 count alike.
        Assert.Equal(new[] { 1198, 1198, 1, 1212, 1227 }, game(1200, 0, 1600));
        Assert.Equal(game(1200, 0, 1600), game(1200, 0, 2100));
        // Against a computer rated 800, a loss costs 27, a draw costs 12 and a win gives 2. Rated
        // 0, the figures match those for 800.
        Assert.Equal(new[] { 1173, 1173, 1, 1188, 1202 }, game(1200, 0, 800));
        Assert.Equal(game(1200, 0, 800), game(1200, 0, 0));
    }
}
