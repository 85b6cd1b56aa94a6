/// <summary>
/// An exchange pack that adds a badge mode and coefficients for costs and outcomes.
/// </summary>
public class ShopItem : ExchangePack {
    public int badgeMode;
    public float costsCoef, outcomesCoef;
}
