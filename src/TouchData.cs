/*
 * Holds a static, per-frame list of the touches that are still down (Began, Moved or Stationary);
 * Ended and Canceled touches are left out.
 */
using System.Collections.Generic;
using UnityEngine;

public class TouchData{
	public static List<Touch> touches = new List<Touch> (); 

	public static void init(){
		// With mouse simulation off, touches do not also arrive as mouse presses, so UILogic's
		// mouse path does not react to them.
		Input.multiTouchEnabled = true;
		Input.simulateMouseWithTouches = false;
	}

	/// <summary>
	/// Call this once per frame before UILogic.Update reads touches; otherwise readers see the list
	/// from the previous frame.
	/// </summary>
	public static void update(){
		List<Touch> ts = new List<Touch> ();
		foreach(var touch in Input.touches){
			switch(touch.phase){
			case TouchPhase.Began:
			case TouchPhase.Stationary:
			case TouchPhase.Moved:
				ts.Add (touch);
				break;
			}
		}
		touches = ts;
	}
}
