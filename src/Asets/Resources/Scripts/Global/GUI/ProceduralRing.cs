/*
 * Adds a LineRenderer in Start and traces 49 points round a circle of Radius in the local XZ
 * plane. Update redraws the points when Radius has moved more than 0.01 since the last redraw and
 * applies Thickness as width every frame. Enabling or disabling this component toggles the
 * renderer.
 */
using UnityEngine;

/// <summary>
/// Draws a line in the XZ plane as a circle of 48 segments. Allows specification of thickness and radius
/// </summary>

public class ProceduralRing : MonoBehaviour
{
    [Tooltip("Radius used e.g. in animations, the 'base' radius")]
    public float ReferenceRadius = 1.0f;
    [Tooltip("Current radius of ring")]
    public float Radius = 1.0f;
    [Tooltip("Current thickness of ring")]
    public float Thickness = 0.1f;
    [Tooltip("Current color of ring")]
    public Color Color = Color.white;

    private LineRenderer lineRenderer;
    private const int outlineQuality = 48;
    /// <summary>
    /// A start of 0.1 makes the first Update redraw unless Radius is within 0.01 of it.
    /// </summary>
    private float prevRadius = 0.1f;

    private void OnEnable() {
        // On the first enable, OnEnable runs before Start adds the renderer, so it may find none.
        LineRenderer line = GetComponent<LineRenderer>();
        if (line != null) line.enabled = true;
    }

    private void OnDisable()
    {
        LineRenderer line = GetComponent<LineRenderer>();
        if (line != null) line.enabled = false;
    }

    void Start()
    {
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        // 49 points for 48 segments; the last sits at 2π, on top of the first, which closes the
        // ring.
        lineRenderer.positionCount = outlineQuality + 1;

        for (int currentIndex = 0; currentIndex < outlineQuality + 1; currentIndex++)
        {
            // x = sin and z = cos put index 0 at (0,0,R); index 12 gives π/2, i.e. (R,0,0).
            float angularPosition = (float)currentIndex / (float)outlineQuality * Mathf.PI * 2.0f;
            float x = Mathf.Sin(angularPosition);
            float z = Mathf.Cos(angularPosition);
            lineRenderer.SetPosition(currentIndex, new Vector3(x, 0f, z) * Radius);
        }

        lineRenderer.material = new Material(Shader.Find("Unlit/ColorOnly"));
        // The first Update replaces this width with Thickness.
        lineRenderer.widthMultiplier = 0.1f;
        lineRenderer.useWorldSpace = false;
        transform.localPosition = Vector3.zero;
    }

    void Update()
    {
        //Only redraw if it is necessary
        if (Mathf.Abs(Radius - prevRadius) > 0.01)
        {
            prevRadius = Radius;
            for (int currentIndex = 0; currentIndex < outlineQuality + 1; currentIndex++)
            {
                float angularPosition = (float)currentIndex / (float)outlineQuality * Mathf.PI * 2.0f;
                float x = Mathf.Sin(angularPosition);
                float z = Mathf.Cos(angularPosition);
                lineRenderer.SetPosition(currentIndex, new Vector3(x, 0f, z) * Radius);
            }
        }

        lineRenderer.widthMultiplier = Thickness;
    }

    /// <summary>
    /// The points are redrawn on the next Update, and only if the change exceeds 0.01.
    /// </summary>
    public void updateRadius(float value) {
        Radius = value;
    }
}
