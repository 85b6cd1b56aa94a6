/// <summary>
/// A Player that ignores every turn hook and reports itself available. Its EndGame returns false
/// without calling the base, so endRequestSent is never set and tooltips stay as they are.
/// </summary>
public class IdlePlayer : Player
{
    public override void Ready() { }

    public override void RunAiming() { }

    public override void StopAiming() { }

    public override void ShotBegin(UnityEngine.Vector3 impulse, UnityEngine.Vector3 spin) { }

    public override void ShotEnd() { }
    public override void AnimateBegin() { }
    public override void AnimateEnd() { }
    public override void Complete() { }

    public override bool EndGame()
    {
        return false;
    }

    public override bool IsAvailable()
    {
        return true;
    }
}
