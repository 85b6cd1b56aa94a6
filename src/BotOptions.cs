using System;

[Serializable]
public class BotOptions
{
    public Account account =default;
    public int precision;

    // the chance the bot will intentionally make a mistake
    // it uses the randomized variable for ragenormalized (+-0.2f)        
    public float mistakePercent = 0.3f;

    // minimum rage to make a mistake (used for randomization)
    public float mistakeMinRageNormalized = 0.2f;

    // max rage to make a mistake (used for randomization)
    public float mistakeMaxRageNormalized = 0.8f;
}
