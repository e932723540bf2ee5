/*
 * A UI vertex effect that colours each vertex by its height, blending from bottomColor at the
 * lowest vertex to topColor at the highest.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseVertexEffect
{
	[SerializeField] public Color32 topColor = Color.white;
	[SerializeField] public Color32 bottomColor = Color.black;

	public override void ModifyVertices (List<UIVertex> vertexList)
	{
		if (!IsActive ())
			return;
		
		var count = vertexList.Count;
		if (count <= 0)
			return;
		
		var bottomY = vertexList [0].position.y;
		var topY = vertexList [0].position.y;

		for (var i = 1; i < count; i++) {
			var y = vertexList [i].position.y;
			if (y > topY) {
				topY = y;
			} else if (y < bottomY) {
				bottomY = y;
			}
		}

		// Example: with vertices spanning y 0 to 100, a vertex at 25 is a quarter of the way from
		// bottomColor to topColor.
		var uiElementHeight = topY - bottomY;
		for (var i = 0; i < count; i++) {
			UIVertex uiVertex = vertexList [i];
			uiVertex.color = Color32.Lerp (bottomColor, topColor, (uiVertex.position.y - bottomY) / uiElementHeight);
			vertexList [i] = uiVertex;
		}
	}
}
