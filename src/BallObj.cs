/*
 * Wraps one ball's Rigidbody for shot simulation. Start must run before any other call, because it
 * creates the touch list and caches the rigidbody. Cue shots and collisions add BallCollision
 * records stamped with simulationTime. Nothing in this class sets that time or
 * simulationDeltaTime, which also drive pocket timing and the spin slow-down.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallObj : MonoBehaviour
{
    public Ball ball;
    public List<BallCollision> touches;
    public float simulationTime;
    public float simulationDeltaTime;
    [SerializeField] private float magnitudeThreshold = 20;
    /// <summary>
    /// -1 means not pocketed yet; SetPocketTime stamps it once and ClearPocketTime resets it.
    /// </summary>
    public float pocketTime = -1;
    private float powerCoef = 75;
    private Rigidbody rb;
    public System.Action onSimulationDone;

    public Rigidbody rigidBody { get { return rb; } }
    public float radius
    {
        get
        {
            // Uses only the x scale, so a scale of 0.5 with a collider radius of 0.5 gives 0.25.
            return transform.localScale.x * GetComponent<SphereCollider>().radius;
        }
    }

    public Vector3 velocity { get { return rb.velocity; } set { rb.velocity = value; } }
    public bool visible { set { SetVisible(value); } }

    void Start()
    {
        touches = new List<BallCollision>();
        rb = GetComponent<Rigidbody>();
        // With these large caps and no sleep threshold, fast spin is not clipped and the body
        // never dozes off in the middle of a simulation.
        rb.maxAngularVelocity = 1E+07f;
        rb.maxDepenetrationVelocity = 1E+07f;
        visible = GetComponent<Renderer>().enabled;
        rb.sleepThreshold = 0;
        rb.WakeUp();
    }

    public void Stop()
    {
        rb.velocity = Vector3.zero;        
        rb.angularVelocity = Vector3.zero;
    }

    public void SetVisible(bool visible)
    {
        GetComponent<Renderer>().enabled = visible;
        transform.GetChild(0).gameObject.SetActive(visible);
    }

    public void ClearTouches()
    {
        touches.Clear();
    }

    public void SimulationIsDone()
    {
        onSimulationDone?.Invoke();
    }

    public void ClearPocketTime()
    {
        pocketTime = -1;
    }

    public void LimitZVelocity()
    {
        // Only z is clamped, so a z of 15 becomes 10 and x and y are kept.
        rb.velocity = new Vector3(rb.velocity.x, rb.velocity.y, Mathf.Clamp(rb.velocity.z, -10, 10));
    }

    public void ApplyShotImpulse(Vector3 impulse, Vector3 spin)
    {
        // The force acts at a point offset by the scaled spin, so a nonzero spin adds torque. A
        // spin of (0, 0.01, 0) moves the point 0.75 units.
        rb.AddForceAtPosition(impulse * powerCoef, transform.localPosition + spin * powerCoef, ForceMode.Impulse);
        // Severity is the unscaled impulse magnitude.
        touches.Add(new BallCollision
        {
            type = BallCollision.Type.Cue,
            time = simulationTime,
            severity = impulse.magnitude
        });
    }

    public bool BallCast(Vector3 direction, float maxDistance, out RaycastHit hit)
    {
        // Returns true only when the first swept hit has a BallObj. Rails and other colliders give
        // false, though hit is still filled.
        if (rb.SweepTest(direction, out hit, maxDistance))
        {
            var ballObj = hit.collider.GetComponent<BallObj>();
            if (ballObj != null)
            {
                return true;
            }
        }
        return false;
    }

    public void SetPocketTime()
    {
        // Keeps the first pocketing time and ignores balls that are not past z > 0.
        if (pocketTime > -1 || !IsPocketed())
            return;

        pocketTime = simulationTime;
    }

    public bool IsPocketed()
    {
        return transform.localPosition.z > 0;
    }

    public Ball? FirstTouchedBall()
    {
        // Returns the earliest recorded ball touch and skips cue and rail entries.
        foreach (var touch in touches)
            if (touch.type == BallCollision.Type.Ball)
                return touch.ball;
        return null;
    }

    public bool IsTooSlow()
    {
        // Below 6, spin is bled off by 0.12 × deltaTime × 100. At a deltaTime of 0.02 that is 0.24
        // per call, so this check also changes state.
        if (rb.angularVelocity.magnitude < 6)
        {
            rb.angularVelocity = Vector3.MoveTowards(rb.angularVelocity, Vector3.zero, 0.12f * simulationDeltaTime * 100);
        }
        if (IsPocketed())
        {
            return true;
        }
        return velocity.magnitude < 0.1f;
    }

    public void SetKinematic(bool kinematic)
    {
        rb.isKinematic = kinematic;
        rb.useGravity = !kinematic;
        GetComponent<SphereCollider>().enabled = !kinematic;
        Stop();
    }

    public void SetPhysicProperties(PhysicMaterial physicMaterial, float mass, float drag, float angularDrag)
    {
        rb.mass = mass;
        rb.drag = drag;
        rb.angularDrag = angularDrag;
        rb.GetComponent<SphereCollider>().material = physicMaterial;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.tag == Tags.UNTAGGED)
            return;

        // Any tagged collider other than a ball is recorded as a Cushion, with ball 0.
        touches.Add(new BallCollision
        {
            ball = collision.collider.tag == Tags.BALL ? collision.collider.GetComponent<BallObj>().ball : 0,
            type = collision.collider.tag == Tags.BALL ? BallCollision.Type.Ball : BallCollision.Type.Cushion,
            severity = collision.relativeVelocity.magnitude,
            time = simulationTime
        });
    }

    public void Activation(bool active)
    {
        SetVisible(active);
        // An active ball is visible and physical; an inactive one is hidden, kinematic and
        // stopped.
        SetKinematic(!active);
    }
}
