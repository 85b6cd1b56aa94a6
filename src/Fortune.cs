/*
 * Describes a reward source such as a wheel or lucky shot, with usage limits, cooldown and prizes.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Fortune
{

    public enum Type
    {
        none,
        wheel,
        luckyShot,
        rewardedAds
    }

    private Type _type;

    public int index;
    public bool isVIP;
    public float vipCoef;

    public int usages;
    public string type;
    public int availables;
    public int duration;
    public long usedAt;

    public int prize;
    public Dictionary<string, object> vipCost;
    public List<Dictionary<string, int>> prizes;

    public int RemainWaitTimeSeconds()
    {
        // Remaining wait is duration + usedAt - now, so 60 + 1000 - 1030 gives 30.
        return (int) (duration + usedAt - Utils.epochNow());
    }
}
