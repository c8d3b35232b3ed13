/*
 * Spawns the 3D preview prefab under SkillsParent in Awake and exposes its Skills3DPreview. Each
 * enable points the camera at mainTexture. ActivateSkillChangedEffect bursts 25 particles from
 * each listed system.
 */
using UnityEngine;


public class Skills3DPreviewManager : MonoBehaviour {
    public Transform SkillsParent;
    public GameObject Skills3DPrefab;
    public Skills3DPreview Skills3DPreview;
    public RenderTexture mainTexture;
    public Camera myCamera;
    public ParticleSystem[] ParticleSystems;

    public void Awake() {
        var go = Instantiate(Skills3DPrefab, SkillsParent);
        go.transform.localPosition = Vector3.zero;
        Skills3DPreview = go.GetComponent<Skills3DPreview>();
    }

    public void OnEnable() {
        myCamera.targetTexture = mainTexture;
    }

    public void ActivateSkillChangedEffect() {
        for (int i = 0; i < ParticleSystems.Length; i++) {
            ParticleSystems[i].Emit(25);
        }
    }
}
