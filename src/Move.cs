/// <summary>
/// Records one move's source and destination coordinates along with flags and pieces that other
/// code sets; the rules constructor reads p from dataBoard at [toX][toY], the destination square.
/// </summary>
public class Move
{
    public int fromX;
    public int fromY;
    public int toX;
    public int toY;
    public Piece p;
    public Piece.Kind promotion;
    public bool chess;
    public bool petitRoque, grandRoque;
    public Piece expassant;
    public bool expassantBool;
    /// <summary>
    /// These four per-side flags start true unless other code overwrites them.
    /// </summary>
    public bool petitRoqueNoir = true;
    public bool petitRoqueBlanc = true;
    public bool grandRoqueNoir = true;
    public bool grandRoqueBlanc = true;
    public FingerPrint fingerPrint;

    public Move(ChessRules rules, int fromX, int fromY, int toX, int toY)
    {
        this.fromX = fromX;
        this.fromY = fromY;
        this.toX = toX;
        this.toY = toY;

        p = rules.dataBoard[toX][toY];
    }
    public Move()
    {
    }
}
