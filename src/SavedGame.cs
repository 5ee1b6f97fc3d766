/*
 * Saves one chess game to PlayerPrefs, loads it back, and keeps the used slots numbered from 0
 * with no gaps. Loading and saving share one pass: sync(bool) sets the storing flag, and each
 * typed sync overload either writes the field or overwrites it with the stored value, so both
 * directions walk the same keys. A new game claims a slot with incrUID before save. delete loads
 * each later slot and saves it one index lower, then lowers saved_count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A saved game kept in PlayerPrefs: slot i has its fields under "saved_i_&lt;field&gt;", and
/// "saved_count" holds the number of slots in use.
/// </summary>
public class SavedGame
{
    /// <summary>
    /// Indexed [x][y]. Loading allocates both arrays as 8 by 8, and saving expects them at that
    /// size.
    /// </summary>
    public Piece.Color[][] piecesColors;
    public Piece.Kind[][] piecesKinds;
    /// <summary>
    /// Must be non-null before save, since syncMoves reads its Count.
    /// </summary>
    public List<Move> moves;
    public bool pvp;
    public int aiLvl;
    public bool petitRoqueNoir, petitRoqueBlanc, grandRoqueNoir, grandRoqueBlanc;
    public bool whiteToPlay;
    public bool playedWhite;
    /// <summary>
    /// Kept as a decimal string, since PlayerPrefs has no setter for long.
    /// </summary>
    public long date;
    public float timeWhite, timeBlack, timeAddonWhite, timeInitial;

    /// <summary>
    /// The index in every key name. It is set by the loading constructor, by incrUID, or when
    /// delete retargets a copy.
    /// </summary>
    int slot;
    /// <summary>
    /// The direction of the current sync pass, which each typed overload reads.
    /// </summary>
    bool storing;

    public SavedGame()
    {
    }

    public SavedGame(int slot)
    {
        this.slot = slot;
        sync(false);
    }

    /// <summary>
    /// The slot count also serves as the next free slot. It is 0 when nothing has been saved, which
    /// is GetInt's default.
    /// </summary>
    public static int globalUid()
    {
        return PlayerPrefs.GetInt("saved_count");
    }

    public static int nai()
    {
        return count(false);
    }

    public static int npvp()
    {
        return count(true);
    }

    static int count(bool pvp)
    {
        int n = 0;
        for (int i = 0; i < globalUid(); i++)
        {
            if ((PlayerPrefs.GetInt("saved_" + i + "_pvp") != 0) == pvp) n++;
        }
        return n;
    }

    public void incrUID()
    {
        // Example: with 3 slots in use, this game takes slot 3 and saved_count becomes 4. Without
        // this call, slot keeps its default of 0.
        slot = globalUid();
        PlayerPrefs.SetInt("saved_count", slot + 1);
    }

    public void save()
    {
        sync(true);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Each later slot is written one down, so slots stay equal to the list positions.
    /// </summary>
    public static void delete(ReplayScript r)
    {
        int n = globalUid();
        // Example: with n = 4 and r.index = 1, slot 2 is copied to 1 and slot 3 to 2, and then
        // saved_count becomes 3.
        for (int i = r.index; i < n - 1; i++)
        {
            SavedGame g = new SavedGame(i + 1);
            // Retargets the loaded copy so that save writes it one slot lower.
            g.slot = i;
            g.save();
        }
        PlayerPrefs.SetInt("saved_count", n - 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Writes every field to the slot when storing, else reads it back; each field is named once.
    /// </summary>
    void sync(bool store)
    {
        storing = store;
        sync("pvp", ref pvp);
        sync("aiLvl", ref aiLvl);
        sync("petitRoqueNoir", ref petitRoqueNoir);
        sync("petitRoqueBlanc", ref petitRoqueBlanc);
        sync("grandRoqueNoir", ref grandRoqueNoir);
        sync("grandRoqueBlanc", ref grandRoqueBlanc);
        sync("whiteToPlay", ref whiteToPlay);
        sync("playedWhite", ref playedWhite);
        sync("timeWhite", ref timeWhite);
        sync("timeBlack", ref timeBlack);
        sync("timeAddonWhite", ref timeAddonWhite);
        sync("timeInitial", ref timeInitial);
        string d = date.ToString();
        sync("date", ref d);
        date = long.Parse(d);
        syncBoard();
        syncMoves();
    }

    // A square is kept as colour * 8 + kind: 0 for an empty square.
    void syncBoard()
    {
        // Only a load allocates the arrays, so the loop below can fill them. A save writes the
        // arrays already held.
        if (!storing)
        {
            piecesColors = new Piece.Color[8][];
            piecesKinds = new Piece.Kind[8][];
            for (int x = 0; x < 8; x++)
            {
                piecesColors[x] = new Piece.Color[8];
                piecesKinds[x] = new Piece.Kind[8];
            }
        }
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                // Example: colour 1 and kind 3 give 11, and reading 11 back gives 11 / 8 = 1 and
                // 11 % 8 = 3. Kinds must stay below 8 for this to round-trip.
                int v = (int)piecesColors[x][y] * 8 + (int)piecesKinds[x][y];
                sync("square_" + x + "_" + y, ref v);
                piecesColors[x][y] = (Piece.Color)(v / 8);
                piecesKinds[x][y] = (Piece.Kind)(v % 8);
            }
        }
    }

    // A move is kept as "fromX,fromY,toX,toY,promotion".
    void syncMoves()
    {
        // On load, this 0 is replaced by the stored count before the list is built.
        int n = storing ? moves.Count : 0;
        sync("moves", ref n);
        if (!storing) moves = new List<Move>(n);
        for (int i = 0; i < n; i++)
        {
            Move m = storing ? moves[i] : new Move();
            string s = string.Join(",", m.fromX, m.fromY, m.toX, m.toY, (int)m.promotion);
            sync("move_" + i, ref s);
            // On save, this parses back the string just built, so the fields keep their values. On
            // load, it fills the new move from the stored text.
            int[] v = Array.ConvertAll(s.Split(','), int.Parse);
            m.fromX = v[0];
            m.fromY = v[1];
            m.toX = v[2];
            m.toY = v[3];
            m.promotion = (Piece.Kind)v[4];
            if (!storing) moves.Add(m);
        }
    }

    string key(string field)
    {
        return "saved_" + slot + "_" + field;
    }

    void sync(string field, ref int v)
    {
        if (storing) PlayerPrefs.SetInt(key(field), v);
        else v = PlayerPrefs.GetInt(key(field));
    }

    void sync(string field, ref bool v)
    {
        // Kept as 1 or 0. Any non-zero stored int reads back as true.
        int i = v ? 1 : 0;
        sync(field, ref i);
        v = i != 0;
    }

    void sync(string field, ref float v)
    {
        if (storing) PlayerPrefs.SetFloat(key(field), v);
        else v = PlayerPrefs.GetFloat(key(field));
    }

    void sync(string field, ref string v)
    {
        if (storing) PlayerPrefs.SetString(key(field), v);
        else v = PlayerPrefs.GetString(key(field));
    }
}
