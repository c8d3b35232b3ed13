/*
 * Welds vertices of a mesh in place: vertices are sorted into a grid of cubic buckets over the
 * mesh bounds, and each one is merged with an earlier kept vertex in the same bucket when they are
 * close enough. Triangles are remapped through the old-to-new index table, UVs, colours and
 * tangents are carried over, and normals are recalculated.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshTools : MonoBehaviour {
    public Mesh mesh;
    /// <summary>
    /// Compared against squared distance, so 0.0001 merges vertices closer than 0.01.
    /// </summary>
    public float threshold;
    /// <summary>
    /// Edge length of a bucket cell; must be above zero because it divides the bounds.
    /// </summary>
    public float bucketStep;

    public void Start() {
    }

    public void AutoWeld(Mesh mesh) {
        Vector3[] oldVertices = mesh.vertices;
        Vector3[] newVertices = new Vector3[oldVertices.Length];
        int[] old2new = new int[oldVertices.Length];
        int newSize = 0;

        // Find AABB
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        for (int i = 0; i < oldVertices.Length; i++) {
            if (oldVertices[i].x < min.x) min.x = oldVertices[i].x;
            if (oldVertices[i].y < min.y) min.y = oldVertices[i].y;
            if (oldVertices[i].z < min.z) min.z = oldVertices[i].z;
            if (oldVertices[i].x > max.x) max.x = oldVertices[i].x;
            if (oldVertices[i].y > max.y) max.y = oldVertices[i].y;
            if (oldVertices[i].z > max.z) max.z = oldVertices[i].z;
        }

        // Make cubic buckets, each with dimensions "bucketStep"
        int bucketSizeX = Mathf.FloorToInt((max.x - min.x) / bucketStep) + 1;
        int bucketSizeY = Mathf.FloorToInt((max.y - min.y) / bucketStep) + 1;
        int bucketSizeZ = Mathf.FloorToInt((max.z - min.z) / bucketStep) + 1;
        List<int>[, ,] buckets = new List<int>[bucketSizeX, bucketSizeY, bucketSizeZ];

        // Make new vertices
        for (int i = 0; i < oldVertices.Length; i++) {
            // Determine which bucket it belongs to
            int x = Mathf.FloorToInt((oldVertices[i].x - min.x) / bucketStep);
            int y = Mathf.FloorToInt((oldVertices[i].y - min.y) / bucketStep);
            int z = Mathf.FloorToInt((oldVertices[i].z - min.z) / bucketStep);

            // Check to see if it's already been added
            if (buckets[x, y, z] == null)
                buckets[x, y, z] = new List<int>();

            bool alreadyAdded = false;
            for (int j = 0; j < buckets[x, y, z].Count; j++) {
                Vector3 to = newVertices[buckets[x, y, z][j]] - oldVertices[i];
                // Only vertices in the same cell are compared, so close vertices on opposite sides
                // of a cell boundary stay separate. A vertex is tested against kept vertices, not
                // against earlier merged ones.
                if (Vector3.SqrMagnitude(to) < threshold) {
                    old2new[i] = buckets[x, y, z][j];
                    alreadyAdded = true;
                    break;
                }
            }

            // Skip to next old vertex if this one is already there
            if (alreadyAdded)
                continue;

            // Add new vertex
            newVertices[newSize] = oldVertices[i];
            buckets[x, y, z].Add(newSize);
            old2new[i] = newSize;
            newSize++;
        }

        // Make new triangles
        int[] oldTris = mesh.triangles;
        int[] newTris = new int[oldTris.Length];
        for (int i = 0; i < oldTris.Length; i++) {
            newTris[i] = old2new[oldTris[i]];
        }

        Vector3[] vertices = new Vector3[newSize];
        for (int i = 0; i < newSize; i++)
            vertices[i] = newVertices[i];

        // Carry UVs, colors and tangents over to the welded vertices
        Vector2[] oldUVs = mesh.uv;
        Color[] oldColors = mesh.colors;
        Vector4[] oldTangents = mesh.tangents;
        Vector2[] uvs = new Vector2[oldUVs.Length > 0 ? newSize : 0];
        Color[] colors = new Color[oldColors.Length > 0 ? newSize : 0];
        Vector4[] tangents = new Vector4[oldTangents.Length > 0 ? newSize : 0];
        for (int i = 0; i < oldVertices.Length; i++) {
            // When several old vertices merge, the last one in the old order supplies the
            // attribute.
            if (uvs.Length > 0) uvs[old2new[i]] = oldUVs[i];
            if (colors.Length > 0) colors[old2new[i]] = oldColors[i];
            if (tangents.Length > 0) tangents[old2new[i]] = oldTangents[i];
        }

        // Assign new vertices & triangles
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.colors = colors;
        mesh.tangents = tangents;
        mesh.triangles = newTris;
        mesh.RecalculateNormals();
    }
}
