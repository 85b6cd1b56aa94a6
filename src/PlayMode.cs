/// <summary>
/// Ways a match can run; GameData holds it as nullable, so null there means unset.
/// </summary>
public enum PlayMode {
    Offline, Online, Computer, Tuning, Observing, Tutorial, LuckyShot
}
