/*
 * A UI Graphic that builds an empty mesh and skips dirty marking, so it draws nothing over its
 * rect.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Touch Area", 12)]
public class TouchArea : Graphic {

	public override void SetMaterialDirty() { return; }
	public override void SetVerticesDirty() { return; }
	protected override void OnPopulateMesh(VertexHelper vh)
	{ 
		vh.Clear ();
        return;
	}
}
