/*
 * Drives the chess game through the Host that Play.Start returns, sending text commands ("tap",
 * "drag", "wait") and reading the returned screen text: board rows, player lines with clocks and
 * captures, the marks line and job messages. Two and One set the static game settings between the
 * menu taps and before "tap Play", and clear ChessRules.savedGame and Piece.selected, which as
 * static fields would otherwise carry over from earlier tests. Setup cuts the board down to named
 * pieces, so rule tests can call Piece and ChessRules directly through Moves and Move instead of
 * going through the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
    /// <summary>
    /// time and addon are written after "tap TwoPlayers" and before "tap Play"; Two(300) starts
    /// both clocks at 300 s, as the clock tests read them.
    /// </summary>
    static Host Two(int time = -1, int addon = 5)
    {
        ChessRules.savedGame = null;
        Piece.selected = null;
        var h = Play.Start();
        h.Run("tap TwoPlayers");
        PlayerScript.initialTime = time;
        PlayerScript.timeAddon = addon;
        h.Run("tap Play");
        return h;
    }

    static Host One(int difficulty)
    {
        ChessRules.savedGame = null;
        Piece.selected = null;
        var h = Play.Start();
        h.Run("tap OnePlayer");
        ChessRules.difficulty = difficulty;
        h.Run("tap Play");
        return h;
    }

    /// <summary>
    /// Finds the game object named "Rules" through the host and returns its ChessRules.
    /// </summary>
    static ChessRules Rules(Host h) { return h.Find("Rules").GetComponent<ChessRules>(); }

    // Keeps one piece per "Ke1"-like entry (upper case white) on that square, takes the others off the board.
    static ChessRules Setup(Host h, params string[] pieces)
    {
        var r = Rules(h);
        var keep = new List<Piece>();
        foreach (var s in pieces)
        {
            // "PNBRQK" gives the index into the kind array: "ke8" upper-cases to 'K', index 5,
            // Roi.
            var kind = new[] { Piece.Kind.Pion, Piece.Kind.Cavalier, Piece.Kind.Fou, Piece.Kind.Tour, Piece.Kind.Reine, Piece.Kind.Roi }["PNBRQK".IndexOf(char.ToUpper(s[0]))];
            // keep stops a second "P" entry from reusing the first pawn; First throws when no
            // unused piece of that kind and colour is left.
            var p = r.li.First(q => !keep.Contains(q) && q.kind == kind && (q.color == Piece.Color.White) == char.IsUpper(s[0]));
            // "e4" gives caseX 4 and caseY 3, both counted from 0.
            p.caseX = s[1] - 'a';
            p.caseY = s[2] - '1';
            p.place();
            keep.Add(p);
        }
        // The other pieces are deactivated and dropped from li before reset, so reset sees only
        // the kept pieces.
        foreach (var p in r.li.Except(keep)) p.gameObject.SetActive(false);
        r.li = keep;
        r.reset();
        return r;
    }

    /// <summary>
    /// dataBoard is indexed by file, then rank; an empty square gives null, as
    /// EnPassantOnlyRightAfter checks.
    /// </summary>
    static Piece At(ChessRules r, string sq) { return r.dataBoard[sq[0] - 'a'][sq[1] - '1']; }

    /// <summary>
    /// Lists the destinations in the order allMoves adds them, joined with spaces; gives "" when
    /// the piece has no move.
    /// </summary>
    static string Moves(ChessRules r, string sq)
    {
        var l = new List<Move>();
        At(r, sq).allMoves(l);
        return string.Join(" ", l.Select(m => "" + (char)('a' + m.toX) + (m.toY + 1)));
    }

    /// <summary>
    /// Plays straight through tryMove, skipping the host and screen, and fails the test if the move
    /// is refused.
    /// </summary>
    static void Move(ChessRules r, string from, string to) { Assert.True(At(r, from).tryMove(to[0] - 'a', to[1] - '1')); }

    /// <summary>
    /// Rank 8 is the line right after the one starting "board ", so rank r is '8' - r lines further
    /// down; each row starts "8 ", so the file sits at 2 + its index. For "e4" that is the fifth
    /// line after "board ", index 6.
    /// </summary>
    static char At(string screen, string sq)
    {
        var lines = screen.Split('\n');
        int b = Array.FindIndex(lines, l => l.StartsWith("board "));
        return lines[b + 1 + '8' - sq[1]][2 + sq[0] - 'a'];
    }

    /// <summary>
    /// Throws when no line starts with start; trailing whitespace is dropped so EndsWith checks
    /// work.
    /// </summary>
    static string Line(string screen, string start) { return screen.Split('\n').First(l => l.StartsWith(start)).TrimEnd(); }

    /// <summary>
    /// The time is the fourth piece between double quotes, read as "mm:ss": "04:58" gives 4 * 60 +
    /// 58 = 298.
    /// </summary>
    static int Clock(string screen, string player)
    {
        var t = Line(screen, player + " ").Split('"')[3];
        return int.Parse(t.Substring(0, 2)) * 60 + int.Parse(t.Substring(3));
    }

    /// <summary>
    /// Each row in Ranks is 10 characters, so the first 40 are ranks 8 to 5; any first black move
    /// changes one of them from the starting position.
    /// </summary>
    static void BlackReplied(Host h, string screen)
    {
        Assert.True(Rules(h).WhiteToPlay);
        Assert.NotEqual("8 rnbqkbnr7 pppppppp6 ........5 ........", Ranks(screen).Substring(0, 40));
    }

    /// <summary>
    /// Keeps only lines that start with a digit 1 to 8 followed by a space, so only board rows are
    /// joined.
    /// </summary>
    static string Ranks(string screen) { return string.Join("", screen.Split('\n').Where(l => l.Length > 2 && l[0] >= '1' && l[0] <= '8' && l[1] == ' ')); }

    /// <summary>
    /// A first tap selects the pawn, a second tap on the target square moves it.
    /// </summary>
    [Fact]
    public void MoveByTap()
    {
        var h = Two();
        h.Run("tap e2");
        var s = h.Run("tap e4");
        Assert.Equal('P', At(s, "e4"));
        Assert.Equal('.', At(s, "e2"));
    }

    [Fact]
    public void MoveByDrag()
    {
        var s = Two().Run("drag g1 f3");
        Assert.Equal('N', At(s, "f3"));
        Assert.Equal('.', At(s, "g1"));
    }

    /// <summary>
    /// e2 e5 is too far for a pawn, e7 e5 is black moving on white's turn, b1 b3 is not a knight
    /// move; none of them changes the board or passes the turn.
    /// </summary>
    [Fact]
    public void IllegalMoveRefused()
    {
        var h = Two();
        var s = h.Run("drag e2 e5");
        Assert.Equal("P.", "" + At(s, "e2") + At(s, "e5"));
        Assert.Equal(Ranks(s), Ranks(h.Run("drag e7 e5")));
        Assert.Equal(Ranks(s), Ranks(h.Run("drag b1 b3")));
        Assert.True(Rules(h).WhiteToPlay);
    }

    [Fact]
    public void ComputerReplies()
    {
        var h = One(6);
        h.Run("drag e2 e4");
        BlackReplied(h, h.Run("wait 2"));
    }

    // Black's only legal moves are the a-pawn's promotions: the computer's choice needs no tap.
    [Fact]
    public void ComputerPromotes()
    {
        var h = One(6);
        Setup(h, "Kf7", "Pg6", "Pc2", "kh8", "pa2");
        h.Run("drag c2 c3");
        var s = h.Run("wait 2");
        Assert.True(Rules(h).WhiteToPlay);
        Assert.Contains(At(s, "a1"), "qrbn");
        Assert.DoesNotContain("[promotion", s);
    }

    // Off a phone at difficulty 3 the computer plays a random legal move after 5 s.
    [Fact]
    public void RandomMoveOffPhone()
    {
        var h = One(3);
        Application.platform = RuntimePlatform.LinuxPlayer;
        h.Run("drag e2 e4");
        h.Run("wait 3.5");
        Assert.False(Rules(h).WhiteToPlay);
        BlackReplied(h, h.Run("wait 2"));
    }

    /// <summary>
    /// After f7 f6, Qh5 gives check along the h5-e8 diagonal.
    /// </summary>
    [Fact]
    public void CheckShown()
    {
        var h = Two();
        h.Run("drag e2 e4");
        h.Run("drag f7 f6");
        Assert.Contains("\"Chess !\"", h.Run("drag d1 h5"));
    }

    /// <summary>
    /// Fool's mate; Play.Printed collects what is printed while the mating move runs, which has to
    /// include the tracking call.
    /// </summary>
    [Fact]
    public void CheckmateEndsGame()
    {
        var h = Two();
        h.Run("drag f2 f3");
        h.Run("drag e7 e5");
        h.Run("drag g2 g4");
        string s = null;
        var printed = Play.Printed(() => s = h.Run("drag d8 h4"));
        Assert.Contains("[goodJob] \"Blacks Wins !\"", s);
        Assert.Contains("Common.track /EndGame/twoplayers/blacks_wins", printed);
    }

    /// <summary>
    /// Qc7 leaves the black king on a8 no legal move while not in check.
    /// </summary>
    [Fact]
    public void StalemateEndsGame()
    {
        var h = Two();
        Setup(h, "Kb6", "Qd7", "ka8");
        h.Run("tap d7");
        Assert.Contains("[nullJob]", h.Run("tap c7"));
    }

    /// <summary>
    /// Taking the last black piece leaves two bare kings.
    /// </summary>
    [Fact]
    public void BareKingsEndGame()
    {
        var h = Two();
        Setup(h, "Kc3", "kh8", "rd4");
        h.Run("tap c3");
        Assert.Contains("[nullJob]", h.Run("tap d4"));
    }

    /// <summary>
    /// The position after g1 f3 is reached for the third time on the ninth move; the loop checks
    /// that no draw is shown before it.
    /// </summary>
    [Fact]
    public void ThreefoldRepetitionEndsGame()
    {
        var h = Two();
        string s = null;
        foreach (var m in "g1 f3,g8 f6,f3 g1,f6 g8,g1 f3,g8 f6,f3 g1,f6 g8,g1 f3".Split(','))
        {
            Assert.DoesNotContain("[nullJob]", s ?? "");
            s = h.Run("drag " + m);
        }
        Assert.Contains("[nullJob]", s);
    }

    /// <summary>
    /// Only the side to move loses time: white's clock drops, black's stays at 300.
    /// </summary>
    [Fact]
    public void ClockCounts()
    {
        var s = Two(300).Run("wait 1.5");
        Assert.InRange(Clock(s, "player1"), 295, 299);
        Assert.Equal(300, Clock(s, "player2"));
    }

    /// <summary>
    /// The 20 s increment is added once white's move is done, less the little time it took.
    /// </summary>
    [Fact]
    public void IncrementAdded()
    {
        var s = Two(300, 20).Run("drag e2 e4");
        Assert.InRange(Clock(s, "player1"), 315, 320);
    }

    // The 2 s with the settings open are not charged to white.
    [Fact]
    public void ClockPausedInSettings()
    {
        var h = Two(300);
        int before = Clock(h.Run("tap Menu"), "player1");
        h.Run("wait 2");
        Assert.InRange(Clock(h.Run("tap Close"), "player1"), before - 1, before);
    }

    /// <summary>
    /// White's 2 s run out during the wait, so black wins on time.
    /// </summary>
    [Fact]
    public void TimeOverEndsGame()
    {
        var s = Two(2).Run("wait 2.5");
        Assert.Contains("[goodJob] \"Blacks Wins ! (Time Over)\"", s);
    }

    /// <summary>
    /// The capture shows in white's captured list; Undo puts both pawns back and empties the list,
    /// and the same capture can be played again.
    /// </summary>
    [Fact]
    public void UndoCapture()
    {
        var h = Two();
        h.Run("drag e2 e4");
        h.Run("drag d7 d5");
        Assert.Contains("Pawn_B", Line(h.Run("drag e4 d5"), "player1"));
        var s = h.Run("tap Undo");
        Assert.Equal('p', At(s, "d5"));
        Assert.Equal('P', At(s, "e4"));
        Assert.EndsWith("captured:", Line(s, "player1"));
        Assert.Contains("Pawn_B", Line(h.Run("drag e4 d5"), "player1"));
    }

    /// <summary>
    /// Castling again after Undo shows that Undo gave back the castling right, not only the
    /// squares.
    /// </summary>
    [Fact]
    public void UndoCastling()
    {
        var h = Two();
        Setup(h, "Ke1", "Rh1", "ke8");
        var s = h.Run("drag e1 g1");
        Assert.Equal("KR", "" + At(s, "g1") + At(s, "f1"));
        s = h.Run("tap Undo");
        Assert.Equal("K..R", "" + At(s, "e1") + At(s, "f1") + At(s, "g1") + At(s, "h1"));
        s = h.Run("drag e1 g1");
        Assert.Equal("KR", "" + At(s, "g1") + At(s, "f1"));
    }

    [Fact]
    public void UndoPromotion()
    {
        var h = Two();
        Setup(h, "Kh1", "Pa7", "kh6");
        h.Run("drag a7 a8");
        Assert.Equal('Q', At(h.Run("tap Queen"), "a8"));
        var s = h.Run("tap Undo");
        Assert.Equal("P.", "" + At(s, "a7") + At(s, "a8"));
    }

    /// <summary>
    /// h1 g1 spends white's turn so that d7 d5 comes just before the en passant capture.
    /// </summary>
    [Fact]
    public void UndoEnPassant()
    {
        var h = Two();
        Setup(h, "Kh1", "Pe5", "kh8", "pd7");
        h.Run("drag h1 g1");
        h.Run("drag d7 d5");
        var s = h.Run("drag e5 d6");
        Assert.Equal("P.", "" + At(s, "d6") + At(s, "d5"));
        s = h.Run("tap Undo");
        Assert.Equal(".pP", "" + At(s, "d6") + At(s, "d5") + At(s, "e5"));
        s = h.Run("drag e5 d6");
        Assert.Equal("P.", "" + At(s, "d6") + At(s, "d5"));
    }

    /// <summary>
    /// One Undo takes back both the computer's reply and white's move, so the starting ranks return
    /// with white to move.
    /// </summary>
    [Fact]
    public void UndoTakesBackComputerReply()
    {
        var h = One(1);
        var start = Ranks(Printer.Print());
        h.Run("drag e2 e4");
        BlackReplied(h, h.Run("wait 2"));
        Assert.Equal(start, Ranks(h.Run("tap Undo")));
        Assert.True(Rules(h).WhiteToPlay);
    }

    /// <summary>
    /// The marks line pairs squares with mark names; after the move only the last-played mark on f3
    /// is left.
    /// </summary>
    [Fact]
    public void LegalMovesMarked()
    {
        var h = Two();
        Assert.Equal("marks: f3 Mark_Move g1 Mark_Selected h3 Mark_Move", Line(h.Run("tap g1"), "marks"));
        Assert.Equal("marks: f3 Mark_LasPlayed", Line(h.Run("tap f3"), "marks"));
    }

    [Fact]
    public void NoMarksWhenLegalMovesOff()
    {
        var h = Two();
        h.Run("tap Menu");
        h.Run("tap LegalMoves");
        h.Run("tap Close");
        Assert.Equal("marks:", Line(h.Run("tap g1"), "marks"));
        var s = h.Run("tap f3");
        Assert.Equal('N', At(s, "f3"));
        Assert.Equal("marks:", Line(s, "marks"));
    }

    // The piece on d4 takes each kind in turn; own pawn d6 blocks, black pawn f6 can be taken.
    [Fact]
    public void PieceMoves()
    {
        var r = Setup(Two(), "Kh1", "Pd4", "Pd6", "Pg2", "ka8", "pf6", "ph3");
        foreach (var (kind, want) in new[] { (Piece.Kind.Cavalier, "b3 b5 c2 c6 e2 e6 f3 f5"), (Piece.Kind.Fou, "a1 a7 b2 b6 c3 c5 e3 e5 f2 f6 g1"),
            (Piece.Kind.Tour, "a4 b4 c4 d1 d2 d3 d5 e4 f4 g4 h4"), (Piece.Kind.Reine, null), (Piece.Kind.Pion, "d5") })
        {
            At(r, "d4").kind = kind;
            r.reset();
            if (want != null) Assert.Equal(want, Moves(r, "d4"));
            else Assert.Equal(22, Moves(r, "d4").Split(' ').Length);
        }
        Assert.Equal("g1 h2", Moves(r, "h1"));
        Assert.Equal("g3 g4 h3", Moves(r, "g2"));
        r.WhiteToPlay = false;
        Assert.Equal("g2 h2", Moves(r, "h3"));
        Assert.Equal("", Moves(r, "d4"));
    }

    // Both sides, then a rook that left and came back, a king that left and came back, a path through check.
    [Fact]
    public void CastlingRights()
    {
        var r = Setup(Two(), "Ke1", "Ra1", "Rh1", "ke8", "ra8", "rh8");
        Assert.Equal("c1 d1 d2 e2 f1 f2 g1", Moves(r, "e1"));
        Move(r, "h1", "h2");
        Move(r, "e8", "e7");
        Move(r, "h2", "h1");
        Move(r, "e7", "e8");
        Assert.Equal("c1 d1 d2 e2 f1 f2", Moves(r, "e1"));
        Move(r, "h1", "h2");
        Assert.Equal("d7 d8 e7 f7 f8", Moves(r, "e8"));
        Move(r, "a8", "d8");
        Assert.Equal("e2 f1 f2", Moves(r, "e1"));
    }

    // d5 can be taken en passant only until white plays another move.
    [Fact]
    public void EnPassantOnlyRightAfter()
    {
        var r = Setup(Two(), "Kh1", "Pe5", "kh8", "pd7", "pf7");
        Move(r, "h1", "g1");
        Move(r, "d7", "d5");
        Assert.Equal("d6 e6", Moves(r, "e5"));
        Move(r, "g1", "h1");
        Move(r, "f7", "f5");
        Assert.Equal("e6 f6", Moves(r, "e5"));
        Move(r, "e5", "f6");
        Assert.Null(At(r, "f5"));
        Assert.Equal(4, r.li.Count);
    }

    /// <summary>
    /// The black king moves between h6 and h5 to hand the turn back; each pawn is promoted with a
    /// different button and the board letter is checked.
    /// </summary>
    [Fact]
    public void PromotionChoices()
    {
        var h = Two();
        var r = Setup(h, "Kh1", "Pa7", "Pb7", "Pc7", "Pd7", "kh6");
        var buttons = new[] { "Queen", "Rook", "Knight", "Bishop" };
        for (int i = 0; i < 4; i++)
        {
            Move(r, "" + (char)('a' + i) + 7, "" + (char)('a' + i) + 8);
            Assert.Equal("QRNB"[i], At(h.Run("tap " + buttons[i]), "" + (char)('a' + i) + 8));
            if (i < 3) Move(r, i % 2 == 0 ? "h6" : "h5", i % 2 == 0 ? "h5" : "h6");
        }
    }

    /// <summary>
    /// The knight is pinned on the b-file by the b8 rook, and the a7 rook covers a1 and a2, so the
    /// king has only c1 and c2.
    /// </summary>
    [Fact]
    public void NoMoveLeavesKingAttacked()
    {
        var r = Setup(Two(), "Kb1", "Nb2", "kh8", "rb8", "ra7");
        Assert.Equal("", Moves(r, "b2"));
        Assert.Equal("c1 c2", Moves(r, "b1"));
    }
}
