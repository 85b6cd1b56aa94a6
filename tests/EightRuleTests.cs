/*
 * Unit tests for the eight-ball rule. Each test builds an EightRule, either fresh at the break or
 * past it through Table. It feeds the rule one or two shots, each given as the first ball touched
 * plus the set of balls pocketed, then checks the resulting foul, turn, suit assignment, winner
 * and pocketed set. The last test skips shots and drives the shot clock with explicit timestamps
 * instead.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class EightRuleTests
{
    /// <summary>
    /// The seven balls of each suit, used to stage a suit as already cleared.
    /// </summary>
    static readonly Ball[] Solids = { Ball.S1, Ball.S2, Ball.S3, Ball.S4, Ball.S5, Ball.S6, Ball.S7 };
    static readonly Ball[] Stripes = { Ball.R9, Ball.R10, Ball.R11, Ball.R12, Ball.R13, Ball.R14, Ball.R15 };

    /// <summary>A rule past the break with A on solids, the given player to shoot and these balls already down.</summary>
    static EightRule Table(PlayerId turn, Suit suitA = Suit.Solid, params Ball[] down)
    {
        // breakShot false with shotNumber 3 puts the rule past the break; the timeout test relies
        // on that 3 to see it become 4. pocketed is filled directly so a test can set how much of
        // a suit is already down.
        var rule = new EightRule(0) { breakShot = false, shotNumber = 3, turn = turn, suitPlayerA = suitA };
        rule.pocketed.UnionWith(down);
        return rule;
    }

    static HashSet<Ball> Pots(params Ball[] balls) => new HashSet<Ball>(balls);

    [Fact]
    public void EightOnTheBreakIsSpottedAndPassesTheTurn()
    {
        var rule = new EightRule(0);
        // The eight and the nine drop on the break. The assertions expect the eight to be left out
        // of pocketed while the nine stays in it, the turn to pass to B and the rule to still
        // count as the break.
        rule.Shot(Ball.S1, Pots(Ball.N8, Ball.R9));
        Assert.Equal(EightRule.Foul.EightBallPocketInBreakShot, rule.foul);
        Assert.Equal(PlayerId.B, rule.turn);
        Assert.True(rule.breakShot);
        Assert.Null(rule.winner);
        Assert.Equal(Pots(Ball.R9), rule.pocketed);
    }

    [Fact]
    public void APotOnTheBreakKeepsTheTurnAndTheTableOpen()
    {
        var rule = new EightRule(0);
        rule.Shot(Ball.S1, Pots(Ball.S2));
        // A plain pot on the break: A keeps the turn, no suit is assigned yet and the break is
        // over.
        Assert.Equal((EightRule.Foul.Ok, PlayerId.A, Suit.None, false), (rule.foul, rule.turn, rule.suitPlayerA, rule.breakShot));
    }

    [Theory]
    [InlineData(PlayerId.A, Ball.S3, Suit.Solid)]
    [InlineData(PlayerId.B, Ball.S3, Suit.Stripe)]
    public void TheFirstPotOnAnOpenTableGivesTheShooterItsSuit(PlayerId turn, Ball potted, Suit suitA)
    {
        var rule = Table(turn, Suit.None);
        // suitPlayerA records A's suit whoever shoots, so B potting the solid S3 leaves A with
        // stripes.
        rule.Shot(potted, Pots(potted));
        Assert.Equal((EightRule.Foul.Ok, turn, suitA), (rule.foul, rule.turn, rule.suitPlayerA));
    }

    [Fact]
    public void MixedPotsOnAnOpenTableLeaveItOpen()
    {
        var rule = Table(PlayerId.A, Suit.None);
        // One solid and one stripe in a single shot leave the table open, yet A keeps the turn.
        rule.Shot(Ball.S1, Pots(Ball.S1, Ball.R9));
        Assert.Equal(Suit.None, rule.suitPlayerA);
        Assert.Equal(PlayerId.A, rule.turn);
    }

    [Theory]
    [InlineData(true, Ball.N8, EightRule.Foul.EightBallPocketWithCue, PlayerId.B)]
    [InlineData(false, Ball.S1, EightRule.Foul.EightBallPocketBadTime, PlayerId.B)]
    public void EightBeforeItsTimeOrWithTheCueLoses(bool withCue, Ball touch, EightRule.Foul foul, PlayerId winner)
    {
        // With the cue, all seven solids are down, so only the scratch is at fault. Without it,
        // just three are down, so the eight comes too early. Either way B wins.
        var rule = Table(PlayerId.A, Suit.Solid, Solids.Take(withCue ? 7 : 3).ToArray());
        rule.Shot(touch, withCue ? Pots(Ball.N8, Ball.Cue) : Pots(Ball.N8));
        Assert.Equal((foul, (PlayerId?)winner), (rule.foul, rule.winner));
    }

    [Theory]
    [InlineData(Ball.N8, EightRule.Foul.Ok, PlayerId.A)]
    [InlineData(Ball.R9, EightRule.Foul.EightBallPocketWithBadTouch, PlayerId.B)]
    public void TheLastEightWinsOnlyWhenHitFirst(Ball touch, EightRule.Foul foul, PlayerId winner)
    {
        var rule = Table(PlayerId.A, Suit.Solid, Solids);
        // All solids are down for A, so the eight wins only after a first touch on it; a first
        // touch on the nine hands the game to B.
        rule.Shot(touch, Pots(Ball.N8));
        Assert.Equal((foul, (PlayerId?)winner), (rule.foul, rule.winner));
    }

    [Fact]
    public void OnAnOpenTableTheEightWinsOnceASuitIsCleared()
    {
        // The table is open but every stripe is down, so B potting the eight, even after touching
        // a solid, is expected to win.
        var rule = Table(PlayerId.B, Suit.None, Stripes);
        rule.Shot(Ball.S1, Pots(Ball.N8));
        Assert.Equal(PlayerId.B, rule.winner);
    }

    [Theory]
    [InlineData(PlayerId.A, Ball.R9, EightRule.Foul.BadTouch)]
    [InlineData(PlayerId.A, Ball.N8, EightRule.Foul.BadTouch)]
    [InlineData(PlayerId.A, null, EightRule.Foul.NoTouch)]
    [InlineData(PlayerId.A, Ball.S1, EightRule.Foul.Ok)]
    public void ATouchWithoutAPotPassesTheTurnAndFoulsWhenNotLegal(PlayerId turn, Ball? touch, EightRule.Foul foul)
    {
        var rule = Table(turn);
        // A missing touch is checked as the cue ball, which must not count as legal to touch.
        Assert.Equal(foul == EightRule.Foul.Ok, rule.IsLegalToTouch(touch ?? Ball.Cue));
        rule.Shot(touch, Pots());
        Assert.Equal((foul, turn == PlayerId.A ? PlayerId.B : PlayerId.A), (rule.foul, rule.turn));
    }

    [Fact]
    public void OwnBallDownKeepsTheTurnButTheCueDownFouls()
    {
        var rule = Table(PlayerId.A);
        rule.Shot(Ball.S1, Pots(Ball.S2));
        Assert.Equal((EightRule.Foul.Ok, PlayerId.A), (rule.foul, rule.turn));
        // The second shot pockets A's own S3 together with the cue: the scratch passes the turn,
        // S3 stays in pocketed and the cue does not.
        rule.Shot(Ball.S3, Pots(Ball.S3, Ball.Cue));
        Assert.Equal((EightRule.Foul.CueBallPocket, PlayerId.B), (rule.foul, rule.turn));
        Assert.Equal(Pots(Ball.S2, Ball.S3), rule.pocketed);
    }

    [Fact]
    public void TheEightIsLegalOnlyAfterTheOwnSuit()
    {
        var rule = Table(PlayerId.A, Suit.Solid, Solids);
        // With every solid down the eight is legal for A; for B, who still holds stripes, it is
        // not and the nine is.
        Assert.True(rule.IsLegalToTouch(Ball.N8));
        rule.turn = PlayerId.B;
        Assert.False(rule.IsLegalToTouch(Ball.N8));
        Assert.True(rule.IsLegalToTouch(Ball.R9));
    }

    [Fact]
    public void TheShotClockRunsOutIntoATimeoutFoul()
    {
        var rule = Table(PlayerId.A);
        // Before StartTimeout no clock runs, which reads as -1.
        Assert.Equal(-1, rule.RemainingTimeout(0));
        rule.StartTimeout(100, 30, 15);
        // The asserted values fit a clock started at 100 with 30 seconds plus 15 of lag. At 120,
        // 130 − 120 = 10 remain. At 131 the plain clock is spent and reads 0, while the
        // lag-inclusive one ends at 145 and leaves 14. At 146 both read 0.
        Assert.Equal(10, rule.RemainingTimeout(120));
        Assert.Equal(0, rule.RemainingTimeout(131));
        Assert.Equal(14, rule.RemainingTimeoutWithLagTime(131));
        Assert.Equal(0, rule.RemainingTimeoutWithLagTime(146));
        // The expired clock is reported as applied: a Timeout foul with A still the shooter, B now
        // to play and shotNumber moved from 3 to 4.
        Assert.True(rule.ApplyTimeout(146));
        Assert.Equal((EightRule.Foul.Timeout, PlayerId.A, PlayerId.B, 4), (rule.foul, rule.shooter, rule.turn, rule.shotNumber));
        // Once stopped, even the lag-inclusive reading is back to -1.
        rule.StopTimeout();
        Assert.Equal(-1, rule.RemainingTimeoutWithLagTime(200));
    }
}
