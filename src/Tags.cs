/// <summary>
/// The tags, and the layers of the same names, that the table's objects carry; the bed object is
/// also found by its name.
/// </summary>
public static class Tags
{
    public const string UNTAGGED = "Untagged";
    public const string BALL = "Ball";
    public const string CUSHION = "Cushion";
    public const string HARDCUSHION = "HardCushion";
    public const string POCKET = "Pocket";
    public const string HOLE = "Hole";
    public const string DRAG = "Drag";
    public const string BED = "Bed";
}
