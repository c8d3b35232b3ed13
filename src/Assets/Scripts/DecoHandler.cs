/*
 * Attaches a seasonal decoration to a character's head bone, plus an optional particle effect, and
 * drops the head piece as a loose physics object once the player dies. The active type is a static
 * value shared by every instance. Start reads it from SWRVE.GetResourceAttribute, and the "deco"
 * console command can change it at runtime. Both paths call Redecorate, which rebuilds the spawned
 * objects. Redecorate stores the head prefab's collider type and bounds and then removes the
 * collider, so Update can add a fresh one when the piece falls.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using System.Collections.Generic;

public class DecoHandler : MonoBehaviour
{
    public Transform HeadBone;
    public List<Decoration> Decorations = new List<Decoration>();

    private GameObject runtimeHeadDeco;
    private GameObject runtimeParticleDeco;
    private HealthHandler playerHealthHandler;
    private Bounds headColliderBounds;
    private System.Type colliderType;

    public enum DecoType
    {
        DecoNone,
        DecoHaloween,
        DecoChristmas
    }

    [System.Serializable]
    public class Decoration
    {
        public DecoType Type;
        public GameObject HeadDecorationPrefab;
        public GameObject ParticleDecorationPrefab;
        public Vector3 HeadPivotOffset;
        public Vector3 HeadAdditionalRotation;
        public float HeadScaleMultiplier = 1.0f;
    }

    /// <summary>
    /// Because this is static, a console change or a Start read affects every DecoHandler, and the
    /// last Start to run wins.
    /// </summary>
    static DecoType currentType = DecoType.DecoNone;

    void Awake()
    {
        ConsoleCommandManager.RegisterConsoleCommand("deco", ChangeDeco, "Change pioneer or robot decoration");
    }

    void ChangeDeco(string str)
    {
        // int.Parse throws on non-numeric input, and any integer is cast with no range check. For
        // example, "deco 5" sets a type with no matching Decoration, so Redecorate logs the error
        // branch.
        int decoId = int.Parse(str);

        currentType = (DecoType)decoId;

        Redecorate();
    }

    void Start()
    {
        currentType = (DecoType)SWRVE.GetResourceAttribute("Player", "Decoration", (int)DecoType.DecoNone);

        Redecorate();
    }

    void Redecorate()
    {
        // Nothing is spawned in the BaseBuilding scene, and decorations that already exist are
        // left as they are.
        if (SceneManager.GetActiveScene().name == "BaseBuilding")
        {
            return;
        }

        // Previous instances are destroyed first, so repeated calls do not stack decorations.
        if (runtimeHeadDeco)
        {
            Destroy(runtimeHeadDeco);
        }
        if (runtimeParticleDeco)
        {
            Destroy(runtimeParticleDeco);
        }

        DecoHandler.DecoType decorationType = GetCurrentDecorationType();

        if (decorationType != DecoType.DecoNone)
        {
            Decoration deco = Decorations.FirstOrDefault(x => x.Type == decorationType);

            if (deco != null)
            {
                runtimeHeadDeco = Instantiate(deco.HeadDecorationPrefab, HeadBone);

                // The particle effect and the health handler lookup both need a LevelController;
                // outside a level only the head piece is spawned.
                if (LevelController.Instance != null)
                {
                    runtimeParticleDeco = Instantiate(deco.ParticleDecorationPrefab, transform);
                    runtimeParticleDeco.transform.localPosition = Vector3.zero;
                }

                runtimeHeadDeco.transform.localPosition = deco.HeadPivotOffset;
                runtimeHeadDeco.transform.localScale = Vector3.one * deco.HeadScaleMultiplier;
                // This multiplies onto the prefab's own local rotation rather than replacing it.
                runtimeHeadDeco.transform.localRotation *= Quaternion.Euler(deco.HeadAdditionalRotation);

                var collider = runtimeHeadDeco.GetComponent<Collider>();

                // The collider's concrete type and world bounds are kept and the component is
                // removed, so the piece does not collide while it is on the head. Update later
                // adds a collider of the same type.
                colliderType = collider.GetType();
                headColliderBounds = collider.bounds;

                Destroy(collider);
            }
            else
            {
                Debug.LogError("No decoration of type " + decorationType + " found!", gameObject);
            }
        }

        if (LevelController.Instance != null)
        {
            // The handler is cached once, and later Redecorate calls reuse it.
            if (playerHealthHandler == null)
            {
                playerHealthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
            }
        }
    }

    DecoType GetCurrentDecorationType()
    {
        return currentType;
    }

    void Update()
    {
        // The parent check makes this branch run once: after SetParent(null), the condition fails
        // on later frames.
        if (runtimeHeadDeco != null && playerHealthHandler != null && playerHealthHandler.isDead() && runtimeHeadDeco.transform.parent != null)
        {
            runtimeHeadDeco.transform.SetParent(null);
            var collider = runtimeHeadDeco.AddComponent(colliderType) as Collider;
            collider.bounds.SetMinMax(headColliderBounds.min, headColliderBounds.max);
            // Adding a Rigidbody lets the detached piece fall under physics.
            var rigidbody = runtimeHeadDeco.AddComponent<Rigidbody>();
        }
    }
}
