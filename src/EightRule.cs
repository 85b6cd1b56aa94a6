/*
 * Tracks the state of an eight-ball game and updates it after each shot. Shot takes the first ball
 * touched and the balls pocketed in that shot, then sets the foul, the next turn, the suit
 * assignment and any winner in public fields that callers read afterwards. Calling PreShot before
 * Shot keeps in shooter the player who took the shot even when Shot passes the turn. A separate
 * countdown is started by StartTimeout and read through the Remaining methods, and ApplyTimeout
 * ends a turn on timeout.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class EightRule {
    public enum Foul {
        Ok,
        Timeout,
        BadBreak,
        NoTouch,
        BadTouch,
        CueBallPocket,
        NoRailContact,
        PocketWithoutTouch,
        EightBallPocketWithBadTouch,
        EightBallPocketWithCue,
        EightBallPocketWithAnotherBall,
        EightBallPocketWrongCall,
        EightBallPocketBadTime,
        EightBallPocketInBreakShot
    }



    /// <summary>
    /// Suits are stored from player A's side only; player B's suit is everywhere taken as the
    /// toggle of this value, and None means the table is still open.
    /// </summary>
    public Suit suitPlayerA;
    public PlayerId turn;
    public PlayerId shooter;
    /// <summary>
    /// Balls pocketed so far in the game; Shot removes the cue ball each time, and an eight
    /// pocketed on the break is taken back out.
    /// </summary>
    public HashSet<Ball> pocketed;
    public bool breakShot;
    public PlayerId? winner;
    public Foul foul;

    public int shotNumber;

    /// <summary>
    /// Start of the current countdown, set by Reset, StartTimeout and ApplyTimeout.
    /// </summary>
    float shotTimestamp;
    /// <summary>
    /// A negative value means no countdown is running, and both Remaining methods then return -1.
    /// </summary>
    public float shotTimeoutSeconds;
    public float shotLagSeconds;
    /// <summary>
    /// Relies on the enum order: values from S1 to S7 are solids, from R9 to R15 stripes, and
    /// everything else has no suit.
    /// </summary>
    static public Suit BallSuit(Ball ball) {
        if (ball >= Ball.S1 && ball <= Ball.S7)
            return Suit.Solid;
        if (ball >= Ball.R9 && ball <= Ball.R15)
            return Suit.Stripe;
        return Suit.None;
    }

    /// <summary>
    /// Returns the counts as (no suit, solid, stripe) by each ball's GetSuit; an empty set gives
    /// (0, 0, 0).
    /// </summary>
    static public (int, int, int) CountSuits(HashSet<Ball> balls) {
        var result = (0, 0, 0);
        foreach (var ball in balls) {
            switch(ball.GetSuit()) {
                case Suit.None:
                    result.Item1 += 1;
                break;
                case Suit.Solid:
                    result.Item2 += 1;
                break;
                case Suit.Stripe:
                    result.Item3 += 1;
                break;
            }
        }

        return result;
    }

    public EightRule(float realTimeNow) {
        Reset(realTimeNow);
    }

    public void Reset(float realTimeNow) {
        turn = PlayerId.A;
        shooter = PlayerId.A;
        suitPlayerA = Suit.None;
        pocketed = new HashSet<Ball>();
        breakShot = true;
        winner = null;
        foul = Foul.Ok;
        shotNumber = 0;
        shotTimestamp = realTimeNow;
        // The countdown stays off until StartTimeout is called.
        shotTimeoutSeconds = -1f;
    }

    public void Load(EightRule other) {
        turn = other.turn;
        shooter = other.shooter;
        suitPlayerA = other.suitPlayerA;
        // Builds a new set so that later shots on this instance leave the source's set unchanged.
        pocketed = new HashSet<Ball>(other.pocketed);
        breakShot = other.breakShot;
        winner = other.winner;
        foul = other.foul;
        shotNumber = other.shotNumber;
        shotTimestamp = other.shotTimestamp;
        shotTimeoutSeconds = other.shotTimeoutSeconds;
    }

    public void PreShot() {
        // Captured before Shot, which may toggle turn, so shooter still names who shot.
        shooter = turn;
    }

    public void Shot(Ball? shotFirstTouch, HashSet<Ball> shotPocketed) {
        shotNumber += 1;
        foul = Foul.Ok;
        if (shotPocketed == null)
            shotPocketed = new HashSet<Ball>();

        // These flags are taken before this shot's balls join pocketed, so they describe the table
        // as it stood before the shot.
        bool isEightPocketed = shotPocketed.Contains(Ball.N8);
        bool isCuePocketed = shotPocketed.Contains(Ball.Cue);
        bool canBallBePocketed = suitPlayerA == Suit.None;
        // Uses the shooter's own suit: the stored suit for player A, its toggle for player B.
        bool isOnlyEightBallLeft = IsOnlyEightBallLeft(turn == PlayerId.A ? suitPlayerA : suitPlayerA.GetToggle());
        bool isOnlyEightBallLeftSolid = IsOnlyEightBallLeft( Suit.Solid );
        bool isOnlyEightBallLeftStripe = IsOnlyEightBallLeft( Suit.Stripe );
        Suit firstTouchSuit = shotFirstTouch == null ? Suit.None : shotFirstTouch.Value.GetSuit();
        var (countNone, countSolids, countStripes) = CountSuits(shotPocketed);

        pocketed.UnionWith(shotPocketed);
        pocketed.Remove(Ball.Cue);


        // BreakShot
        if (breakShot) {
            if (isEightPocketed) {
                pocketed.Remove(Ball.N8);
                foul = Foul.EightBallPocketInBreakShot;
                turn = turn.GetToggle();
                return;
            } else {
                // A break without the eight ends the break phase, and the same shot then goes
                // through the rules below.
                breakShot = false;
            }
        }

        if (isEightPocketed) {
            // N8 Pocketed 
            if (isCuePocketed) {
                winner = turn.GetToggle(); // Current player lose.
                foul = Foul.EightBallPocketWithCue;
            } else if (canBallBePocketed && (isOnlyEightBallLeftSolid || isOnlyEightBallLeftStripe)) { //  CAN BE POCKETED 
                winner = turn; // Current player win.
                foul = Foul.Ok;
            } else if (!isOnlyEightBallLeft) {
                winner = turn.GetToggle(); // Current player lose.
                foul = Foul.EightBallPocketBadTime;
            } else if (shotFirstTouch != Ball.N8) {
                winner = turn.GetToggle(); // Current player lose.
                foul = Foul.EightBallPocketWithBadTouch;
            } else {
                winner = turn;
                foul = Foul.Ok;
            }
        } else {
            // N8 not pocketed 
            if (isCuePocketed) {
                // Cue pocketed 
                turn = turn.GetToggle();
                foul = Foul.CueBallPocket;
            } else if (shotFirstTouch == null) {
                // no touched. 
                turn = turn.GetToggle();
                foul = Foul.NoTouch;
            } else if (canBallBePocketed) {
                // An empty pocket list or an eight hit first on an open table passes the turn
                // without a foul.
                if (shotPocketed.Count == 0 || shotFirstTouch == Ball.N8) {
                    turn = turn.GetToggle();
                    foul = Foul.Ok;
                } else {
                    // Shot number 1 is the first shot after Reset: pocketing then keeps the turn
                    // but assigns no suit.
                    if (shotNumber == 1) {
                        foul = Foul.Ok;
                    } else {
                        // A suit is assigned only when every pocketed ball shares it, otherwise
                        // pocketedSuit falls to None; if player B pocketed only solids,
                        // suitPlayerA becomes the toggle of Solid.
                        Suit pocketedSuit = shotPocketed.First().GetSuit();
                        foreach (var ball in shotPocketed) {
                            if (ball.GetSuit() != pocketedSuit) {
                                pocketedSuit = Suit.None;
                                break;
                            }
                        }
                        suitPlayerA = turn == PlayerId.A ? pocketedSuit : pocketedSuit.GetToggle();
                        foul = Foul.Ok;
                    }
                }
            } else if (shotFirstTouch == Ball.N8) {
                turn = turn.GetToggle();
                foul = isOnlyEightBallLeft ? Foul.Ok : Foul.BadTouch;
            } else if ((turn == PlayerId.A && firstTouchSuit != suitPlayerA) || (turn == PlayerId.B && firstTouchSuit == suitPlayerA)) {
                turn = turn.GetToggle();
                foul = Foul.BadTouch;
            } else if ((firstTouchSuit == Suit.Solid && countSolids == 0) || (firstTouchSuit == Suit.Stripe && countStripes == 0)) {
                turn = turn.GetToggle();
                foul = Foul.Ok;
            } else {
                foul = Foul.Ok;
            }
        }
    }


    /// <summary>
    /// The eight is legal only once the current player's seven balls are down; any other object
    /// ball is legal while the table is open.
    /// </summary>
    public bool IsLegalToTouch(Ball ball) {
        if (ball == Ball.Cue) {
            return false;
        } else if (ball == Ball.N8) {
            if (turn == PlayerId.A && IsOnlyEightBallLeft(suitPlayerA))
                return true;
            else if (turn == PlayerId.B && IsOnlyEightBallLeft(suitPlayerA.GetToggle()))
                return true;
            else
                return false;
        } else {
            if (suitPlayerA == Suit.None)
                return true;
            else if (turn == PlayerId.A && ball.GetSuit() == suitPlayerA)
                return true;
            else if (turn == PlayerId.B && ball.GetSuit() == suitPlayerA.GetToggle())
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// Counts pocketed balls of the given suit; a count of exactly seven means that whole suit is
    /// down.
    /// </summary>
    public bool IsOnlyEightBallLeft(Suit suit) {
        int c = 0;
        foreach (Ball p in pocketed) {
            if (p.GetSuit() == suit)
                c += 1;
        }
        return c == 7;
    }

    /// <summary>
    /// Restarts the countdown from realTimeNow; lag adds extra seconds seen only by
    /// RemainingTimeoutWithLagTime.
    /// </summary>
    public void StartTimeout(float realTimeNow, float seconds, float lag = 10f) {
        shotTimestamp = realTimeNow;
        shotTimeoutSeconds = seconds;
        shotLagSeconds = lag;
    }

    public void StopTimeout() {
        this.shotTimeoutSeconds = -1f;
    }

    /// <summary>
    /// Restarts the countdown for the next player without changing its length, records the current
    /// player as shooter and counts the timeout as a shot.
    /// </summary>
    public bool ApplyTimeout(float realTimeNow) {
        this.shotTimestamp = realTimeNow;
        this.shotNumber++;
        this.shooter = this.turn;
        this.turn = this.turn.GetToggle();
        this.foul = Foul.Timeout;
        return true;
    }

    /// <summary>
    /// With a 30 second timeout, 10 seconds lag and a start at 100, a call at 125 gives 15 and at
    /// 135 gives 5, while RemainingTimeout gives 5 and then 0.
    /// </summary>
    public float RemainingTimeoutWithLagTime(float realTimeNow) {
        if (shotTimeoutSeconds < 0)
            return -1f;
        float elapsed = realTimeNow - shotTimestamp;
        if (elapsed > this.shotTimeoutSeconds + shotLagSeconds)
            return 0f;
        return this.shotTimeoutSeconds + shotLagSeconds - elapsed;
    }

    public float RemainingTimeout(float realTimeNow) {
        if (shotTimeoutSeconds < 0)
            return -1f;
        float elapsed = realTimeNow - shotTimestamp;
        if (elapsed > this.shotTimeoutSeconds)
            return 0f;
        return this.shotTimeoutSeconds - elapsed;
    }

    public override string ToString() {
        string pocketedText = "";

        // Each pocketed ball is followed by a slash, in the set's enumeration order.
        foreach (var ball in pocketed) {
            pocketedText += ball.ToString() + "/";
        }

        return $"ShotNo:[{shotNumber}], Turn:[{turn}], Foul:[{foul}], SuitA:[{suitPlayerA}], Pocket:[{pocketedText}], Winner:[{(winner == null ? "None" : winner.ToString())}], Time:[UnknownByMarlo]";
    }
}
