/*
 * Rewinds this object's particle system to time zero on reset, looking it up on first use.
 */
using UnityEngine;

public class ResetParticleSystem : MonoBehaviour, IResetable {
	private ParticleSystem _particles;

	public void reset() {
		if (_particles == null) {
			_particles = GetComponent<ParticleSystem>();
		}
		_particles.time = 0;
	}
}
