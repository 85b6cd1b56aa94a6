/// <summary>
/// Static fields that outlive Unity scene loads; playMode is nullable, so null means no mode is
/// set.
/// </summary>
public static class GameData {
    public static PlayMode? playMode;
    public static BotOptions options;
    public static MatchResult endMatchResult;
    public static Board selectedBoard;
    public static FortuneLuckyShot fortuneLuckyShotData;
    public static uint friendlySecret;
}
