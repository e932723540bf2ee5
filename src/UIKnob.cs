/*
 * Each frame, moves this element to a normalised point inside its parent RectTransform, where
 * (0,0) is the lower-left corner and (1,1) the upper-right.
 */
using UnityEngine;

public class UIKnob : MonoBehaviour
{
	public Vector2 position = new Vector2 (0.5f, 0.5f);

	void Update ()
	{ 
		RectTransform rect = transform.parent.GetComponent<RectTransform> ();
		float w = rect.rect.width;
		float h = rect.rect.height;
		// Example: with a parent width of 200, pivot 0.5 and position.x 1, the knob sits 100 units
		// to the right of the parent's position.
		float x = rect.transform.position.x + w * position.x - rect.pivot.x * w;
		float y = rect.transform.position.y + h * position.y - rect.pivot.y * h;
		GetComponent<RectTransform> ().position = new Vector3 (x, y);
	}
}
