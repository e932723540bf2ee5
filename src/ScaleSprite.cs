/*
 * Stretches a SpriteRenderer's sprite so it fills an orthographic camera's view; this runs on
 * Start with Camera.main when resize_on_start is set.
 */
using UnityEngine;

public class ScaleSprite : MonoBehaviour
{
	public bool resize_on_start = true;

	// Use this for initialization
	void Start ()
	{
		if (resize_on_start) {
			resize_to_fullscreen (Camera.main);
		}
	}
	
	public void resize_to_fullscreen(Camera camera){

		SpriteRenderer renderer = this.transform.GetComponent<SpriteRenderer> ();

		if (renderer == null) {
			return;
		}

		this.transform.localScale = new Vector3 (1, 1, 1);

		float width = renderer.sprite.bounds.size.x;
		float height = renderer.sprite.bounds.size.y;

		// orthographicSize is half the view height. Example: size 5 on a 1920x1080 screen gives a
		// 17.78 by 10 view, so a 2x1 sprite is scaled to 8.89 by 10 and its aspect ratio is not
		// kept.
		float scene_height = camera.orthographicSize * 2.0f;
		float scene_width = scene_height / Screen.height * Screen.width;

		this.transform.localScale = new Vector3 (
			scene_width / width,
			scene_height / height,
			transform.localScale.z);
	}
}
