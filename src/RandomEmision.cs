/*
 * Sets a new random emission rate between low and high on every physics step, so the particles
 * flicker.
 */
using UnityEngine;

public class RandomEmision : MonoBehaviour {
  public float low = 5;
  public float high = 15;

  private ParticleSystem particle_system;

  private void Start () {
    particle_system = GetComponent<ParticleSystem>();
  }
  
  private void FixedUpdate () {
    particle_system.emissionRate = UnityEngine.Random.Range(low, high);
  }
}
