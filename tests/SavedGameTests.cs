/*
 * Checks saving, listing, deleting and loading games through SavedGame and the saved-games
 * screens, and also replay, in-game settings, undo, clock text and sprite names. Boards are
 * compared as eight ranks from 8 down to 1, joined by '/', with '.' for empty squares, uppercase
 * for white and lowercase for black. Board reads that form from a screen, Rows reads it from a
 * SavedGame, and Game builds a SavedGame from it. Saved slots live in PlayerPrefs, so tests that
 * write them first point it at an empty file, either through Play.Start or directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SavedGameTests
{
    /// <summary>
    /// Each rank is 8 characters followed by '/', so a new rank starts every 9 characters.
    /// </summary>
    const string Start = "rnbqkbnr/pppppppp/......../......../......../......../PPPPPPPP/RNBQKBNR";
    const string E4 = "rnbqkbnr/pppppppp/......../......../....P.../......../PPPP.PPP/RNBQKBNR";
    const string D4 = "rnbqkbnr/pppppppp/......../......../...P..../......../PPP.PPPP/RNBQKBNR";
    const string Nf3 = "rnbqkbnr/pppppppp/......../......../......../.....N../PPPPPPPP/RNBQKB.R";
    /// <summary>
    /// Games built by Game leave date unset. They are expected to list with DateTime.FromBinary(0)
    /// in the current culture's short date and time formats.
    /// </summary>
    static readonly string Date = "\"" + DateTime.FromBinary(0).ToShortDateString() + " " + DateTime.FromBinary(0).ToShortTimeString() + "\" ";

    // The board printed under that title, ranks 8 to 1 joined by "/".
    static string Board(string screen, string title)
    {
        var lines = screen.Split('\n');
        // The eight lines after the title are ranks 8 to 1. Substring(2) drops the rank digit and
        // space, so "4 ....P..." becomes "....P...". A missing title gives "".
        int i = Array.FindIndex(lines, l => l.StartsWith(title));
        return i < 0 ? "" : string.Join("/", lines.Skip(i + 1).Take(8).Select(l => l.Substring(2)));
    }

    // A game in the next free slot, its board given as printed; saved by the caller.
    static SavedGame Game(string rows, bool pvp, bool white, string move)
    {
        var g = new SavedGame { pvp = pvp, playedWhite = white, moves = new List<Move>() };
        g.moves.Add(new Move { fromX = move[0] - 'a', fromY = move[1] - '1', toX = move[2] - 'a', toY = move[3] - '1' });
        g.piecesColors = new Piece.Color[8][];
        g.piecesKinds = new Piece.Kind[8][];
        for (int x = 0; x < 8; x++)
        {
            g.piecesColors[x] = new Piece.Color[8];
            g.piecesKinds[x] = new Piece.Kind[8];
            for (int y = 0; y < 8; y++)
            {
                // Rank 7 is the first row of the string, so square (x, y) sits at (7 - y) * 9 + x;
                // e4, which is (4, 3), is at 4 * 9 + 4 = 40.
                char c = rows[(7 - y) * 9 + x];
                if (c == '.') continue;
                g.piecesColors[x][y] = char.IsUpper(c) ? Piece.Color.White : Piece.Color.Black;
                // A kind is the letter's position in PQNRBK plus one, so a pawn is 1 and a king 6.
                // Empty squares keep the default 0.
                g.piecesKinds[x][y] = (Piece.Kind)("PQNRBK".IndexOf(char.ToUpper(c)) + 1);
            }
        }
        g.incrUID();
        return g;
    }

    static string Rows(SavedGame g)
    {
        return string.Join("/", Enumerable.Range(0, 8).Select(r => new string(Enumerable.Range(0, 8).Select(x =>
        {
            // Row r is rank 7 - r, the inverse of Game's indexing. Kind 0 is handled before the
            // lookup, so the leading space in the letter strings is never returned.
            int k = (int)g.piecesKinds[x][7 - r];
            return k == 0 ? '.' : g.piecesColors[x][7 - r] == Piece.Color.White ? " PQNRBK"[k] : " pqnrbk"[k];
        }).ToArray())));
    }

    /// <summary>
    /// Runs the commands in order and returns only the screen from the last one.
    /// </summary>
    static string Run(Host host, params string[] commands)
    {
        string screen = "";
        foreach (var c in commands) screen = host.Run(c);
        return screen;
    }

    // Played as black: the computer's first move is saved.
    [Fact]
    public void SaveButtonStoresTheGameWithItsMovesAndSides()
    {
        var host = Play.Start();
        Run(host, "tap OnePlayer", "tap PlayAsNext", "tap Play");
        // The Save button appears only after the computer's first move, and it is gone again once
        // the game is saved.
        Assert.Contains(" Save ", Play.Until(host, " Save "));
        var screen = host.Run("tap Save");
        Assert.Contains("[SavedMessage] \"Game saved\"", screen);
        Assert.DoesNotContain(" Save ", screen);
        // The first save takes slot 0 and raises the global count to 1.
        Assert.Equal(1, SavedGame.globalUid());
        var g = new SavedGame(0);
        Assert.False(g.pvp);
        Assert.False(g.playedWhite);
        // No difficulty was changed, so this is the default level.
        Assert.Equal(1, g.aiLvl);
        var m = Assert.Single(g.moves);
        // The stored board already contains the computer's move: a white piece on the target
        // square, the source square empty, matching the screen.
        Assert.Equal(Piece.Color.White, g.piecesColors[m.toX][m.toY]);
        Assert.Equal(Piece.Kind.Empty, g.piecesKinds[m.fromX][m.fromY]);
        Assert.Equal(Board(screen, "board "), Rows(g));
    }

    // Slots: 0 one player (e4, as white), 1 two players (Nf3), 2 one player (d4, as black).
    [Fact]
    public void SavedGamesListFiltersPreviewsDeletesAndLoads()
    {
        var host = Play.Start();
        Game(E4, false, true, "e2e4").save();
        Game(Nf3, true, true, "g1f3").save();
        Game(D4, false, false, "d2d4").save();
        Run(host, "tap TwoPlayers", "tap LoadGame");
        var pvp = "Entry 0 index 1 " + Date + "RP....pr/.P....pn/BPN...pb/KP....pk/QP....pq/BP....pb/NP....pn/RP....pr";
        // Entry numbers are counted per list, separate from slot indexes: the two-player list
        // shows only slot 1, as Entry 0.
        var screen = Play.Until(host, pvp);
        Assert.Contains(pvp, screen);
        Assert.DoesNotContain("Entry 1", screen);
        Run(host, "key escape", "tap OnePlayer", "tap LoadGame");
        // The one-player list holds slots 0 and 2. The game saved as black previews with the board
        // turned, white at the top.
        var black = "Entry 1 index 2 " + Date + "\"Child\" RNBKQBNR/PPPP.PPP/......../....P.../......../......../pppppppp/rnbkqbnr";
        screen = Play.Until(host, black);
        Assert.Contains(black, screen);
        Assert.Contains("Entry 0 index 0 " + Date + "\"Child\" " + E4, screen);
        Assert.DoesNotContain("Entry 2", screen);
        // Asked a second time, the dialog alone answers: the entry behind it stays selected.
        Assert.Contains(" selected ", Run(host, "tap Entry", "tap Delete", "tap No", "tap Entry", "tap Entry", "tap Delete", "tap Entry"));
        // Yes deletes slot 0, the e4 game. The later slots move down, so the pvp game becomes slot
        // 0 and the d4 game slot 1, listed here as Entry 0 index 1.
        screen = host.Run("tap Yes");
        Assert.Contains("Entry 0 index 1 ", screen);
        Assert.DoesNotContain("Entry 1", screen);
        Assert.Equal(2, SavedGame.globalUid());
        Assert.True(new SavedGame(0).pvp);
        Assert.Equal(D4, Rows(new SavedGame(1)));
        Assert.Contains("scene: home", host.Run("tap Home"));
        Run(host, "tap OnePlayer", "tap LoadGame");
        Play.Until(host, "Entry 0");
        // Loading puts the stored board on screen unchanged.
        screen = Run(host, "tap Entry", "tap Load");
        Assert.Contains("scene: ingame", screen);
        Assert.Equal(D4, Board(screen, "board "));
    }

    [Fact]
    public void ReplayStepsThroughTheMovesAndCloses()
    {
        var host = Play.Start();
        var screen = Run(host, "tap TwoPlayers", "tap Play", "drag e2 e4", "drag e7 e5", "drag g1 f3", "tap Menu", "tap Replay");
        // Replay lists each move number followed by its moves, and opens on the position after the
        // first move.
        Assert.Contains("[replay] First Prev Next Last Close \"1\" \"e4\" \"e5\" \"2\" \"f3\"", screen);
        const string e5 = "rnbqkbnr/pppp.ppp/......../....p.../....P.../......../PPPP.PPP/";
        Assert.Equal(E4, Board(screen, "replay board"));
        Assert.Equal(e5 + "RNBQKBNR", Board(host.Run("tap Next"), "replay board"));
        // Last shows the same position as the live board.
        Assert.Equal(Board(screen, "board "), Board(host.Run("tap Last"), "replay board"));
        Assert.Equal(e5 + "RNBQKBNR", Board(host.Run("tap Prev"), "replay board"));
        Assert.Equal(E4, Board(host.Run("tap First"), "replay board"));
        screen = Run(host, "tap Close", "drag b8 c6");
        Assert.DoesNotContain("[replay]", screen);
        // After Close the game carries on, and black's knight reaches c6.
        Assert.Contains("6 ..n.....", screen);
        // Shown again after the last move was picked, it starts over at the first move.
        Run(host, "drag f1 c4", "drag a7 a6", "drag c4 f7", "drag e8 f7", "tap Menu", "tap Replay", "tap Last", "tap Close", "drag d2 d3");
        Assert.Equal(E4, Board(Run(host, "tap Menu", "tap Replay"), "replay board"));
    }

    [Fact]
    public void SettingsChangeBoardPiecesTimerSoundAndMode()
    {
        // Volume starts at 1 so that each Sound toggle has a known effect on AudioListener.volume.
        AudioListener.volume = 1;
        var host = Play.Start();
        Run(host, "tap TwoPlayers", "tap Play", "tap Menu");
        // The Rules component gives access to pieces and players beyond what the screen text
        // shows.
        var rules = host.Find("Rules").GetComponent<ChessRules>();
        Assert.Contains("board Marble turned 0", host.Run("tap BoardNext"));
        Assert.Contains("(Elm pieces)", host.Run("tap PiecesNext"));
        // Elm sprite names are Elm_B_ for white or Elm_N_ for black, followed by the kind's name.
        Assert.Equal("Elm_B_Roi", rules.whiteKing.ui.spriteName);
        // Hiding the timer drops the clock text from both headers and turns showTimer off on both
        // players.
        var screen = host.Run("tap ShowTimer");
        Assert.Contains("ShowTimer[ ]", screen);
        Assert.Contains("player1 \"Player\" Header", screen);
        Assert.Contains("player2 \"Player\" Header", screen);
        Assert.False(rules.player1.showTimer || rules.player2.showTimer);
        screen = host.Run("tap ShowTimer");
        // Shown again, player1's clock may have run below 05:00 while player2's still reads 05:00.
        Assert.Matches("player1 \"Player\" \"0[45]:[0-9]{2}\" Header", screen);
        Assert.Matches("player2 \"Player\" \"05:00\" Header", screen);
        Assert.Contains("Sound[ ]", host.Run("tap Sound"));
        Assert.Equal(0, AudioListener.volume);
        host.Run("tap Sound");
        Assert.Equal(1, AudioListener.volume);
        // After ModePrev the board stays turned 0 after white's move. After ModeNext it is turned
        // 180 while black is to play, and back to 0 once black has moved.
        Assert.Contains("turned 0", Run(host, "tap ModePrev", "tap Close", "drag e2 e4"));
        Assert.Contains("turned 180", Run(host, "tap Menu", "tap ModeNext"));
        Assert.Contains("turned 0", Run(host, "tap Close", "drag e7 e5", "wait 0.5"));
    }

    [Fact]
    public void ApplyStartsANewGameAtTheChosenDifficulty()
    {
        var host = Play.Start();
        Run(host, "tap OnePlayer", "tap Play", "drag e2 e4");
        Assert.Contains("Header_White_On", Play.Until(host, "Header_White_On"));
        Run(host, "tap Menu", "tap DifficultyNext");
        // Apply restarts the game: the board is back at the start and the opponent reads Easy,
        // difficulty 2.
        var screen = host.Run("tap Apply");
        Assert.Equal(Start, Board(screen, "board "));
        Assert.Contains("player2 \"Easy\"", screen);
        Assert.Equal(2, ChessRules.difficulty);
    }

    [Fact]
    public void UndoAfterAKnightMoveLeavesAKnight()
    {
        var host = Play.Start();
        var screen = Run(host, "tap TwoPlayers", "tap Play", "drag g1 f3");
        Assert.Equal(Nf3, Board(screen, "board "));
        // The undone board must match Start exactly, with the knight back on g1 and f3 empty.
        Assert.Equal(Start, Board(host.Run("tap Undo"), "board "));
    }

    [Fact]
    public void TimerMinutesShowsMinutesAndSeconds()
    {
        // Seconds show as mm:ss, and minutes never wrap into hours, so 6000 s reads 100:00.
        // Fractions round to the nearest second with halves to even: 2.5 gives 00:02, 3.5 gives
        // 00:04, and 59.6 becomes 60, which reads 01:00.
        Assert.Equal("00:00", txtFormat.timerMinutes(0));
        Assert.Equal("00:59", txtFormat.timerMinutes(59));
        Assert.Equal("01:00", txtFormat.timerMinutes(60));
        Assert.Equal("02:05", txtFormat.timerMinutes(125));
        Assert.Equal("100:00", txtFormat.timerMinutes(6000));
        Assert.Equal("00:02", txtFormat.timerMinutes(2.5f));
        Assert.Equal("00:04", txtFormat.timerMinutes(3.5f));
        Assert.Equal("01:00", txtFormat.timerMinutes(59.6f));
    }

    [Fact]
    public void SpriteNamesFollowTheAtlas()
    {
        // The kinds are listed in the same order as the plain names and the letters PQNRBK.
        var kinds = new[] { Piece.Kind.Pion, Piece.Kind.Reine, Piece.Kind.Cavalier, Piece.Kind.Tour, Piece.Kind.Fou, Piece.Kind.Roi };
        var plain = new[] { "Pawn", "Queen", "Knight", "Rook", "Bishop", "King" };
        var elm = new GameObject("Elm").AddComponent<UIAtlas>();
        // This atlas holds every Elm sprite, named Elm_B_ for white or Elm_N_ for black followed
        // by the kind.
        elm.spriteList = kinds.SelectMany(k => new[] { "Elm_B_" + k, "Elm_N_" + k }).Select(n => new UIAtlas.Sprite { name = n }).ToList();
        // Holds only the black king's Elm sprite: that one is taken, the others fall back to the plain names.
        var classic = new GameObject("Classic").AddComponent<UIAtlas>();
        classic.spriteList = new List<UIAtlas.Sprite> { new UIAtlas.Sprite { name = "Elm_N_Roi" } };
        for (int i = 0; i < 6; i++)
        {
            Assert.Equal("Elm_B_" + kinds[i], PieceSprite.spriteName(Piece.Color.White, kinds[i], elm));
            Assert.Equal("Elm_N_" + kinds[i], PieceSprite.spriteName(Piece.Color.Black, kinds[i], elm));
            // When the atlas lacks the Elm name, the plain name is used with _W or _B.
            Assert.Equal(plain[i] + "_W", PieceSprite.spriteName(Piece.Color.White, kinds[i], classic));
            // i < 5 skips the king, whose black Elm sprite is in the classic atlas and is checked
            // below.
            if (i < 5) Assert.Equal(plain[i] + "_B", PieceSprite.spriteName(Piece.Color.Black, kinds[i], classic));
        }
        Assert.Equal("Elm_N_Roi", PieceSprite.spriteName(Piece.Color.Black, Piece.Kind.Roi, classic));
    }

    [Fact]
    public void SaveLoadAndDeleteMoveLaterSlotsDown()
    {
        var prefs = Path.GetTempFileName();
        File.Delete(prefs);
        // Points PlayerPrefs at an empty file directly, without a host.
        PlayerPrefs.FilePath = prefs;
        Game(E4, false, true, "e2e4").save();
        // The second game gets values other than the defaults in every field, so reading it back
        // shows that each field is stored.
        var g = Game(Nf3, true, false, "e7e8");
        g.moves[0].promotion = Piece.Kind.Cavalier;
        g.aiLvl = 5;
        g.petitRoqueBlanc = g.grandRoqueNoir = g.whiteToPlay = true;
        g.date = 1234567;
        g.timeWhite = 12.5f;
        g.timeBlack = 7.25f;
        g.timeAddonWhite = 3;
        g.timeInitial = 600;
        g.save();
        Game(D4, false, true, "d2d4").save();
        // Three saves give a count of 3: two one-player games and one pvp game.
        Assert.Equal(3, SavedGame.globalUid());
        Assert.Equal(2, SavedGame.nai());
        Assert.Equal(1, SavedGame.npvp());
        PlayerPrefs.FilePath = prefs; // read back from the file
        // Slot 1 holds the game whose fields were set.
        var r = new SavedGame(1);
        Assert.Equal(Nf3, Rows(r));
        Assert.Equal(new object[] { true, false, 5, true, false, true, false, true, 1234567L, 12.5f, 7.25f, 3f, 600f },
            new object[] { r.pvp, r.playedWhite, r.aiLvl, r.petitRoqueBlanc, r.petitRoqueNoir, r.grandRoqueNoir, r.grandRoqueBlanc, r.whiteToPlay, r.date, r.timeWhite, r.timeBlack, r.timeAddonWhite, r.timeInitial });
        var m = Assert.Single(r.moves);
        // e7e8 is (4, 6) to (4, 7).
        Assert.Equal(new[] { 4, 6, 4, 7 }, new[] { m.fromX, m.fromY, m.toX, m.toY });
        Assert.Equal(Piece.Kind.Cavalier, m.promotion);
        // delete takes the slot from the entry's index, here 0.
        var entry = new GameObject("Entry").AddComponent<ReplayScript>();
        entry.index = 0;
        SavedGame.delete(entry);
        // After the delete, the later slots move down one place, and the moved game keeps its
        // promotion.
        Assert.Equal(2, SavedGame.globalUid());
        Assert.Equal(Nf3, Rows(new SavedGame(0)));
        Assert.Equal(Piece.Kind.Cavalier, new SavedGame(0).moves[0].promotion);
        Assert.Equal(D4, Rows(new SavedGame(1)));
    }
}
