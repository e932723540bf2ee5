/*
 * Animates the five child sprites Up1 to Up5 as a rising indicator. Every 18 physics steps the
 * next sprite is reset, tweened up one unit and hidden with zero alpha on completion. Meanwhile,
 * active sprites fade toward pale green.
 */
using UnityEngine;
using System.Collections.Generic;

public class BumpUp : MonoBehaviour {

	List<SpriteRenderer> ups = new List<SpriteRenderer>();

	int count;
	int current;

	void Awake(){
		for (int i = 1; i <= 5; i++) {
			ups.Add(transform.Find("Up"+i).GetComponent<SpriteRenderer>());
		}
	}
	// Use this for initialization
	void Start () {
	}
	

	void FixedUpdate () {
		if (count <= 0) {
			// Counting down from 17 to 0 before firing gives a period of 18 FixedUpdates.
			count = 17;
			current++;
			if (current >= ups.Count) {
				current = 0;
			}
			GameObject up = ups [current].gameObject;

			foreach(SpriteRenderer rend in ups){
				Vector3 pos = rend.transform.localPosition;
				// Each cycle moves every sprite halfway toward local z 2; z 0 becomes 1, then 1.5.
				rend.transform.localPosition = Vector3.Lerp (pos, new Vector3 (pos.x, pos.y, 2), .5f);
			}

			up.transform.localPosition = Vector3.zero;
			LTDescr tween = LeanTween.moveLocalY (up, 1, 1).setEase(LeanTweenType.easeInOutSine);
			tween.onComplete = ()=>{
				up.SetActive(false);
				Vector3 pos = up.transform.localPosition;
				up.transform.localPosition = new Vector3(pos.x,0,pos.z);
				Color color = up.GetComponent<SpriteRenderer>().color;
				up.GetComponent<SpriteRenderer>().color = new Color(color.r,color.g,color.b, 0);
			};
			up.SetActive (true);
			
		} else {
			count--;
		}

		foreach(SpriteRenderer rend in ups){
			// Alpha moves 10% closer to 1 each step, so the zero alpha set on completion climbs
			// back after reactivation.
			if(rend.gameObject.activeSelf) rend.color = Color.Lerp (rend.color, new Color(.8f,1f,.85f,1f), .1f);
		}
	}
}
