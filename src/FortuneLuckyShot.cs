/// <summary>
/// A Fortune entry whose item is a whole lucky-shot configuration rather than a number.
/// </summary>
public class FortuneLuckyShot : Fortune {
    public LuckyShotConfig item;
}
