/*
 * Assigns a texture under _MainTex through a MaterialPropertyBlock, so each renderer is overridden
 * without changing its shared material.
 */
using UnityEngine;

public class SpriteUtil {

	private void test(){
		SpriteRenderer[] ss = new SpriteRenderer[]{};

		var t = new Texture();
		foreach(SpriteRenderer s in ss)
		{
			var block = new MaterialPropertyBlock();
			block.AddTexture("_MainTex", t);
			s.SetPropertyBlock(block);
		}
	}
}
