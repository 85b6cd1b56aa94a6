/*
 * Draws the aiming guide: a white line from the cue ball to the contact point, a ghost-ball
 * marker, and two short lines for the cue ball's and object ball's paths after contact. Each line
 * is a SpriteRenderer stretched through its size; DrawLine places it at a fixed z of -30 and pads
 * its width. SetHint swaps the marker sprite and collapses both deflection lines for an illegal
 * target, and SetToWall collapses them when the aim ends on a cushion. Transparency fades all
 * parts together.
 */
using UnityEngine;

public class HintLine : MonoBehaviour
{
    [SerializeField] Sprite correctSprite;
    [SerializeField] Sprite wrongSprite;
    [SerializeField] SpriteRenderer ballHintRender;
    [SerializeField] Transform ballHintTrs;
    [SerializeField] SpriteRenderer lineWhiteRender;
    [SerializeField] SpriteRenderer lineWhiteColideRender;
    [SerializeField] SpriteRenderer lineBallColideRender;
    [SerializeField] Transform cleaner;

    internal void Activation(bool active)
    {
        lineWhiteRender.gameObject.SetActive(active);
        lineWhiteColideRender.gameObject.SetActive(active);
        lineBallColideRender.gameObject.SetActive(active);
        cleaner.gameObject.SetActive(active);
        ballHintRender.gameObject.SetActive(active);
    }
    internal void SetCueBallHint(Vector3 position, Vector3 direction,float size, Vector2 cleanerPoint)
    {
        // The line starts 0.65 units behind position along direction; the cleaner sits at
        // cleanerPoint, on the white line's z.
        DrawLine(lineWhiteRender, position + direction * -0.65f, size);
        cleaner.gameObject.SetActive(true);
        cleaner.position = new Vector3(cleanerPoint.x, cleanerPoint.y, lineWhiteRender.transform.position.z);
          
    }
    internal void SetCueBallColideHint(Vector3 position, Vector3 direction, float size,Vector3 rotation)
    {
        DrawLine(lineWhiteColideRender, position + direction * -0.65f, size);
        // Setting transform.up from rotation turns the sprite to point along the deflected path.
        lineWhiteColideRender.transform.up = rotation;
    }
    internal void SetBallColideHint(Vector3 position, Vector3 direction, float size, Vector3 rotation)
    {
        DrawLine(lineBallColideRender, position, size);
        lineBallColideRender.transform.up = rotation;
    }
    internal void SetHint(Vector3 position, bool isCorrect)
    {
        ballHintTrs.position = position;
        if (!isCorrect)
        {
            // Shortens the white line by 1.28 and zeroes the width of both deflection lines, so
            // only the approach line and the wrong-ball marker remain.
            lineWhiteRender.size = new Vector2(lineWhiteRender.size.x - 1.28f, 1.28f);
            lineWhiteColideRender.size = new Vector2(0, 1.28f);
            lineBallColideRender.size = new Vector2(0, 1.28f);
            ballHintRender.sprite = wrongSprite;
        }
        else
        {
            ballHintRender.sprite = correctSprite;
        }
    }
    private void DrawLine(SpriteRenderer render, Vector3 position, float size)
    {
        position.z = -30f;
        render.transform.position = position;
        // Width is padded by 1.2 while height stays 1.28, so a size of 10 draws 11.2 by 1.28.
        render.size = new Vector2(size + 1.2f, 1.28f);
    }
    internal void SetToWall(Vector3 vecPos, float distance)
    {
        // On a cushion hit the white line spans distance plus 0.6, both deflection lines are
        // hidden by zero width, and the cleaner is switched off.
        lineWhiteRender.size = new Vector2(distance + 0.6f, 1.28f);
        lineWhiteColideRender.size = new Vector2(0, 1.28f);
        lineBallColideRender.size = new Vector2(0, 1.28f);
        cleaner.gameObject.SetActive(false);
    }
    internal void Transparency(float transparency)
    {
        // Every part keeps a white tint and shares one alpha, and the cleaner's renderer is looked
        // up on every call.
        lineWhiteRender.color = new Color(1, 1, 1,transparency);
        lineWhiteColideRender.color = new Color(1, 1, 1, transparency);
        lineBallColideRender.color = new Color(1, 1, 1, transparency);
        ballHintRender.color = new Color(1, 1, 1, transparency);
        cleaner.GetComponentInChildren<SpriteRenderer>().color = new Color(1, 1, 1, transparency);
    }
}
