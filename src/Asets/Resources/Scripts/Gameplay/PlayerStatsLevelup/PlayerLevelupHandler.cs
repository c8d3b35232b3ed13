/*
 * On Awake, builds the player's look in three steps that must stay in order, since each reads
 * fields set by the step before. First it picks a pioneer model and avatar by the armour tier in
 * GameData, reusing a matching child or loading the prefab. Next it finds the model's weapon
 * holder and head collider, clears the holder down to its barrel markers, and mounts the equipped
 * weapon. Last it hands the weapon, barrels, mesh and head to PlayerController,
 * PlayerShootingHandler, ShadowHandler and PlayerHealthHandler. A static flag gives the player's
 * weapon to the first instance to wake and the ghost's weapon to later ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class PlayerLevelupHandler : MonoBehaviour {
    private GameObject parentObject;
    private GameObject pioneerModel;
    private Collider pineerHead;
    private Transform weaponHandler;
    private Transform[] listOfGuns;
    private Transform currentMesh;
    private Animator mainAnimator;
    private Avatar currentModelAvatar;
    /// <summary>
    /// Indexed by tier minus one: tier 2 uses [1], tier 3 uses [2], and any other tier uses [0].
    /// </summary>
    [Tooltip("Changing the avatar at runtime is not fully supported so we need here references")]
    public Avatar[] AvatarsOfPioneerModel;
    public bool HidePioneerModel;
    private string modelName;

    private List<GameObject> listOfAttachedWeapons = new List<GameObject>();
    private string pathToPoneerModel = "Prefabs/Characters/";
    /// <summary>
    /// Static, so all instances share it; it stays true until some instance is disabled.
    /// </summary>
    private static bool hasPlayerWeapon;

    private PlayerShootingHandler playerShootingHandler;

    private void Awake() {
        playerShootingHandler = GetComponent<PlayerShootingHandler>();

        SpawnPioneerModel();
        SetWeaponForPioneerModel();
        SetDataForSpawnedModel();

        // GameObject.Find searches the whole scene for the first active object named "weapon", not
        // only this hierarchy.
        if (HidePioneerModel) {
            gameObject.GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
            GameObject.Find("weapon").SetActive(false);
        }
    }

    private void OnDisable() {
        // Clearing the flag lets the next instance to wake take the player's active weapon again.
        hasPlayerWeapon = false;
    }

    private void SpawnPioneerModel() {
        parentObject = gameObject;
        mainAnimator = parentObject.GetComponent<Animator>();

        switch (GameData.Instance.playerArmourTier) {
            case 2:
                modelName = "SK_NewPioneer_2";
                currentModelAvatar = AvatarsOfPioneerModel[1];
                break;
            case 3:
                modelName = "SK_NewPioneer_3";
                currentModelAvatar = AvatarsOfPioneerModel[2];
                break;
            default:
                modelName = "SK_NewPioneer_1";
                currentModelAvatar = AvatarsOfPioneerModel[0];
                break;
        }

        // If a child has the specific model we're looking for, delete all other children models
        Transform desiredModel = null;
        // Walks the children backwards and destroys every pioneer model except the one for this
        // tier. Destroy waits until the end of the frame, so the indices stay valid during the
        // loop.
        for (int i = transform.childCount - 1; i >= 0; --i) {
            var child = transform.GetChild(i);
            if (child.name.Contains("SK_NewPioneer_")) {
                if (!child.name.Contains(modelName)) {
                    Destroy(child.gameObject);
                } else {
                    // Found desired model
                    desiredModel = child;
                }
            }
        }

        // Check if desired model was foudn
        if (desiredModel && desiredModel.name.Contains(modelName)) {
            // Reuse works after a rename because "SK_NewPioneer_2prefab" contains
            // "SK_NewPioneer_2". With no match, the else branch loads e.g.
            // Prefabs/Characters/SK_NewPioneer_2prefab under this object.
            pioneerModel = desiredModel.gameObject;
        } else {
            // No valid child, spawn model
            pioneerModel = Instantiate(Resources.Load(pathToPoneerModel + modelName + "prefab"), Vector3.zero,
                                                    Quaternion.Euler(Vector3.zero), parentObject.transform) as GameObject;
        }
        
        pioneerModel.transform.localPosition = Vector3.zero;
        pioneerModel.transform.localRotation = Quaternion.Euler(Vector3.zero);
        // The mesh must be a direct child named exactly modelName; SetDataForSpawnedModel hands it
        // to ShadowHandler.
        currentMesh = pioneerModel.gameObject.transform.Find(modelName);
        // Rebind makes the Animator pick up the bone hierarchy of the new or reused model.
        GetComponent<Animator>().Rebind();
    }

    private void SetWeaponForPioneerModel() {
        //getting the weapon handler
        Transform[] listOfChildren;
        listOfChildren = pioneerModel.gameObject.GetComponentsInChildren<Transform>();

        //from all children find the weaponHolder
        for (int i = 0; i < listOfChildren.Length; ++i) {
            // The search stops at the first name containing "weapon", so a Head collider is found
            // only if it comes earlier in the depth-first order.
            if (listOfChildren[i].gameObject.name.Contains("weapon")) {
                weaponHandler = listOfChildren[i];
                break;
            }
            if (listOfChildren[i].gameObject.name.Contains("Head")) {
                pineerHead = listOfChildren[i].gameObject.GetComponent<Collider>();
            }
        }

        listOfGuns = weaponHandler.gameObject.GetComponentsInChildren<Transform>();
        if (listOfGuns == null) {
            Debug.LogError("Pioneer prefab has no attached weapons !");
            return;
        }

        foreach (Transform weapon in listOfGuns) {
            // Everything under the holder except the barrel markers and the holder itself is
            // destroyed. The array still holds the destroyed entries, because Destroy is deferred.
            if (weapon.gameObject.name != "barrel_short_distance" && weapon.gameObject.name != "barrel_long_distance" && weapon.gameObject.name != "barrel" && weapon.gameObject.name != "weapon") {
                Destroy(weapon.gameObject);
            }
        }

        GameObject selecteWeapon_go;
        WeaponSpecs equipedWeaponSpecs;

         try {
            // The first instance after a reset equips the player's weapon, and every later one
            // equips the ghost's weapon.
            if (!hasPlayerWeapon) {
                equipedWeaponSpecs = GameData.Instance.getActiveWeapon();   
                hasPlayerWeapon = true;
            } else {
                equipedWeaponSpecs = GhostController.Instance.getGhostActiveWeapon();
            }
            selecteWeapon_go = (GameObject)Instantiate(Resources.Load(equipedWeaponSpecs.weaponPrefabPath), Vector3.zero, Quaternion.Euler(Vector3.zero));
            setWeaponObjectToPlayer(selecteWeapon_go);
        } catch (System.ArgumentException e) {
            //In case we don't have the weapon on specified paths, we default to Assault Rifle
            Debug.LogError("Error: Wrong path to the wepon prefab! Assault Rifle is added as default weapon! " + e.Message);
            // Instantiate throws ArgumentException when Resources.Load returned null. The fallback
            // rifle then takes its specs from the player's active weapon, in both the player and
            // the ghost branch.
            selecteWeapon_go = Instantiate(Resources.Load("Models/NewPioneer/Weapons/AssaultRifleHandler"), Vector3.zero, Quaternion.Euler(Vector3.zero)) as GameObject;
            setWeaponObjectToPlayer(selecteWeapon_go);
            equipedWeaponSpecs = GameData.Instance.getActiveWeapon();
        }

        //From prefab weapon, we take the linerenderer and let PlayerShootingHandler use it for drawing the bullet path
        for (int i = 0; i < listOfGuns.Length; i++) {
            // Barrels come from the model's own holder, captured before the weapon was mounted.
            // The weapon is mounted first because this loop reads heldGun: a Minigun fires from
            // barrel_long_distance, any other gun from barrel.
            if (listOfGuns[i].gameObject.name == "barrel_short_distance") {
                playerShootingHandler.bulletSpawnShort = listOfGuns[i].transform;
            } else if (listOfGuns[i].gameObject.name == "barrel" && !GetComponent<PlayerController>().heldGun.name.Contains("Minigun")) {
                playerShootingHandler.bulletSpawn = listOfGuns[i].transform;
            } else if (listOfGuns[i].gameObject.name == "barrel_long_distance" && GetComponent<PlayerController>().heldGun.name.Contains("Minigun")) {
                playerShootingHandler.bulletSpawn = listOfGuns[i].transform;
            }
        }

        // If the weapon has an effect handler, it gets the range and the shooting handler.
        WeaponEffectHandler effectHandler = selecteWeapon_go.GetComponent<WeaponEffectHandler>();
        if (effectHandler != null) {
            effectHandler.setRange(equipedWeaponSpecs.range);
            effectHandler.setShootingHandler(playerShootingHandler);
        }
    }

    /// <summary>
    /// Parents the weapon to the holder with zero local offset and unit scale, then registers it as
    /// the held gun and gives its child Animator to the shooting handler.
    /// </summary>
    private void setWeaponObjectToPlayer(GameObject _selectedWeaponMesh) {
        _selectedWeaponMesh.transform.SetParent(weaponHandler);
        _selectedWeaponMesh.transform.localPosition = Vector3.zero;
        _selectedWeaponMesh.transform.localRotation = Quaternion.Euler(Vector3.zero);
        _selectedWeaponMesh.transform.localScale = new Vector3(1, 1, 1);
        GetComponent<PlayerController>().heldGun = _selectedWeaponMesh;
        GetComponent<ShadowHandler>().playerGun = _selectedWeaponMesh;
        playerShootingHandler.setWeaponAnimator(_selectedWeaponMesh.GetComponentInChildren<Animator>());
    }

    private void SetDataForSpawnedModel() {
        // The "prefab" suffix still contains modelName, so the child check in SpawnPioneerModel
        // keeps this model on the next spawn.
        pioneerModel.name = modelName + "prefab";
        mainAnimator.avatar = currentModelAvatar;
        mainAnimator.enabled = true;

        parentObject.GetComponent<ShadowHandler>().Player = currentMesh.gameObject;

        parentObject.GetComponent<PlayerHealthHandler>().bodyPosition = pineerHead;
    }

    public GameObject getPioneerModel() {
        return pioneerModel;
    }
}
