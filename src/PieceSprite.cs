/*
 * Maps a piece's color and kind to a sprite name in an atlas, and keeps one sprite named after its
 * color_ and kind_ fields, in edit mode too.
 */
using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
public class PieceSprite : MonoBehaviour {
    
    public Piece.Color color_;
    public Piece.Kind kind_;
    public UISprite ui;

    void Update () {
        ui.spriteName = spriteName(color_, kind_, ui.atlas);
    }

    /// <summary>
    /// Prefers "Elm_" plus B for white or N for black plus the kind's enum name, so white Reine
    /// gives "Elm_B_Reine". If the atlas lacks that name it falls back to English names with W or
    /// B, e.g. "Queen_W". Kind.Empty yields null unless the atlas has its Elm_ name.
    /// </summary>
    public static string spriteName(Piece.Color color_, Piece.Kind kind_, UIAtlas atlas) {
        string name = "Elm_" + (color_ == Piece.Color.White ? "B" : "N") + "_" + kind_;
        if (atlas.spriteList.Any(p => p.name == name) == false) {
            switch (kind_) {
            case Piece.Kind.Pion: return "Pawn_" +   (color_ == Piece.Color.White ? "W" : "B");
            case Piece.Kind.Reine: return "Queen_" +   (color_ == Piece.Color.White ? "W" : "B");
            case Piece.Kind.Cavalier: return "Knight_" + (color_ == Piece.Color.White ? "W" : "B");
            case Piece.Kind.Tour: return "Rook_" +    (color_ == Piece.Color.White ? "W" : "B");
            case Piece.Kind.Fou: return "Bishop_" +    (color_ == Piece.Color.White ? "W" : "B");
            case Piece.Kind.Roi: return "King_" +     (color_ == Piece.Color.White ? "W" : "B");
            }
        } else {
            return name;
        }
        return null;
    }
}
