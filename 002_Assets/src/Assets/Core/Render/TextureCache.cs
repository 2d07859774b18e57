using UnityEngine;

//--------------------------------------------------------------------------------
//TextureCache
//resource textures of 2D quads: unloaded when the last quad that uses one is gone
//--------------------------------------------------------------------------------
public static class TextureCache
{
	public static void Release(Texture texture)
	{
		if (!texture) return;
		Resources.UnloadAsset(texture);
	}
}
