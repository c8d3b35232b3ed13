/*
 * Per-planet config entry holding calm and combat music clips.
 */
using System;
using UnityEngine;

[Serializable]
public class LevelSpecs : IListItem<PlanetIds>
{
    public AudioClip calmMusic;
    public AudioClip combatMusic;
}
