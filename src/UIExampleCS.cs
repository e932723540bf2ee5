/*
 * Runs LeanTween demos on a UI button and on this object. Four value tweens start at once and feed
 * their results through setOnUpdate callbacks: the button's anchored position, a logged volume,
 * this object's height and the button's image color. After that, move, rotate, scale and an
 * elastic counter-rotation run one after another through setDelay.
 */
using UnityEngine;

public class UIExampleCS : MonoBehaviour {

	public RectTransform button;


	// Use this for initialization
	void Start () {
        Debug.Log("For better examples unzip the 4.6_Examples folder!");
		// Returns before any tween is scheduled, because every later call reads button.
		if(button == null) { Debug.LogError("Button not assigned! Create a new button via Hierarchy->Create->UI->Button. Then assign it to the button variable"); return; }

		LeanTween.value (button.gameObject, button.anchoredPosition, new Vector2 (200,100),1f).setOnUpdate( 
			(Vector2 val) =>{
				button.anchoredPosition = val;
			});

		LeanTween.value(gameObject, 1f, .5f, 1f).setOnUpdate( 
			(float volume)=>{
					Debug.Log("volume:"+volume);
			});


		LeanTween.value(gameObject, gameObject.transform.position, gameObject.transform.position+new Vector3(0,1f,0), 1f).setOnUpdate( 
			(Vector3 val)=>{
			gameObject.transform.position = val;
		});

		// Color Example
		LeanTween.value(gameObject, Color.red, Color.green, 1f).setOnUpdate( 
			(Color val)=>{
			// The Image is looked up again on every update of the color tween.
			UnityEngine.UI.Image image = (UnityEngine.UI.Image) button.gameObject.GetComponent(typeof(UnityEngine.UI.Image));
			image.color = val;
		});

		// Delays of 1 to 4 seconds and one-second durations make these four run back to back.
		LeanTween.move (button,  new Vector3(200,-100,0), 1f).setDelay (1);
		LeanTween.rotateAround (button, Vector3.forward, 90f, 1f).setDelay (2);
		LeanTween.scale (button, button.localScale * 2f, 1f).setDelay (3);

		// Try changing the 'easetype' to something different using ctrl+space
		LeanTween.rotateAround (button, Vector3.forward, -90f, 1f).setDelay (4).setEase (LeanTweenType.easeInOutElastic);


	}
}
