/*
 * Holds a pocket's front and back edges as transform pairs. HoleDivider fills points with the
 * front edge's Mathica.VectorDevider points followed by the back edge's, at the same precision, so
 * points stays null until it runs.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class HolePoints
{
    public List<Vector3> points { get; private set; }
    public Transform fromFront;
    public Transform toFront;
    public Transform fromBack;
    public Transform toBack;
    public void HoleDivider(int precisionDevide)
    {
        points = Mathica.VectorDevider(fromFront.position, toFront.position, precisionDevide);
        points.AddRange(Mathica.VectorDevider(fromBack.position, toBack.position, precisionDevide));
    }
}
