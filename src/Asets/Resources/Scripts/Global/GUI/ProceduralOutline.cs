/*
 * In Start, draws a closed outline through Points with a LineRenderer, pushing each vertex along
 * its corner bisector by Offset. An optional distortion can move each point, and positions are in
 * local space. Fewer than three points draws nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProceduralOutline : MonoBehaviour {

    [Tooltip("Thickness of outline strip")]
    public float Thickness = 0.1f;

    [Tooltip("List of points, clockwise ordered. Last point will be connected to first.")]
    public List<Vector2> Points = new List<Vector2>();

    [Tooltip("Offset of outline strip in vertex normal outside direction")]
    public float Offset = 0.0f;

    [Tooltip("Material used for the outline")]
    public Material Material;

    public System.Func<Vector3, Vector3> DistortionFunction = null;

    void Start () {
        if (Points.Count < 3) { return; }
        LineRenderer lineRenderer = GetComponent<LineRenderer> ();

        if (lineRenderer == null) {
            lineRenderer = gameObject.AddComponent<LineRenderer> ();
        }

        var expandedPoints = new List<Vector2> ();

        for (int i = 0; i < Points.Count; i++) {
            var vPrev = Points[(i + Points.Count - 1) % Points.Count];
            var vCurr = Points[(i + 0) % Points.Count];
            var vNext = Points[(i + 1) % Points.Count];
            var vDirPrev = (vCurr - vPrev).normalized;
            var vDirNext = (vNext - vCurr).normalized;
            var cross = Vector3.Cross (vDirPrev, vDirNext).z;
            // For clockwise points the cross sign makes the bisector point outward. In the square
            // (0,0),(0,1),(1,1),(1,0), corner (0,1) has cross -1 and moves along (-1,1)/√2.
            var angleBisector = (vDirPrev - vDirNext).normalized * ((cross < 0.0f) ? 1.0f : -1.0f);
            expandedPoints.Add (Points[i] + angleBisector * Offset);
        }

        //Duplicate first 2 vertices to avoid breaks
        expandedPoints.Add (expandedPoints[0]);
        // Repeating the first two points closes the loop and overlaps one segment, so the strip
        // has no gap at the start.
        expandedPoints.Add (expandedPoints[1]);

        lineRenderer.positionCount = expandedPoints.Count;
        if (DistortionFunction == null) {
            lineRenderer.SetPositions (expandedPoints.Select (x => (Vector3) x).ToArray ());
        } else {
            // Each 2D point becomes a Vector3 with z 0 before distortion.
            lineRenderer.SetPositions (expandedPoints.Select (x => DistortionFunction ((Vector3) x)).ToArray ());
        }

        lineRenderer.material = Material;
        lineRenderer.startWidth = Thickness;
        lineRenderer.endWidth = Thickness;
        lineRenderer.useWorldSpace = false;
    }
}
