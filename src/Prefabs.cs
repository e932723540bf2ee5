/*
 * Acts as a static registry of prefab references. It holds single objects such as menu, camera,
 * player and orb, and lists of background objects and islands. The lists start empty, and the
 * single fields stay null until they are assigned.
 */
using UnityEngine;
using System.Collections.Generic;

public class Prefabs {
	public static GameObject menu;
	public static GameObject camera;
	public static GameObject background;
	public static List<GameObject>background_objects = new List<GameObject> ();
	public static GameObject death_explosion;
	public static GameObject audio;
	public static GameObject lights;
	public static GameObject player;
	public static GameObject game_scene;
	public static List<GameObject> islands = new List<GameObject> ();
	public static GameObject bump_up;
	public static GameObject orb;
	public static GameObject orb_particles;
}
