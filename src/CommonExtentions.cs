
/// <summary>
/// Pool rule helpers: classify a ball's suit by its enum range, and swap the active player or suit,
/// with Suit.None staying None.
/// </summary>
internal static class CommonExtentions
{
    public static Suit GetSuit(this Ball ball)
    {
        if (ball >= Ball.S1 && ball <= Ball.S7) return Suit.Solid;
        if (ball >= Ball.R9 && ball <= Ball.R15) return Suit.Stripe;

        return Suit.None;
    }

    public static PlayerId GetToggle(this PlayerId turn)
    {
        return turn == PlayerId.A ? PlayerId.B : PlayerId.A;
    }

    public static Suit GetToggle(this Suit suit)
    {
        if (suit == Suit.None) return Suit.None;
        return suit == Suit.Solid ? Suit.Stripe : Suit.Solid;
    }
}
