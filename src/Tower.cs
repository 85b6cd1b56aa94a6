/*
 * Tower steps with coin rewards, and run state.
 */
using System.Collections.Generic;

public class TowerData
{
    public int type;
    public string id;
    public int unlockAt;
    public List<Dictionary<string, int>> steps;

    public int GetCoins(int step)
    {
        // Invalid or coin-less steps yield 0.
        if (step < 0 || step >= steps.Count || steps[step] == null || !steps[step].ContainsKey("coin")) return 0;
        return steps[step]["coin"];
    }
}

public class Tower : TowerData
{
    public int health;
    public int step;
    public int expireAt;

    public bool IsExpire(int now, int step, int health)
    {
        // Uses the step and health arguments, not the fields. It reports expired past the last
        // step, at zero health, or once expireAt is before now.
        return step >= steps.Count || health <= 0 || expireAt < now;
    }
}
