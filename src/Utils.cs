/*
 * Shared helpers: dictionary lookups that fall back to a default, an integer grid Position with
 * value equality and binary save and load, colour conversions used to build random palettes, and
 * file helpers for paths under Application.persistentDataPath. Palette.generate builds groups of
 * HSL colours with generate_group, sorts each group from brightest to darkest by lightness, and
 * converts them to RGB with to_rgb.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Net;

public static class Extensions
{
	public static TValue get_value_or_default<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue default_value)
	{
		TValue value;
		return dictionary.TryGetValue(key, out value) ? value : default_value;
	}

	/// <summary>
	/// The provider is called only when the key is missing.
	/// </summary>
	public static TValue get_value_or_default<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> default_value_provider)
	{
		TValue value;
		return dictionary.TryGetValue(key, out value) ? value : default_value_provider();
	}
}

public struct Position{
	public int x;
	public int y;

	public Position(int x, int y){
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// Equality compares only x and y, through operator ==.
	/// </summary>
	public override bool Equals (object other){
		if (other is Position) {
			Position p2 = (Position)other;
			return this == p2;
		}
		return false;
	}

	public override int GetHashCode (){
		return x * 23 ^ y * 17;
	}

	/// <summary>
	/// Writes x and then y as 32-bit integers; load must read them in the same order.
	/// </summary>
	public void save(BinaryWriter writer){
		writer.Write(x);
		writer.Write(y);
	}

	public void load(BinaryReader reader){
		x = reader.ReadInt32 ();
		y = reader.ReadInt32 ();
	}

	public static Position operator+(Position p1, Position p2){
		return new Position(p1.x + p2.x, p1.y + p2.y);
	}

	public static Position operator-(Position p1, Position p2){
		return new Position(p1.x - p2.x, p1.y - p2.y);
	}

	public static bool operator==(Position p1, Position p2){
		return p1.x == p2.x && p1.y == p2.y;
	}

	public static bool operator!=(Position p1, Position p2){
		return p1.x != p2.x || p1.y != p2.y;
	}
}

public class YUVColor{
	public float y, u, v;

	public YUVColor(Color color){
		init(color.r, color.g, color.b);
	}

	public YUVColor(float r, float g, float b){
		init(r, g, b);
	}

	/// <summary>
	/// Turns RGB into one brightness value (y) and two colour-difference values (u, v).
	/// </summary>
	private void init(float r, float g, float b){
		y =  (0.299f * r) + (0.587f * g) + (0.114f * b);
		u = (-0.14713f * r) + (-0.28886f * g) + (0.436f * b);
		v = (0.615f * r) + (-0.51499f * g) + (-0.10001f * b);
	}
}

internal class HSLColor{
	public float h, s, l;

	/// <summary>
	/// Converts RGB to hue, saturation and lightness, each in 0..1. Lightness is the average of the
	/// largest and smallest channel. Hue is the sector of the largest channel (0 for red, 2 for
	/// green, 4 for blue) plus an offset, divided by 6.
	/// </summary>
	public HSLColor(Color color){
		float r = color.r;
		float g = color.g;
		float b = color.b;

		float min = Mathf.Min (r, Mathf.Min(g, b));
		float max = Mathf.Max (r, Mathf.Max(g, b));

		l = (max + min) * 0.5f;

		float delta = max - min;
		if (l <= 0f || l >= 1f) {
			s = 0f;
		} else {
			s = delta / (1f - Mathf.Abs(2.0f * l - 1));
		}

		if (r == max) {
			h = (g - b) / delta;

			// In the red sector a negative offset is shifted up by 6; for example, -0.5 becomes
			// 5.5, which gives a hue of about 0.92.
			while(h < 6f){ h += 6f; }
			while(h > 6f){ h -= 6f; }
		} else if (g == max) {
			h = (b - r) / delta + 2f;
		} else {
			h = (r - g) / delta + 4f;
		}
		h = h / 6f;
	}

	public HSLColor(float h, float s, float l){
		this.h = h;
		this.s = s;
		this.l = l;
	}

	/// <summary>
	/// Returns a distance rather than a likeness: 0 for equal colours, growing with their
	/// difference in YUV, and scaled by 1/sqrt(3).
	/// </summary>
	public float similarity(HSLColor other){
		YUVColor c1 = new YUVColor(this.to_rgb());
		YUVColor c2 = new YUVColor(other.to_rgb());

		float deltaY = c1.y - c2.y;
		float deltaU = c1.u - c2.u;
		float deltaV = c1.v - c2.v;
		return Mathf.Sqrt(deltaY * deltaY + deltaU * deltaU + deltaV * deltaV) / Mathf.Sqrt(3f);
	}

	/// <summary>
	/// Perceived brightness, in which green counts most and blue least.
	/// </summary>
	public float lightness(){
		Color color = this.to_rgb();
		return Mathf.Sqrt (color.r * color.r * 0.241f + color.g * color.g * 0.691f + color.b * color.b * 0.068f);
	}

	/// <summary>
	/// Returns the largest distance to any colour in the list, or 0 for an empty list.
	/// </summary>
	public float similarity(List<HSLColor> other){
		return other.Aggregate (0.0f, (acc, color) => Mathf.Max (acc, this.similarity (color)));
	}

	/// <summary>
	/// Reverses the RGB constructor: chroma is the colour's spread, h1 picks one of six sectors,
	/// and x is the middle channel. Example: h 0.5, s 1, l 0.5 gives chroma 1, h1 3, x 1, and the
	/// colour cyan (0, 1, 1).
	/// </summary>
	public Color to_rgb(){
		var chroma = (1.0f - Mathf.Abs(2.0f * l - 1)) * s;
		var h1 = h * 6f;

		float h2 = h1;
		while(h2 >= 2f){
			h2 -= 2f;
		}

		float r1 = 0;
		float g1 = 0; 
		float b1 = 0;

		var x = chroma * (1.0f - Mathf.Abs(h2 - 1f));
		if(h1 < 1f){
			r1 = chroma;
			g1 = x;
		} else if (h1 < 2f){
			r1 = x;
			g1 = chroma;
		} else if (h1 < 3f){
			g1 = chroma;
			b1 = x;
		} else if (h1 < 4f){
			g1 = x;
			b1 = chroma;
		} else if (h1 < 5f){
			r1 = x;
			b1 = chroma;
		} else {
			r1 = chroma;
			b1 = x;
		}

		var a = l - 0.5f * chroma;
		return new Color (r1 + a, g1 + a, b1 + a, 1.0f);
	}
}

public class Palette
{
	public List<Color> colors1 = new List<Color> ();
	public List<Color> colors2 = new List<Color> ();
	public List<Color> colors3 = new List<Color> ();

	/// <summary>
	/// Picks a random base hue for group1, then places group2 opposite group1's mean hue, give or
	/// take 0.3, wrapping values above 1.
	/// </summary>
	public void generate(int group_size){
		float hue = UnityEngine.Random.Range (0f, 1f);
		List<HSLColor> group1 = new List<HSLColor> ();
		List<HSLColor> group2 = new List<HSLColor> ();
		List<HSLColor> group3 = new List<HSLColor> ();

		group1 = generate_group (hue, group_size);

		float group1_hue = group1.Aggregate (0.0f, (acc, color) => acc + color.h) / group1.Count;
		float group2_hue = group1_hue;

		group2_hue += 0.5f;
		group2_hue += UnityEngine.Random.Range (-0.3f, 0.3f);
		if (group2_hue > 1f) {
			group2_hue -= 1f;
		}

		group2 = generate_group (group2_hue, group_size);

		// Takes the midpoint of the two hues. When the hues are more than 0.5 apart, the smaller
		// one is raised by 1 and the midpoint is turned half a circle; for example, 0.9 and 0.2
		// give 1.05, then 1.55, then 0.55.
		float group3_hue = 0.5f * (group1_hue + group2_hue);
		float group3_min = Mathf.Min (group1_hue, group2_hue);
		float group3_max = Mathf.Max (group1_hue, group2_hue);
		if (group3_max - group3_min > 0.5f) {
			group3_min += 1f;
			group3_hue = 0.5f * (group3_max + group3_min);

			group3_hue += 0.5f;
			for(; group3_hue > 1f; group3_hue -= 1f){
			}
		}
		group3 = generate_group (group3_hue, group_size);

		colors1 = group1.OrderBy (x => x.lightness ()).Reverse ().Select (color => color.to_rgb()).ToList();
		colors2 = group2.OrderBy (x => x.lightness ()).Reverse ().Select (color => color.to_rgb()).ToList();
		colors3 = group3.OrderBy (x => x.lightness ()).Reverse ().Select (color => color.to_rgb()).ToList();
	}

	private float group_similary(List<HSLColor> g1, List<HSLColor> g2){
		return g1.Aggregate (0.0f, (acc, color) => acc + color.similarity (g1)) / g2.Count;
	}

	/// <summary>
	/// Starts from a random s in 0.3..1 and l in 0.4..1, then steps both evenly toward random
	/// targets; the target for l lies below l - 0.4. The hue drifts by less than 0.3/size per
	/// colour and wraps into 0..1. Example: with size 4, l 0.8 and target 0, l_step is -0.2 and the
	/// lightness values are 0.8, 0.6, 0.4 and 0.2.
	/// </summary>
	private List<HSLColor> generate_group(float h, int size){
		List<HSLColor> colors = new List<HSLColor> ();

		var h_step = UnityEngine.Random.Range (-0.3f / size, 0.3f / size);
		var g_h = h;

		var s = UnityEngine.Random.Range (0.3f, 1.0f);
		var s_step = (UnityEngine.Random.Range (0.0f, 1f) - s) / size;

		var l = UnityEngine.Random.Range (0.4f, 1.0f);
		var l_step = (UnityEngine.Random.Range (0.0f, l - 0.4f) - l) / size;

		for (int i = 0; i < size; i++) {
			colors.Add (new HSLColor (g_h, s, l));
			
			s += s_step;
			l += l_step;

			g_h += h_step;
			if (g_h > 1.0f) {
				g_h -= 1.0f;
			}
			if (g_h < 0.0f) {
				g_h += 1.0f;
			}
		}

		return colors;
	}
}

public class Utils
{
	public static string save_filename = "game.dat";

	public static string gamedata_path(){
		return Utils.gamedata_path (save_filename);
	}

	public static string gamedata_path(string filename){
		return Path.Combine(Application.persistentDataPath, filename);
	}
	
	public static void save(Action<BinaryWriter> call){
		// File.Create replaces any existing save, and the writer is disposed even if call throws.
		using (BinaryWriter writer = new BinaryWriter(File.Create (gamedata_path ()))) {
			call(writer);
		}
	}
	
	/// <summary>
	/// Returns false on any exception, whether the file is missing or call throws, so call may
	/// already have read part of the file.
	/// </summary>
	public static bool load(Action<BinaryReader> call){
		BinaryReader reader;
		try{
			using (reader = new BinaryReader (File.OpenRead (gamedata_path ()))) {
				call(reader);
			}
		}
		catch {
			return false;
		}
		return true;
	}
	
	public static void download_to_file(string url, string filename){
		using(WebClient client = new WebClient()){
			client.DownloadFile(url, filename);
		}
	}
	
	/// <summary>
	/// If the resource is missing or is not a TextAsset, the cast yields null and reading .bytes
	/// throws.
	/// </summary>
	public static BinaryReader load_binary(string resource_name){
		return new BinaryReader(new MemoryStream((Resources.Load (resource_name) as TextAsset).bytes));
	}
	
	public static void exit(){
		Application.Quit ();
	}
	
	/// <summary>
	/// Returns default(T) for an empty list; otherwise returns one element chosen uniformly from
	/// index 0 to Count - 1.
	/// </summary>
	public static T pick<T>(List<T> elements){
		if (elements.Count <= 0) {
			return default(T);
		}
		return elements [UnityEngine.Random.Range (0, elements.Count)];
	}
	
	/// <summary>
	/// SetParent keeps the new object's world position.
	/// </summary>
	public static GameObject create(GameObject game_object, Transform parent){
		var go = GameObject.Instantiate (game_object);
		go.transform.SetParent (parent);
		return go;
	}
}
