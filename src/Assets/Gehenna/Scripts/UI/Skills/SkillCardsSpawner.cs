/*
 * Fills every child slot of this object with a fresh card in Awake. The first slot shows
 * DisplayedSkill without stats. Every other slot shows only the frame of a rarity picked at random
 * from Rarities.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillCardsSpawner : MonoBehaviour {
    public GameObject SkillCardPrefab;
    public Skill DisplayedSkill;
    public List<RarityIds> Rarities;

    public void Awake() {
        var slotCount = transform.childCount;

        for (var i = 0; i < slotCount; i++) {
            var slot = transform.GetChild(i);
            var card = Instantiate(SkillCardPrefab, slot, false);
            card.name = "SkillCard";
            var cardHandlerScript = card.GetComponent<SkillCardHandler>();
            if (i == 0) {
                cardHandlerScript.SetSkillNoStats(DisplayedSkill);
            }
            else {
                // The integer overload of Random.Range excludes its upper bound, so the index
                // stays within 0 to Count-1. An empty Rarities list would fail here.
                var randomRarity = Rarities[Random.Range(0, Rarities.Count)];
                cardHandlerScript.SetSkillOnlyRarity(ListConfig<RaritySpecs, RarityIds>.getSpecs(randomRarity));
            }
        }
    }
}
