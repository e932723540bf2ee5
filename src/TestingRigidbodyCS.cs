/*
 * Finds Sphere1, spins it -90 degrees about forward over one second, then after one second tweens
 * it toward (2,0,7) repeatedly.
 */
using UnityEngine;

public class TestingRigidbodyCS : MonoBehaviour {
	private GameObject ball1;

	// Use this for initialization
	void Start () {
		ball1 = GameObject.Find ("Sphere1");

		LeanTween.rotateAround (ball1, Vector3.forward, -90f, 1f);


		LeanTween.move(ball1, new Vector3(2f,0,7), 1f).setDelay(1).setRepeat(-1);


	}
	
	private void Update() {
	
	}
}
