/// <summary>
/// Cue stats in two forms: runtime float values per stick, and integer config entries keyed as
/// "cue_" plus the id.
/// </summary>
public class PlayerCueStick
{
    public int stickID;
    public float force, spin, aim, time;
    
    public PlayerCueStick() {}
}

public class CueStickPowerData
{
    public string idString => "cue_" + id;
    public int id = 1;
    public int force = 1;
    public int spin = 1;
    public int aim = 1;
    public int time;
    public string category = "standard";
}
