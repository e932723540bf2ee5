// Host side of the Unity stand-in, not Unity's API: the scene's objects, the frame loop, the input
// and a reset, for the example and the tests.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
  public static class Host {
    public static List<GameObject> objects = new List<GameObject>();
    public static bool quit;
    internal static List<GameObject> doomed = new List<GameObject>();
    static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

    public static void reset() {
      objects.Clear();
      doomed.Clear();
      LeanTween.tweens.Clear();
      quit = false;
      Time.timeScale = 1;
      Random.rng = new System.Random(1);
      Input.held.Clear();
      Input.mouse = false;
      Input.touches = new Touch[0];
    }

    public static void key(KeyCode key, bool down) {
      if(down) {
        Input.held.Add(key);
        Input.pressed.Add(key);
      } else {
        Input.held.Remove(key);
        Input.released.Add(key);
      }
    }

    public static void mouse(bool down, float x, float y) {
      Input.mouse_pressed |= down && !Input.mouse;
      Input.mouse = down;
      Input.mousePosition = new Vector3(x, y);
    }

    // A frame of 0.02 s: Start where due, one FixedUpdate while time runs, Update, the tweens, then
    // the destroyed objects go.
    public static void run(int frames) {
      for(; frames > 0 && !quit; frames--) {
        send("Start");
        if(Time.timeScale > 0) send("FixedUpdate");
        send("Start");
        send("Update");
        LeanTween.update();
        foreach(var go in doomed.ToArray()) {
          if(go.destroyed) continue;
          disable(go);
          go.transform.parent?.children.Remove(go.transform);
          // Unity also sends OnDestroy to a destroyed object's scripts; this stub sends only
          // OnDisable.
          kill(go);
        }
        doomed.Clear();
        Input.pressed.Clear();
        Input.released.Clear();
        Input.mouse_pressed = false;
      }
    }

    static void send(string message) {
      foreach(var go in objects.ToArray()) {
        foreach(var c in go.components.ToArray()) {
          if(go.destroyed || !go.activeInHierarchy || !c.awake || (c is Behaviour b && !b.enabled)) continue;
          if(message == "Start") {
            if(c.started) continue;
            c.started = true;
          } else if(!c.started) continue;
          call(c, message);
        }
      }
    }

    static void call(Component c, string message) {
      var key = (c.GetType(), message);
      if(!methods.TryGetValue(key, out var method)) {
        methods[key] = method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
      }
      method?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    internal static void wake(GameObject go) {
      if(go.asset || go.destroyed || !go.activeInHierarchy) return;
      foreach(var c in go.components.ToArray()) {
        if(c.awake) continue;
        c.awake = true;
        // Only Awake is sent; unlike Unity, OnEnable is never called, neither on creation nor on
        // SetActive(true).
        call(c, "Awake");
      }
      foreach(var t in go.transform.children.ToArray()) wake(t.gameObject);
    }

    internal static void disable(GameObject go) {
      if(!go.activeInHierarchy) return;
      foreach(var c in go.components) if(c.awake) call(c, "OnDisable");
      foreach(var t in go.transform.children) disable(t.gameObject);
    }

    static void kill(GameObject go) {
      go.destroyed = true;
      objects.Remove(go);
      foreach(var t in go.transform.children) kill(t.gameObject);
    }

    internal static GameObject instantiate(GameObject original) {
      var go = clone(original, null);
      go.name += "(Clone)";
      wake(go);
      return go;
    }

    // Engine components keep their settings; a script keeps its public and [SerializeField] fields.
    static GameObject clone(GameObject original, Transform parent) {
      var go = new GameObject(original.name, true) { tag = original.tag, layer = original.layer, active = original.active };
      go.components.Clear();
      foreach(var c in original.components) {
        var copy = c is MonoBehaviour ? fresh(c) : c.copy();
        copy.game_object = go;
        copy.awake = copy.started = false;
        go.components.Add(copy);
      }
      go.transform.children = new List<Transform>();
      go.transform.parent_transform = parent;
      parent?.children.Add(go.transform);
      go.asset = false;
      objects.Add(go);
      foreach(var t in original.transform.children) clone(t.gameObject, go.transform);
      return go;
    }

    static Component fresh(Component c) {
      var copy = (Component)Activator.CreateInstance(c.GetType(), true);
      foreach(var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
        // References are copied as they are; Unity's Instantiate points references into the
        // original's own hierarchy at the clone's matching objects.
        if(f.IsPublic || f.IsDefined(typeof(SerializeField))) f.SetValue(copy, f.GetValue(c));
      }
      return copy;
    }
  }
}
