/*
 * Tracks whether a touch or the left mouse button is holding this RectTransform and where it was
 * last seen. It reads TouchData.touches, so TouchData.update must run first each frame. A press
 * has to begin inside the rectangle, but once captured it is followed outside the rectangle until
 * it is released.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILogic : MonoBehaviour
{
	[HideInInspector]
	public Vector2 last_position;

	RectTransform rect;
	bool mouse_is_down, acquire_focus;
	HashSet<int> touches = new HashSet<int>();

	public void Awake(){
		rect = gameObject.GetComponent<RectTransform> ();
	}

	public void Update(){
		var tsh = new HashSet<int>();
		foreach(Touch t in TouchData.touches){
			// A finger already captured in the last frame stays tracked even outside the
			// rectangle, so a drag continues.
			if(!is_hit(t.position) && !touches.Contains(t.fingerId)){ continue; }

			tsh.Add(t.fingerId);

			last_position = t.position;
		}
		touches = tsh;

		// Once mouse_is_down is set, the button stays captured until it is released, even after
		// the cursor leaves the rectangle.
		if (Input.GetMouseButtonDown (0)) {
			if(is_hit(Input.mousePosition) || mouse_is_down){
				acquire_focus = true;
			}
		}
		
		if (Input.GetMouseButton (0) && acquire_focus) {
			if (is_hit(Input.mousePosition) || mouse_is_down) {
				mouse_is_down = true;
				last_position = Input.mousePosition;
				return;
			}
		}else{
			mouse_is_down = false;
			acquire_focus = false;
		}
	}

	private void OnDisable(){
		mouse_is_down = false;
		touches.Clear ();
	}

	/// <summary>
	/// Maps the rectangle to the range 0..1; in the example below, x 500 becomes 0.5.
	/// </summary>
	private Vector2 position_to_relative(Vector2 position){
		float w = rect.rect.width;
		float h = rect.rect.height;
		return new Vector2((position.x - rect.transform.position.x + w * rect.pivot.x) / w,
		                   (position.y - rect.transform.position.y + h * rect.pivot.y) / h);
	}
	
	private bool is_hit(Vector2 position){
		float w = rect.rect.width;
		float h = rect.rect.height;
		// Example: a rectangle of width 200 with pivot 0.5 placed at x 500 accepts x from 400 to
		// 600.
		float x = position.x + w * rect.pivot.x;
		float y = position.y + h * rect.pivot.y;
		return rect.transform.position.x <= x 
			&& rect.transform.position.y <= y
			&& rect.transform.position.x + rect.rect.width >= x
			&& rect.transform.position.y + rect.rect.height >= y;
	}

	public bool is_down(){
		return mouse_is_down || touches.Count > 0;
	}

	public Vector2 get_last_positon(){
		return last_position;
	}
	
	public Vector2 get_last_relative_positon(){
		return position_to_relative (last_position);
	}
}
