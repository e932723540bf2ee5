// Stand-in for the Unity engine: only the members that src/ calls, with the behaviour the scripts
// rely on. Nothing is drawn or heard; the host side (Host.cs) runs the frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {
  public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
  }

  public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
    public static readonly Vector3 zero = new Vector3(), forward = new Vector3(0, 0, 1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);
  }

  public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color red => new Color(1, 0, 0);
    public static Color green => new Color(0, 1, 0);
    public static Color white => new Color(1, 1, 1);
    public static Color black => new Color(0, 0, 0);
    public static Color Lerp(Color p, Color q, float t) {
      t = Mathf.Clamp(t, 0, 1);
      return new Color(p.r + (q.r - p.r) * t, p.g + (q.g - p.g) * t, p.b + (q.b - p.b) * t, p.a + (q.a - p.a) * t);
    }
  }

  public struct Color32 {
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static implicit operator Color32(Color c) => new Color32(to_byte(c.r), to_byte(c.g), to_byte(c.b), to_byte(c.a));
    public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    public static Color32 Lerp(Color32 p, Color32 q, float t) => Color.Lerp(p, q, t);
    static byte to_byte(float f) => (byte)Math.Round(Mathf.Clamp(f, 0, 1) * 255);
  }

  public struct Rect {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
  }

  public struct Bounds {
    public Vector3 size;
  }

  public static class Mathf {
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
    public static float Clamp(float v, float min, float max) => Math.Max(min, Math.Min(max, v));
    public static float Max(float a, float b) => Math.Max(a, b);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Abs(float f) => Math.Abs(f);
    public static float Sqrt(float f) => MathF.Sqrt(f);
  }

  public static class Random {
    internal static System.Random rng = new System.Random();
    public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    public static float value => (float)rng.NextDouble();
  }

  public class HideInInspector : Attribute { }
  public class SerializeField : Attribute { }
  public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }

  public class Object {
    internal virtual bool dead => false;
    public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.dead;
    // A destroyed object equals null, as in Unity.
    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static GameObject Instantiate(GameObject original) => Host.instantiate(original);
    /// <summary>
    /// Only a GameObject can be destroyed here; Unity's Destroy takes any Object, such as a single
    /// component, and an optional delay.
    /// </summary>
    public static void Destroy(GameObject o) => Host.doomed.Add(o);
  }

  public class GameObject : Object {
    public string name;
    public string tag = "Untagged";
    public int layer;
    internal bool active = true, destroyed, asset;
    internal List<Component> components = new List<Component>();

    public GameObject(string name) : this(name, false) { }
    internal GameObject(string name, bool asset) {
      this.name = name;
      this.asset = asset;
      components.Add(new Transform { game_object = this });
      if(!asset) Host.objects.Add(this);
    }
    internal override bool dead => destroyed;
    public Transform transform => (Transform)components[0];
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    internal Component add(Component c) {
      c.game_object = this;
      if(c is Transform) components[0] = c; else components.Add(c);
      Host.wake(this);
      return c;
    }
    public T AddComponent<T>() where T : Component, new() => (T)add(new T());
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

    public void SetActive(bool value) {
      if(!value) Host.disable(this);
      active = value;
      Host.wake(this);
    }

    /// <summary>
    /// Matches whole names only; Unity's Find also takes a hierarchy path such as "Parent/Child".
    /// </summary>
    public static GameObject Find(string name) => Host.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
  }

  public class Component : Object {
    internal GameObject game_object;
    internal bool awake, started;
    internal override bool dead => game_object.destroyed;
    internal Component copy() => (Component)MemberwiseClone();
    public GameObject gameObject => game_object;
    public Transform transform => game_object.transform;
    public string tag => game_object.tag;
    public T GetComponent<T>() => game_object.GetComponent<T>();
  }

  public class Behaviour : Component {
    public bool enabled = true;
  }

  public class MonoBehaviour : Behaviour { }

  public class Transform : Component {
    public Vector3 localPosition, eulerAngles;
    public Vector3 localScale = new Vector3(1, 1, 1);
    internal Transform parent_transform;
    internal List<Transform> children = new List<Transform>();

    public Transform parent => parent_transform;
    // No rotation or scale passes from parent to child.
    public Vector3 position {
      get => parent == null ? localPosition : parent.position + localPosition;
      set => localPosition = parent == null ? value : value - parent.position;
    }
    public void SetParent(Transform p) {
      Vector3 world = position;
      parent?.children.Remove(this);
      parent_transform = p;
      p?.children.Add(this);
      position = world;
    }
    public Transform Find(string path) {
      Transform t = this;
      foreach(var name in path.Split('/')) t = t?.children.FirstOrDefault(c => c.gameObject.name == name);
      return t;
    }
    public void Translate(float x, float y, float z) => localPosition += new Vector3(x, y, z);
  }

  public class RectTransform : Transform {
    public Vector2 sizeDelta = new Vector2(100, 100);
    public Vector2 pivot = new Vector2(0.5f, 0.5f);
    public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    /// <summary>
    /// Here simply localPosition's x and y; in Unity anchoredPosition is measured from the anchors,
    /// which this class lacks.
    /// </summary>
    public Vector2 anchoredPosition {
      get => localPosition;
      set => localPosition = new Vector3(value.x, value.y, localPosition.z);
    }
  }

  public class Camera : Behaviour {
    public bool orthographic;
    public float orthographicSize = 5;
    public Color backgroundColor;
    /// <summary>
    /// The camera's enabled flag is not checked, unlike Unity, which returns the first enabled
    /// camera tagged MainCamera.
    /// </summary>
    public static Camera main => Host.objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy)
      .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);
  }

  public class Texture2D : Object {
    public int width, height;
    public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipmap = false) {
      this.width = width;
      this.height = height;
    }
    // Takes a PNG's size from its header; the pixels are not kept.
    public bool LoadImage(byte[] data) {
      if(data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
      width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
      height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
      return true;
    }
  }

  public enum TextureFormat { RGBA32 }

  public class Sprite : Object {
    public Rect rect;
    public Texture2D texture;
    public Bounds bounds => new Bounds { size = new Vector3(rect.width / 100, rect.height / 100, 0) };
    /// <summary>
    /// The pivot argument is not kept, where Unity stores it on the sprite.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { rect = rect, texture = texture };
  }

  public class SpriteRenderer : Behaviour {
    public Sprite sprite;
    public Color color = Color.white;
    public int sortingOrder;
  }

  public class TextAsset : Object {
    public byte[] bytes;
  }

  public class AudioClip : Object {
    public string name;
  }

  public class AudioSource : Behaviour {
    public AudioClip clip;
    public bool loop;
    public float volume = 1;
    /// <summary>
    /// isPlaying stays true until Pause or Stop; Unity clears it once a non-looping clip has played
    /// to its end.
    /// </summary>
    public bool isPlaying { get; private set; }
    bool paused;
    public void Play() { isPlaying = true; paused = false; }
    public void Pause() { if(isPlaying) { isPlaying = false; paused = true; } }
    public void UnPause() { if(paused) { isPlaying = true; paused = false; } }
    public void Stop() { isPlaying = paused = false; }
  }

  public class ParticleSystem : Behaviour {
    public bool enableEmission = true, loop = true;
    public float emissionRate = 10, duration = 1, time;
    /// <summary>
    /// Counts only time since the first Update; Unity's IsAlive also stays true while emitted
    /// particles are still living.
    /// </summary>
    public bool IsAlive() => loop || time < duration;
    void Update() => time += 0.02f * Time.timeScale;
  }

  public class Collider : Behaviour { }
  public class Collider2D : Behaviour { }

  public class BoxCollider2D : Collider2D {
    public Vector2 size = new Vector2(1, 1), offset;
  }

  public struct RaycastHit2D {
    public Collider2D collider;
    public float distance;
  }

  public static class Physics2D {
    // The nearest box on the ray within distance; 0 when the ray starts inside one.
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layer_mask) {
      float length = Mathf.Sqrt(direction.x * direction.x + direction.y * direction.y);
      Vector2 d = direction * (1 / length);
      var hit = new RaycastHit2D { distance = float.MaxValue };
      foreach(var go in Host.objects) {
        if(!go.activeInHierarchy || (layer_mask & (1 << go.layer)) == 0) continue;
        // Only BoxCollider2D boxes are tested, enabled or not, unscaled and unrotated; Unity also
        // hits other 2D collider shapes, skips disabled colliders and applies the transform's
        // scale and rotation.
        foreach(var box in go.components.OfType<BoxCollider2D>()) {
          Vector2 center = (Vector2)go.transform.position + box.offset;
          float near = 0, far = distance;
          if(slab(origin.x - center.x, d.x, box.size.x / 2, ref near, ref far)
            && slab(origin.y - center.y, d.y, box.size.y / 2, ref near, ref far) && near < hit.distance) {
            hit = new RaycastHit2D { collider = box, distance = near };
          }
        }
      }
      return hit;
    }

    static bool slab(float from, float d, float half, ref float near, ref float far) {
      if(d == 0) return Math.Abs(from) <= half;
      float t1 = (-half - from) / d, t2 = (half - from) / d;
      near = Math.Max(near, Math.Min(t1, t2));
      far = Math.Min(far, Math.Max(t1, t2));
      return near <= far;
    }
  }

  public enum KeyCode { Space, Escape, F6 }
  public enum TouchPhase { Began, Moved, Stationary }

  public struct Touch {
    public int fingerId;
    public Vector2 position;
    public TouchPhase phase;
  }

  // Set by the host each frame.
  public static class Input {
    internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
    internal static bool mouse, mouse_pressed;
    public static Vector3 mousePosition;
    public static Touch[] touches = new Touch[0];
    /// <summary>
    /// Both flags are plain fields with no effect: a touch never moves the mouse here, while Unity
    /// by default turns the first touch into mouse input.
    /// </summary>
    public static bool multiTouchEnabled, simulateMouseWithTouches;
    public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    public static bool GetKeyUp(KeyCode key) => released.Contains(key);
    public static bool GetMouseButton(int button) => button == 0 && mouse;
    public static bool GetMouseButtonDown(int button) => button == 0 && mouse_pressed;
    public static float GetAxisRaw(string axis) => axis == "Jump" && held.Contains(KeyCode.Space) ? 1 : 0;
  }

  public static class Time {
    public static float timeScale = 1;
  }

  public static class Screen {
    /// <summary>
    /// Fixed, settable values; Unity's are read-only and report the real screen.
    /// </summary>
    public static int width = 800, height = 600;
  }

  public static class Application {
    public static string persistentDataPath { get; set; } = Directory.GetCurrentDirectory();
    public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    public static void Quit() {
      Console.WriteLine("Application.Quit");
      Host.quit = true;
    }
  }

  public static class Debug {
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.WriteLine("error: " + message);
  }

  public static class Resources {
    // GameObject from <path>.json, Sprite from .png, AudioClip from .wav, TextAsset from .bytes.
    public static T Load<T>(string path) where T : Object {
      string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
      string ext = typeof(T) == typeof(GameObject) ? ".json" : typeof(T) == typeof(AudioClip) ? ".wav"
        : typeof(T) == typeof(TextAsset) ? ".bytes" : ".png";
      if(!File.Exists(file + ext)) return null;
      byte[] bytes = File.ReadAllBytes(file + ext);
      var texture = new Texture2D(0, 0);
      Object asset = ext == ".json" ? build(JsonDocument.Parse(bytes).RootElement, null)
        : ext == ".wav" ? new AudioClip { name = Path.GetFileName(path) }
        : ext == ".bytes" ? new TextAsset { bytes = bytes }
        : !texture.LoadImage(bytes) ? null
        : Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2());
      return asset as T;
    }

    /// <summary>
    /// Always a TextAsset here; Unity's untyped Load returns whatever asset lies at the path.
    /// </summary>
    public static Object Load(string path) => Load<TextAsset>(path);

    // A prefab: name, active, tag, layer, rect [x, y, width, height], children, and
    // components by type name with the values of their fields.
    static GameObject build(JsonElement e, Transform parent) {
      var go = new GameObject(e.GetProperty("name").GetString(), true);
      if(e.TryGetProperty("rect", out var rect)) {
        var r = (float[])value(typeof(float[]), rect);
        go.add(new RectTransform { localPosition = new Vector3(r[0], r[1]), sizeDelta = new Vector2(r[2], r[3]) });
      }
      go.transform.parent_transform = parent;
      parent?.children.Add(go.transform);
      foreach(var p in e.EnumerateObject()) {
        var v = p.Value;
        switch(p.Name) {
          case "name": case "rect": break;
          case "active": go.active = v.GetBoolean(); break;
          case "tag": go.tag = v.GetString(); break;
          case "layer": go.layer = v.GetInt32(); break;
          case "children": foreach(var c in v.EnumerateArray()) build(c, go.transform); break;
          default:
            var type = typeof(Object).Assembly.GetTypes().First(t => t.Name == p.Name);
            var component = go.add((Component)Activator.CreateInstance(type, true));
            foreach(var f in v.EnumerateObject()) {
              var field = type.GetField(f.Name);
              field.SetValue(component, value(field.FieldType, f.Value));
            }
            break;
        }
      }
      return go;
    }

    static object value(Type type, JsonElement v) {
      if(type == typeof(string)) return v.GetString();
      if(type == typeof(Sprite)) return Load<Sprite>(v.GetString());
      if(v.ValueKind != JsonValueKind.Array) return v.ValueKind == JsonValueKind.Number ? Convert.ChangeType(v.GetDouble(), type) : v.GetBoolean();
      float[] f = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
      return type == typeof(Vector2) ? new Vector2(f[0], f[1]) : f;
    }
  }
}
