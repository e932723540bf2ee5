// Stand-in for Unity's UI (UnityEngine.UI): the members that src/ calls. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI {
  public class Text : MonoBehaviour {
    public string text = "";
  }

  public class Image : MonoBehaviour {
    public Sprite sprite;
    public Color color = Color.white;
  }

  public struct UIVertex {
    public Vector3 position;
    public Color32 color;
  }

  // The engine hands each UI mesh's vertices to ModifyVertices.
  public abstract class BaseVertexEffect : MonoBehaviour {
    public abstract void ModifyVertices(List<UIVertex> verts);
    public bool IsActive() => enabled && gameObject.activeInHierarchy;
  }
}
