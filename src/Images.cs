/*
 * Holds a static list of horse sprites that starts empty and is shared by the whole game.
 */
using UnityEngine;
using System.Collections.Generic;

public class Images {
	public static List<Sprite> horse = new List<Sprite> ();
}
