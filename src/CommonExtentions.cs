using static Globals;

internal static class CommonExtentions
{
    public static Suit GetSuit(this Ball ball)
    {
        if (ball >= Ball.Ball1 && ball <= Ball.Ball7) return Suit.Solid;
        if (ball >= Ball.Ball9 && ball <= Ball.Ball15) return Suit.Stripe;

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
