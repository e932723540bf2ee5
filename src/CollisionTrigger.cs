/*
 * Records the collider inside this trigger, refreshes it on every stay and clears it on any exit.
 */
using UnityEngine;

public class CollisionTrigger : MonoBehaviour {

	[HideInInspector]
	public Collider other;

	public void OnTriggerEnter(Collider other) {
		this.other = other;
	}
	public void OnTriggerStay(Collider other) {
		this.other = other;
	}
	public void OnTriggerExit(Collider other) {
		this.other = null;
	}
}
