/*
 * Tints the player's gun each frame by casting a ray from a point 20 units above the player along
 * RayDir. The tint is mostly opaque when something other than this object's collider is hit, faint
 * when the ray hits that collider, and half-transparent white when nothing is hit.
 */
using UnityEngine;

public class ShadowHandler : MonoBehaviour
{
    public Vector3 RayDir;
    public Color ShadowColor;
    public Color White;
    Color TempColor = new Color(1, 1, 1, 1);
    public GameObject Player;
    public GameObject playerGun;

    SkinnedMeshRenderer _playerMeshRenderer;
    MeshRenderer[] _playerGunRenderers;
    Collider _playerCollider;

    int _layerMask;

    void Start()
    {
        _playerGunRenderers = playerGun.GetComponentsInChildren<MeshRenderer>();
        _playerCollider = GetComponent<Collider>();
        // The two named layers are combined and then inverted, so the ray hits every layer except
        // InvisibleCollider and Ignore Raycast.
        _layerMask = 1 << LayerMask.NameToLayer("InvisibleCollider"); 
        _layerMask |= 1 << LayerMask.NameToLayer("Ignore Raycast");
        _layerMask = ~_layerMask;
    }
    void Update()
    {
        var up = Player.transform.position;
        up.y = 20;


        RaycastHit hit;
        if(Physics.Raycast(up, (RayDir * 50), out hit, Mathf.Infinity, _layerMask))
        {
            // Only the alpha changes; the RGB set on ShadowColor in the inspector is kept.
            if (_playerCollider != hit.collider) ShadowColor = new Color(ShadowColor.r, ShadowColor.g, ShadowColor.b, 0.9f);

            else ShadowColor = new Color(ShadowColor.r, ShadowColor.g, ShadowColor.b, 0.3f);
            foreach (var rend in _playerGunRenderers)
                rend.material.color = ShadowColor;
            
        }
        else
        {
            // The RGB stays white and only the alpha is set.
            TempColor.a = 0.5f;
            foreach (var rend in _playerGunRenderers)
                rend.material.color = TempColor;
        }
    }
}
