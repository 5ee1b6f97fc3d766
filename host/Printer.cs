/*
 * Renders the current screen as text, built from the active objects in Engine.Objects. Print
 * writes the scene name, then one line per panel with the visible label texts and the names of
 * enabled colliders, including checkbox state. Next it writes, for each active ChessRules, an 8x8
 * board, its marks and both players, then each replay board, then one line per saved-game entry
 * with its preview board. Piece letters come from sprite names through Letter, and boards are char
 * grids indexed [file, rank].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

// Prints what the screen shows: the scene, the open panels, the boards, marks, players and saved games.
public static class Printer
{
    /// <summary>
    /// Plain and Kinds are index-aligned with "PNBRQK": the i-th name in either list maps to the
    /// i-th letter.
    /// </summary>
    static readonly string[] Plain = { "Pawn", "Knight", "Bishop", "Rook", "Queen", "King" };
    static readonly string[] Kinds = { "Pion", "Cavalier", "Fou", "Tour", "Reine", "Roi" };

    static bool Shown(GameObject go) { return go != null && go.activeInHierarchy; }

    static bool Under(Transform t, Transform parent)
    {
        for (; t != null; t = t.parent)
            if (t == parent) return true;
        return false;
    }

    static IEnumerable<T> All<T>() where T : Component
    {
        return Engine.Objects.Where(Shown).Select(go => go.GetComponent<T>()).Where(c => c != null);
    }

    // The letter a piece sprite stands for: KQRBNP white, kqrbnp black.
    static char Letter(string sprite)
    {
        if (sprite == null) return '?';
        bool elm = sprite.StartsWith("Elm_");
        // Elm names skip six characters ("Elm_", a colour letter and an underscore), and other
        // names drop their two-character colour suffix. So "Elm_B_Reine" gives "Reine", which
        // becomes 'Q' and stays upper case because sprite[4] is 'B', while "Knight_B" gives 'n'.
        string kind = elm ? sprite.Substring(6) : sprite.Substring(0, Math.Max(0, sprite.Length - 2));
        // A name sits in at most one list, so Max picks its index over the other list's -1.
        int i = Math.Max(Array.IndexOf(Plain, kind), Array.IndexOf(Kinds, kind));
        if (i < 0) return '?';
        char c = "PNBRQK"[i];
        return (elm ? sprite[4] == 'B' : sprite.EndsWith("_W")) ? c : char.ToLower(c);
    }

    static string Square(int x, int y) { return "" + (char)('a' + x) + (y + 1); }

    static char[,] Empty()
    {
        var b = new char[8, 8];
        for (int i = 0; i < 64; i++) b[i % 8, i / 8] = '.';
        return b;
    }

    static void Put(char[,] b, int x, int y, char c)
    {
        // Coordinates off the board are dropped rather than written.
        if (x >= 0 && x < 8 && y >= 0 && y < 8) b[x, y] = c;
    }

    static void Board(StringBuilder sb, string title, IEnumerable<Piece> pieces)
    {
        var b = Empty();
        // Only enabled pieces with an enabled, non-transparent sprite are drawn. Rank 8 is printed
        // first and file a on the left.
        var drawn = pieces.Where(p => p.enabled && p.ui.enabled && p.ui.alpha > 0).ToList();
        foreach (var p in drawn) Put(b, p.position_caseX(), p.position_caseY(), Letter(p.ui.spriteName));
        sb.AppendLine(title + (drawn.Any(p => (p.ui.spriteName ?? "").StartsWith("Elm_")) ? " (Elm pieces)" : ""));
        for (int y = 7; y >= 0; y--)
        {
            sb.Append(y + 1).Append(' ');
            for (int x = 0; x < 8; x++) sb.Append(b[x, y]);
            sb.AppendLine();
        }
        sb.AppendLine("  abcdefgh");
    }

    static string Text(UILabel l) { return "\"" + l.text.Replace("\n", " ") + "\""; }

    static GameObject PanelOf(GameObject go)
    {
        for (var t = go.transform; t != null; t = t.parent)
            if (t.GetComponent<Panel>() != null) return t.gameObject;
        return null;
    }

    public static string Print()
    {
        var sb = new StringBuilder();
        sb.AppendLine("scene: " + Application.loadedLevelName);
        var items = new Dictionary<GameObject, List<string>>();
        foreach (var go in Engine.Objects.Where(Shown))
        {
            // Objects are grouped by their nearest Panel ancestor, which includes the panel
            // itself; objects outside any panel are skipped.
            var p = PanelOf(go);
            if (p == null) continue;
            if (!items.ContainsKey(p)) items[p] = new List<string>();
            var l = go.GetComponent<UILabel>();
            if (l != null && l.enabled && l.alpha > 0 && l.text != "") items[p].Add(Text(l));
            var box = go.GetComponent<BoxCollider>();
            var chk = go.GetComponent<UICheckbox>();
            // Any enabled BoxCollider counts as tappable, which is the name Host's tap command
            // looks up.
            if (box != null && box.enabled) items[p].Add(go.name + (chk == null ? "" : chk.isChecked ? "[x]" : "[ ]"));
        }
        foreach (var kv in items) sb.AppendLine("[" + kv.Key.name + "] " + string.Join(" ", kv.Value));

        foreach (var r in All<ChessRules>())
        {
            var parent = r.board.transform.parent;
            // The rotation is rounded and then taken mod 360, so 359.7 rounds to 360 and prints 0.
            // Only pieces parented directly to the rules object are drawn.
            Board(sb, "board " + r.board.mainTexture.name + " turned " + (int)Mathf.Round(parent.localEulerAngles.z) % 360, All<Piece>().Where(p => p.transform.parent == r.transform));
            if (r.highlight != null)
                sb.AppendLine("marks:" + string.Concat(r.highlight.SelectMany(c => c).Where(s => s != null && s.enabled).Select(s => " " + Square(s.GetComponent<grille>().x, s.GetComponent<grille>().y) + " " + s.spriteName)));
            foreach (var pl in new[] { r.player1, r.player2 })
                sb.AppendLine(pl.gameObject.name + " " + Text(pl.name) + (pl.label.enabled ? " " + Text(pl.label) : "") + " " + pl.sprite.spriteName + " captured:" +
                    string.Concat(All<UISprite>().Where(s => s.enabled && s.transform.parent == pl.stack.transform).Select(s => " " + s.spriteName)));
        }
        foreach (var m in All<movsListScript>())
            Board(sb, "replay board", All<Piece>().Where(p => p.transform.parent == m.pannelPieces.transform));
        int k = 0;
        foreach (var e in All<ReplayScript>())
        {
            var b = Empty();
            // fs is local units per square. With the 1280-wide preview texture and x-scale 128
            // built in Scenes, 160/1280*128 = 16, so a sprite at (16, -56) maps to x 0, y 0,
            // square a1.
            float fs = 160f / e.ChessBoard.mainTexture.width * e.ChessBoard.transform.localScale.x;
            foreach (var s in All<UISprite>().Where(s => s.enabled && s.transform.parent == e.texture.transform))
                Put(b, (int)Mathf.Round(s.transform.localPosition.x / fs - 1), (int)Mathf.Round(s.transform.localPosition.y / fs + 3.5f), Letter(s.spriteName));
            // Rows go from rank 8 down and are joined with '/'.
            var rows = Enumerable.Range(0, 8).Select(y => new string(Enumerable.Range(0, 8).Select(x => b[x, 7 - y]).ToArray()));
            // An entry counts as selected when its background's blue component is below 0.5.
            bool sel = e.background.GetComponent<UISlicedSprite>().color.b < 0.5f;
            sb.AppendLine("Entry " + k++ + " index " + e.index + " " + Text(e.date) + (Shown(e.difficulty.gameObject) ? " " + Text(e.difficulty) : "") + (sel ? " selected" : "") + " " + string.Join("/", rows));
        }
        return sb.ToString();
    }
}
