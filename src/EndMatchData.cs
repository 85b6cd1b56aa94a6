/// <summary>
/// Summary of one finished match: outcome, pot count, board and tower.
/// </summary>
internal class EndMatchData
{
    public int  pottes;
    public bool isNPC;
    public bool isWinner;
    public string selectedBoard;
    public int towerType;
}
