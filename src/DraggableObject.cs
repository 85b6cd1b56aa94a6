/*
 * Lets the player drag the cue ball inside a rectangular area while keeping it clear of the other
 * balls. Init stores the other balls in a k-d tree and, once, shrinks both areas by the ball's
 * half size. Movable then picks the area or disables dragging. Update starts a drag when a press
 * hits the drag layer. MouseDrag moves the marker and the cue ball each frame and sends throttled
 * positions. MouseUp snaps the marker back to the ball, restores the cue and sends the final
 * position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DraggableObject : MonoBehaviour
{
    [SerializeField] private CueStick cueStick;
    [SerializeField] private BallObj cueBall;
    private MoveState moveState;

    private State _state;

    public State state
    {
        get => _state;
        // Every assignment raises StateChange, even when the value is unchanged.
        protected set
        {
            _state = value;
            StateChange?.Invoke(_state);
        }
    }

    private Area activeArea;

    public event Action<State> StateChange;

    public enum MoveState
    {
        Disable,
        Full,
        Kitchen
    }

    public enum State
    {
        None = -1,
        Deselect,
        Select,
        Dragging
    }

    /// <summary>
    /// True from a press on the drag layer until release; Update calls MouseDrag every frame while
    /// it is set.
    /// </summary>
    private bool dragging;
    
    // Этот объект в 7 и 8 пуле 
    public System.Action<SVector> SendBallPosition;
    public System.Action SendDragStart;
    public System.Action SendDragEnd;
    /// <summary>
    /// Drag frames counted since a position was last sent.
    /// </summary>
    private int frameCount;

    public Area Kitchen;
    public Area full;

    private Vector3 lastPosition;
    private bool initialized = false;

    /// <summary>
    /// Removes the cue ball from the caller's own list. Handlers are added on every call and never
    /// removed here, so passing the same handler twice makes it run twice per event.
    /// </summary>
    public void Init(List<BallObj> balls, Action<SVector> DragSend = null, Action DragStart = null, Action DragEnd = null)
    {
        balls.Remove(cueBall);
        ballsTree.Clear();
        foreach (BallObj ball in balls) ballsTree.Add(ball);

        SendDragStart += DragStart;
        SendDragEnd += DragEnd;
        SendBallPosition += DragSend;

        // Boundry shrinks the areas in place, so running it again would shrink them a second time.
        if (!initialized) // Only needs to initialize once
        {
            //dealing with the bounderies of the  cuebal
            Vector3 ballBounderies =
                cueBall.GetComponent<MeshFilter>().mesh.bounds.size * 0.5f;
            full.Boundry(ballBounderies, cueBall.transform.localScale);
            Kitchen.Boundry(ballBounderies, cueBall.transform.localScale);
            initialized = true;
        }
    }

    public void Movable(MoveState moveState)
    {
        // Refreshes the tree so ForceBall works with current ball positions.
        ballsTree.UpdatePositions();
        this.moveState = moveState;
        // Set on every call, so StateChange fires even when dragging is disabled.
        state = State.None; 
        switch (moveState)
        {
            case MoveState.Disable:
                cueStick.HandDrag(false);
                break;
            default:
                activeArea = moveState == MoveState.Full ? full : Kitchen;
                transform.position = cueBall.transform.position;
                cueStick.HandDrag(true);
                break;
        }
    }

    #region Update  

    private void Update()
    {
        if (Input.GetMouseButtonDown(0)) 
        {
            var down = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Starts the ray 10 units back along z and casts 10 units forward, so only drag-layer
            // colliders within that span under the pointer start a drag.
            down.z = transform.position.z - 10;
            if (Physics.Raycast(down, Vector3.forward, 10, LayerMask.GetMask(Tags.DRAG)))
                MouseDown();
        }
        if (dragging) MouseDrag();
        
        if (Input.GetMouseButtonUp(0) && dragging) MouseUp();
    }

    #endregion



    #region Captured Mouse

    private void MouseDown()
    {
        switch (moveState)
        {
            case MoveState.Disable:
                return;
            default:
                // Hides the cue and the hand for the duration of the drag.
                cueStick.Move(false);
                break;
        }

        dragging = true;
        state = State.Select;
        SendDragStart?.Invoke();
    }

    private void MouseDrag()
    {
        if (moveState == MoveState.Disable) return;

        var mousePos = Input.mousePosition;
        mousePos.z = -3.5f;
        var position = Camera.main.ScreenToWorldPoint(mousePos);

        // Clamps to the active area, which Init has already inset by the ball's half size.
        position = new Vector3(Mathf.Clamp(position.x, activeArea.Left, activeArea.Right),
            Mathf.Clamp(position.y, activeArea.Bottom, activeArea.Top), -3.5f);

        // On 0 the ball follows the pointer, on 2 it is pushed to a spot just touching the nearest
        // ball, and on 1 it stays where it was. The marker follows the pointer in all three cases.
        var forced = ForceBall(position, ballsTree);
        if (forced.Item1 == 0)
            cueBall.transform.position = position;
        else if (forced.Item1 == 2)
            cueBall.transform.position = forced.Item2.Value;


        transform.position = position;

        state = State.Dragging;

        frameCount++;
        // Sends only after the marker has moved at least 1 unit and at least three drag frames
        // have passed; lastPosition still advances on moves that are not sent.
        if (Vector3.Distance(lastPosition, transform.position) >= 1)
        {
            lastPosition = transform.position;
            if (frameCount >= 3)
            {
                SendBallPosition?.Invoke(transform.position.ToSVector());
                frameCount = 0;
            }
        }
    }

    #region BallsAreas

    /// <summary>
    /// Закрепляет биту по отношению к шарам на поле
    /// </summary>
    /// <returns>Value[0] = 0 - бита свободна; Value[0] = 1 - бита запинута о шар; Value[0] = 2 - отклонение достигнуто;</returns>
    public (int, Vector3?) ForceBall(Vector3 origin, KdTree<BallObj> ballsTree)
    {
        if (ballsTree.Count == 0)
            return (0, null);

        // Centre distance at which two balls just clear each other, plus 1: a radius of 10 gives
        // 21.
        float dist = cueBall.radius * 2 + 1;
        var closest = ballsTree.FindClosest(origin);

        // Vector2.Distance ignores depth.
        if (Vector2.Distance(origin, closest.transform.position) > dist)
            return (0, null);

        var directions = origin - closest.transform.position;
        directions.z = 0;
        // If the pointer sits exactly on the closest ball's centre, normalized yields zero and
        // whitePos equals that centre.
        directions = directions.normalized;

        var whitePos = closest.transform.position +
                       directions *
                       dist; // Здесь хранится координату в которую не должен попасть центральный шар

        for (int i = 0; i < ballsTree.Count; i++)
        {
            // Returns 1 if whitePos overlaps any other ball or lies outside the active area; with
            // a non-empty tree, the area test runs on the first pass.
            if (ballsTree[i].ball != closest.ball && Vector2.Distance(whitePos, ballsTree[i].transform.position) < dist ||
                (whitePos.x < activeArea.Left || whitePos.x > activeArea.Right ||
                 whitePos.y < activeArea.Bottom || whitePos.y > activeArea.Top))
                return (1, null);
        }

        whitePos.z = -3.5f;


        return (2, whitePos);
    }

    #endregion

    private void MouseUp()
    {
        switch (moveState)
        {
            case MoveState.Disable:
                dragging = false;
                return;
            default:
                cueStick.Move(true);
                break;
        }

        transform.position = cueBall.transform.position;
        dragging = false;
        state = State.Deselect;
        // The final position is always sent, even if throttling skipped the last moves.
        SendBallPosition?.Invoke(transform.position.ToSVector());
        SendDragEnd?.Invoke();
    }

    #endregion
    private KdTree<BallObj> ballsTree =
        new KdTree<BallObj>(false);
}
#region Area

[Serializable]
public class Area
{
    /// <summary>
    /// tLeft holds the left and top edges, bRight the right and bottom edges.
    /// </summary>
    [SerializeField] private Vector2 tLeft, bRight;

    public float Left => tLeft.x;
    public float Right => bRight.x;
    public float Top => tLeft.y;
    public float Bottom => bRight.y;

    /// <summary>
    /// Insets each edge by half the ball's size times its scale: a half-size of 0.5 at scale 2
    /// moves every edge 1 unit inward. The change is written into these fields permanently.
    /// </summary>
    public void Boundry(Vector2 boundry, Vector2 localScale)
    {
        var ballWidth = boundry.x * localScale.x;
        var ballHeight = boundry.y * localScale.y;

        tLeft.x = tLeft.x + ballWidth; // initial * local scale
        bRight.x = bRight.x - ballWidth;
        tLeft.y = tLeft.y - ballHeight;
        bRight.y = bRight.y + ballHeight;
    }

    public override string ToString()
    {
        return $"Left: {Left} Right: {Right} Top: {Top} Bottom: {Bottom}";
    }
}
 
#endregion
