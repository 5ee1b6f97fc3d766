/// <summary>
/// Scores games against the computer through eloManager's rating.
/// </summary>
public static class StatPart
{
    public static int difficulty;

    public static void start()
    {
        eloManager.startGame(eloManager.eloofIA(difficulty));
    }

    public static void won(ChessRules r)
    {
        eloManager.won();
    }

    public static void draw()
    {
        eloManager.draw();
    }
}
