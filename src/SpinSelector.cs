/*
 * A draggable aim inside a circle. Tapping the ball enlarges the control to the canvas center,
 * dragging moves the aim within radius with a dead zone and axis snapping, and tapping again
 * shrinks it back. value is the aim's offset from its start position, and for drag-set values
 * valueNormalized has length at most 1.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class SpinSelector : MonoBehaviour, IDragHandler, IPointerClickHandler {
    public float radius = 180;
    /// <summary>
    /// Maximize sets the scale to one, so this reads true after Maximize only if the resting scale
    /// is below one.
    /// </summary>
    public bool activated => transform.localScale.x > defaultScale.x;
    Vector3 _value = Vector3.zero;
    public Vector3 value {
        set {
            _value = value;
            aim.transform.localPosition = center + value;
        }
        get => _value;
    }
    public Vector3 valueNormalized => _value / radius;
    [SerializeField] Image aim;
    [SerializeField] Image ball;
    Vector3 center;
    Vector3 defaultPosition;
    Vector3 defaultScale;
    Vector3 deltaValue;
    private bool enable = true;
    void Start()
    {
        center = aim.transform.localPosition;
        defaultPosition = transform.position;
        defaultScale = transform.localScale;
    }
    /// <summary>
    /// Walks up the parents until a Canvas is found, and returns null past the root.
    /// </summary>
    Canvas getCanvas(GameObject g){
        if(g.GetComponent<Canvas>() != null)
            return g.GetComponent<Canvas>();
        if(g.transform.parent != null)
            return getCanvas(g.transform.parent.gameObject);
            return null;
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        if(activated)
            Minimize();
        else{
            // While small, only a hit on the object named BallImage enlarges it.
            if(eventData.pointerCurrentRaycast.gameObject.name == "BallImage")
                Maximize ();
        }
    }
    public void SetEnable(bool enable)
    {
        if (this.enable == enable) return;
        this.enable = enable;

        ball.color = new Color(ball.color.r, ball.color.g, ball.color.b, enable ? 1: 0.6f);
    }
    public void Maximize()
    {
        if(!enable) return;
        var canvas = getCanvas(gameObject);
        transform.position = canvas.pixelRect.center;
        transform.localScale = Vector3.one;
        deltaValue = value;
    }
    public void Minimize()
    {
        if(!enable) return;
        transform.position = defaultPosition;
        transform.localScale = defaultScale;
         // Small leftover offsets under 20 units snap back to zero on close.
         if(value.magnitude < 20)
         {
             value = Vector3.zero;
         }
        deltaValue = value;
    }
    public void OnDrag(PointerEventData eventData)
    {
        if(!enable) return;
        deltaValue += (Vector3)eventData.delta;
        // With radius 180, an offset of (300, 0) is clamped to (180, 0). (50, 10) has |y| under
        // 20, so it becomes (50, 0). (10, 5) is under 20 long, so it becomes zero.
        Vector3 offset = deltaValue - center;
        if (offset.magnitude > radius)
        {
            offset.Normalize();
            offset *= radius;
        }
        if(offset.magnitude < 20){
            value = Vector3.zero;
        }
        else{
            if (Mathf.Abs(offset.y) < 20)
            {
                value = new Vector3(offset.x, 0, offset.z);
            } else {
                if (Mathf.Abs(offset.x) < 20)
                {
                    value = new Vector3(0, offset.y, offset.z);
                }
                else
                {
                    value = offset;
                }
            }
        }
        
    }
}
