/*
 * Shows a 3D preview for a chosen skill. Gear and weapon skills show their matching entry from
 * Skill3dModels, scaled in by a tween and given a locked or unlocked material. Passive skills
 * instead recolour the animated pioneer character and fire its animator trigger keyed by the
 * skill's Id. Skill3DModel caches a model's renderers and particle systems, so Initialize, run in
 * Awake, must come before SetMaterial or the particle toggle.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Skill3DModel {
    public Skill Skill;
    public GameObject Model;

    private Renderer[] renderers;
    private ParticleSystem[] particleSystems;

    public void Initialize() {
        // Only the first Renderer found in the hierarchy is stored, so SetMaterial recolours that
        // single renderer.
        renderers = new[] {Model.GetComponentInChildren<Renderer>()};

        particleSystems = Model.GetComponentsInChildren<ParticleSystem>();
    }

    public void SetMaterial(Material material) {
        for (var i = 0; i < renderers.Length; i++)
            renderers[i].material = material;
    }

    public void SetParticleSystemsActiveState(bool state) {
        for (var i = 0; i < particleSystems.Length; i++) particleSystems[i].gameObject.SetActive(state);
    }
}

public class Skills3DPreview : MonoBehaviour {
    public List<Skill3DModel> Skill3dModels;
    public Animator pioneer;
    private Material lockedMaterial;
    private Material unlockedMaterial;


    private ObjectInputRotator objectInputRotator;

    private Material _currentMaterial;

    protected virtual void Awake() {
        for (var i = 0; i < Skill3dModels.Count; i++) Skill3dModels[i].Initialize();
        // A copy is made, so tinting it leaves the loaded material asset unchanged.
        lockedMaterial = new Material(Resources.Load("Models/Materials/DisabledMat") as Material);
        lockedMaterial.color = new Color(0.15f, 0.83f, 1f);
        unlockedMaterial = Resources.Load("GlobalMat") as Material;
    }

    public void SetSkill(Skill skill, bool likeUnlock = false) {
        // findModel also activates the matching model and deactivates all others, which hides
        // every model when a passive skill is shown.
        var foundModel = findModel(skill);
        var skills = GameData.Instance.getSkills();
        
        // A non-passive skill with no matching model falls through both branches, leaving all
        // models hidden and the pioneer untouched.
        if (foundModel != null && skill.Category != skills.PassiveSkill) {
            showGearOrWeaponModel(foundModel, skill, likeUnlock);
        }
        else if (skill.Category == skills.PassiveSkill) {
            showPasiveSkillsModel(skill);
        }
    }

    private Skill3DModel findModel(Skill skill) {
        Skill3DModel foundModel = null;
        for (var i = 0; i < Skill3dModels.Count; i++) {
            // Matching compares references. If several entries share a skill, all of them are
            // activated but the last one is returned.
            var found = Skill3dModels[i].Skill == skill;
            if (found) foundModel = Skill3dModels[i];
            Skill3dModels[i].Model.SetActive(found);
        }

        return foundModel;
    }

    private void showPasiveSkillsModel(Skill skill) {
        var isLocked = skill.IsLocked();
        var renderers = pioneer.GetComponentsInChildren<Renderer>();
        _currentMaterial = isLocked ? lockedMaterial : unlockedMaterial;
        for (var i = 0; i < renderers.Length; i++) renderers[i].material = _currentMaterial;
        pioneer.transform.parent.gameObject.SetActive(true);
        pioneer.SetTrigger(skill.Id);
    }

    /// <summary>
    /// When fromRankPanel, passed in as likeUnlock, is true, a locked skill still gets the unlocked
    /// material; its particles still follow the lock state.
    /// </summary>
    private void showGearOrWeaponModel(Skill3DModel foundModel, Skill skill, bool fromRankPanel) {
        foundModel.Model.transform.localScale = Vector3.one;
        iTween.Stop(foundModel.Model);
        iTween.ScaleFrom(foundModel.Model, iTween.Hash(
            "scale", Vector3.one * 0.5f,
            "time", .25f,
            "easeType", iTween.EaseType.easeOutBack,
            "delay", .02f));
        var isLocked = skill.IsLocked();
        // Both inner branches yield unlockedMaterial, so the locked material is used only for a
        // locked skill outside the rank panel.
        _currentMaterial = isLocked && !fromRankPanel ? lockedMaterial :
                           skill.Category.ResourcePrefix != "Gear_" ? unlockedMaterial :
                           unlockedMaterial;
        foundModel.SetMaterial(_currentMaterial);
        foundModel.SetParticleSystemsActiveState(!isLocked);

        // Hiding the pioneer's parent removes the passive-skill character while a gear or weapon
        // model is shown.
        pioneer.transform.parent.gameObject.SetActive(false);
        // The rotator is optional and comes from SetInputRotator. Without it, the model is not
        // made rotatable.
        if (objectInputRotator) objectInputRotator.setTarget(foundModel.Model);
    }

    public void SetInputRotator(ObjectInputRotator objectInputRotator) {
        this.objectInputRotator = objectInputRotator;
    }
}
