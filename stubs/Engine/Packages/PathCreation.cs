// Stand-in for the Path Creator package (PathCreation): a path through the points that the scene
// gives the creator (in its local space), measured along its straight segments.
using System.Linq;
using UnityEngine;

namespace PathCreation
{
    public enum EndOfPathInstruction { Stop }

    public class VertexPath
    {
        readonly Vector3[] points;
        readonly float[] distances;
        public float length => distances[distances.Length - 1];

        public VertexPath(Vector3[] points)
        {
            this.points = points;
            distances = new float[points.Length];
            for (var i = 1; i < points.Length; i++) distances[i] = distances[i - 1] + Vector3.Distance(points[i - 1], points[i]);
        }

        /// <summary>The point that far along the path; Stop holds it at the ends.</summary>
        public Vector3 GetPointAtDistance(float distance, EndOfPathInstruction endOfPathInstruction)
        {
            distance = Mathf.Clamp(distance, 0, length);
            for (var i = 1; i < points.Length; i++)
                if (distance <= distances[i])
                {
                    var segment = distances[i] - distances[i - 1];
                    return Vector3.Lerp(points[i - 1], points[i], segment > 0 ? (distance - distances[i - 1]) / segment : 1);
                }
            return points[points.Length - 1];
        }
    }

    public class PathCreator : MonoBehaviour
    {
        /// <summary>The path's points in this object's space, as the scene sets them.</summary>
        public Vector3[] points = new Vector3[0];

        public VertexPath path => new VertexPath(points.Length > 0 ? points.Select(transform.TransformPoint).ToArray() : new[] { transform.position });
    }
}
