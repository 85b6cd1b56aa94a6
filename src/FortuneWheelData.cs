/// <summary>
/// A Fortune entry whose item is a plain integer, unlike the lucky-shot variant.
/// </summary>
public class FortuneWheelData : Fortune {
    public int item;
}
