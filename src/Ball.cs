/// <summary>
/// The sixteen balls, numbered as on the table: the cue ball is 0, the solids S1 to S7 are 1 to 7,
/// the eight ball N8 is 8 and the stripes R9 to R15 are 9 to 15. The tracker and Game index their
/// ball arrays by this number, so members must keep these values.
/// </summary>
public enum Ball {
    Cue = 0,
    S1, S2, S3, S4, S5, S6, S7,
    N8,
    R9, R10, R11, R12, R13, R14, R15
}
