/// <summary>
/// Ball groups; None is 0, so a default Suit value means no group.
/// </summary>
public enum Suit { None, Solid, Stripe }
