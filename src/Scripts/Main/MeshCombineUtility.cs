using UnityEngine;

public class MeshCombineUtility {
    public struct MeshInstance {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    // The expensive part of combining multiple meshes is copying their geometry into one single piece.
    // Unity is pretty efficient at doing so and it still means far fewer rendering batches will be required.
    // So on the assumption that it will be fast common opinion to make sure it really is fast we are simply
    // using Mesh.CombineMeshes.
    public static Mesh Combine(MeshInstance[] _combines) {
        Mesh combinedMesh = new Mesh();
        combinedMesh.name = "Combined Mesh";

        CombineInstance[] combineInstances = new CombineInstance[_combines.Length];

        for (int i = 0; i < _combines.Length; i++) {
            combineInstances[i].mesh = _combines[i].mesh;
            combineInstances[i].transform = _combines[i].transform;
        }

        combinedMesh.CombineMeshes(combineInstances);

        return combinedMesh;
    }
}
