/*
 * Destroys its GameObject on the first frame in which the attached ParticleSystem is no longer
 * alive. Without a ParticleSystem, the object is never destroyed.
 */
using UnityEngine;

public class DestroyParticleSystem : MonoBehaviour {
	private ParticleSystem particle_system;
	
	public void Start() {
		particle_system = GetComponent<ParticleSystem>();
	}

	public void Update() {
		if(particle_system && !particle_system.IsAlive())
			GameObject.Destroy(this.gameObject);
	}
}
