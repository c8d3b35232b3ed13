/*
 * Sets up sound playback once. The first instance runs the base Awake and builds pools. It then
 * gives each sound spec one AudioSource per pooled object, routed to that spec's mixer group and
 * parented under this object.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SoundConfig : ListConfig<SoundSpecs, SoundIds>
{
    protected override void Awake()
    {
        // Setup runs only while no instance is registered; a later copy skips both the base Awake
        // and init.
        if (SoundConfig.instance == null)
        {
            base.Awake();
            init();
        }
    }

    private void init()
    {
        createPools(null);

        SoundConfig instance = SoundConfig.instance.GetComponent<SoundConfig>();

        foreach (SoundSpecs spec in instance.specs)
        {
            // The source array is sized to match the pool created for this spec's id.
            spec.sources = new AudioSource[instance.pool[spec.id].Length];
            for (int i = 0; i < spec.sources.Length; i++)
            {
                spec.sources[i] = instance.pool[spec.id][i].GetComponent<AudioSource>();
                spec.sources[i].outputAudioMixerGroup = spec.audioMixerGroup;
                spec.sources[i].gameObject.SetActive(true);
                spec.sources[i].transform.SetParent(this.gameObject.transform);
            }
        }
    }
}
