// Stand-in for LeanTween: a small replacement that really tweens, stepped once a frame by the host,
// with the calls and easings that src/ uses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Only four of LeanTween's many ease types exist here; any other name will not compile.
/// </summary>
public enum LeanTweenType { linear, easeOutBack, easeInOutSine, easeInOutElastic }

public class LTDescr {
  public bool useEstimatedTime;
  public Action onComplete;
  internal GameObject target;
  internal Func<float[]> start;
  internal float[] from, to;
  internal Action<float[]> apply, on_update;
  internal float time, delay, passed;
  internal int repeat = 1;
  internal LeanTweenType ease;

  public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
  public LTDescr setDelay(float delay) { this.delay = delay; return this; }
  public LTDescr setRepeat(int repeat) { this.repeat = repeat; return this; }
  public LTDescr setOnUpdate(Action<float> a) { on_update = v => a(v[0]); return this; }
  public LTDescr setOnUpdate(Action<Vector2> a) { on_update = v => a(new Vector2(v[0], v[1])); return this; }
  public LTDescr setOnUpdate(Action<Vector3> a) { on_update = v => a(LeanTween.vector(v)); return this; }
  public LTDescr setOnUpdate(Action<Color> a) { on_update = v => a(new Color(v[0], v[1], v[2], v[3])); return this; }

  // False once done; the start values are read when the delay is over. Paused time stops it unless
  // useEstimatedTime is set.
  internal bool step() {
    if(!target) return false;
    // Each step advances a fixed 0.02 s scaled by timeScale; LeanTween itself uses the frame's
    // delta time, and real time under useEstimatedTime.
    float dt = 0.02f * (useEstimatedTime ? 1 : Time.timeScale);
    if(delay > 0) {
      delay -= dt;
      return true;
    }
    from = from ?? start();
    passed = Math.Min(passed + dt, time);
    float r = eased(passed / time);
    var v = from.Select((f, i) => f + (to[i] - f) * r).ToArray();
    apply?.Invoke(v);
    on_update?.Invoke(v);
    if(passed < time) return true;
    if(repeat < 0 || --repeat > 0) {
      passed = 0;
      return true;
    }
    onComplete?.Invoke();
    return false;
  }

  float eased(float t) {
    switch(ease) {
      case LeanTweenType.easeOutBack:
        t -= 1;
        return t * t * (2.70158f * t + 1.70158f) + 1;
      case LeanTweenType.easeInOutSine:
        return -0.5f * (MathF.Cos(MathF.PI * t) - 1);
      case LeanTweenType.easeInOutElastic:
        if(t <= 0 || t >= 1) return t;
        float s = 2 * t - 1, wave = MathF.Sin((s - 0.1125f) * 2 * MathF.PI / 0.45f);
        return s < 0 ? -0.5f * MathF.Pow(2, 10 * s) * wave : 0.5f * MathF.Pow(2, -10 * s) * wave + 1;
      default:
        return t;
    }
  }
}

public static class LeanTween {
  internal static List<LTDescr> tweens = new List<LTDescr>();

  internal static void update() {
    foreach(var tween in tweens.ToArray()) {
      if(!tween.step()) tweens.Remove(tween);
    }
  }

  internal static Vector3 vector(float[] v) => new Vector3(v[0], v[1], v[2]);
  static float[] floats(Vector3 v) => new[] { v.x, v.y, v.z };

  static LTDescr add(GameObject target, Func<float[]> start, float[] to, float time, Action<float[]> apply = null) {
    var tween = new LTDescr { target = target, start = start, to = to, time = time, apply = apply };
    tweens.Add(tween);
    return tween;
  }

  public static LTDescr scale(RectTransform rect, Vector3 to, float time) =>
    add(rect.gameObject, () => floats(rect.localScale), floats(to), time, v => rect.localScale = vector(v));

  public static LTDescr move(GameObject go, Vector3 to, float time) =>
    add(go, () => floats(go.transform.position), floats(to), time, v => go.transform.position = vector(v));

  public static LTDescr move(RectTransform rect, Vector3 to, float time) =>
    add(rect.gameObject, () => floats(rect.localPosition), floats(to), time, v => rect.localPosition = vector(v));

  public static LTDescr moveLocalY(GameObject go, float to, float time) =>
    add(go, () => new[] { go.transform.localPosition.y }, new[] { to }, time, v => {
      var p = go.transform.localPosition;
      go.transform.localPosition = new Vector3(p.x, v[0], p.z);
    });

  // Turns by add degrees about axis, step by step.
  public static LTDescr rotateAround(GameObject go, Vector3 axis, float add, float time) {
    float done = 0;
    return LeanTween.add(go, () => new[] { 0f }, new[] { add }, time, v => {
      go.transform.eulerAngles += axis * (v[0] - done);
      done = v[0];
    });
  }

  public static LTDescr rotateAround(RectTransform rect, Vector3 axis, float add, float time) => rotateAround(rect.gameObject, axis, add, time);

  public static LTDescr value(GameObject go, float from, float to, float time) => add(go, () => new[] { from }, new[] { to }, time);
  public static LTDescr value(GameObject go, Vector2 from, Vector2 to, float time) => value(go, (Vector3)from, (Vector3)to, time);
  public static LTDescr value(GameObject go, Vector3 from, Vector3 to, float time) => add(go, () => floats(from), floats(to), time);
  public static LTDescr value(GameObject go, Color from, Color to, float time) =>
    add(go, () => new[] { from.r, from.g, from.b, from.a }, new[] { to.r, to.g, to.b, to.a }, time);
}
