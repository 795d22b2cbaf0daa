/*
 * Edit-mode text component that measures its rendered text mesh and sizes a 2D box collider to
 * match. OnReset caches the renderer and collider, and OnEditorUpdate then records the text's
 * width and height from the renderer's world bounds and applies that size to the centred collider.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(TextMesh))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(BoxCollider2D))]
public class Local3DText : LocalMono {
    public bool Use2DCollider;
	public TextMesh MyTextMesh;
	MeshRenderer mr;
	BoxCollider2D bc2d;

    public float TextHeight;
    public float TextWidth;

    protected override void OnEditorUpdate() {
		base.OnEditorUpdate ();
		this.TextHeight = mr.bounds.size.y;
		this.TextWidth =  mr.bounds.size.x;

		this.bc2d.enabled = Use2DCollider;
		this.bc2d.offset = Vector2.zero;
		this.bc2d.size = mr.bounds.size;
	}

	protected override void OnReset () {
		base.OnReset ();
		this.MyTextMesh = GetComponent<TextMesh>();
		this.mr = GetComponent<MeshRenderer>();
		this.bc2d = GetComponent<BoxCollider2D>();
	}
}
