/// <summary>
/// Readonly base and per-power tuning values with no constructor, so ordinary assignments cannot
/// change them from 0.
/// </summary>
public class CueStickConfigs {
    public readonly float forceBase = 0, forceCoefForEachPower = 0;
    public readonly float spinBase = 0, spinCoefForEachPower = 0;
    public readonly float aimBase = 0, aimCoefForEachPower = 0;
    public readonly float timeBase = 0, timeCoefForEachPower = 0;
}
