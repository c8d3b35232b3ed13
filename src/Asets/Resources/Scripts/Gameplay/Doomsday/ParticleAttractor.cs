/*
 * Each frame after other updates, pulls the sibling ParticleSystem's live particles (at most 250)
 * toward the attractor transform by copying them into a buffer, moving them and writing them back.
 */
using UnityEngine;

public class ParticleAttractor : MonoBehaviour {

    [SerializeField]
    private Transform _attractorTransform;
    private ParticleSystem _particleSystem;
    private ParticleSystem.Particle[] _particles = new ParticleSystem.Particle[250];

    public void Start () {
        _particleSystem = GetComponent<ParticleSystem>();
    }
  
    public void LateUpdate () 
	{
        if(_particleSystem.isPlaying)
        {
            int amountOfEffects = _particleSystem.GetParticles(_particles);
            Vector3 targetPosition = _attractorTransform.position;
            for(int i = 0; i < amountOfEffects; i++)
            {
                // Covering dt/remainingLifetime of the gap each frame brings a particle to a fixed
                // target as its life ends; 2 units with 0.5 s left and dt 0.02 s moves it 0.08.
                _particles[i].position += (targetPosition - _particles[i].position) / _particles[i].remainingLifetime * Time.unscaledDeltaTime;
            }
            
            _particleSystem.SetParticles(_particles, amountOfEffects);
        }
    }
}
