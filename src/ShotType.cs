/// <summary>
/// Kinds of shot, numbered 0 to 5 in declaration order, from StraightShot to FakeShot.
/// </summary>
public enum ShotType {
    StraightShot, CombineShot, CueWallShot, CueToBallWallShot, JustShot, FakeShot
}
