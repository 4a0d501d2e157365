/*
 * Binds textures to NGUI materials on demand through a pluggable loader, records each texture it
 * binds, and later unloads textures through a pluggable unloader. GetTextureData and UnloadAsset
 * must be assigned by the caller. LinkTexture fills UITextures, which ClearUITexture and
 * ClearUnusingTexture walk. GetUsingTexture gathers the main textures of sprites under the GUI
 * root, keyed by hash code, so the clear methods can skip textures still on screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class TELSAVAN_NGUI_Utill
{
	public static Action<UnityEngine.Object> UnloadAsset;

	public delegate Texture2D __GetTextureData(string assetName);
	public static __GetTextureData GetTextureData;
	public static List<Texture2D> UITextures = new List<Texture2D>();

	/// <summary>
	/// Returns true when the material already has a main texture or the loader found one. Returns
	/// false when no loader is set or the loader returns null. The loader is looked up by the
	/// material's name.
	/// </summary>
	public static bool LinkTexture(Material material)
	{
		if (GetTextureData == null)
		{
			return false;
		}
		if (material.mainTexture == null)
		{
			Texture2D texture2D = GetTextureData(material.name);
			Texture2D texture2D2 = texture2D;
			

			if (texture2D2 != null)
			{
				material.mainTexture = texture2D2;
				UITextures.Add(texture2D2);
				// Only materials using this shader get a second lookup, for the material name plus
				// "_mask", which is bound to _AlphaTex. A missing mask still returns true.
				if (material.shader.name == "TELSAVANShader/NGUI")
				{
					texture2D = GetTextureData(material.name + "_mask");
					if (texture2D)
					{
						material.SetTexture("_AlphaTex", texture2D);
					}
				}
				return true;
			}
			return false;
		}
		return true;
	}

	public static void ClearUITexture()
	{
		for (int i = 0; i < UITextures.Count; i++)
		{
			Texture2D texture2D = UITextures[i];
			if (texture2D != null)
			{
				UnloadAsset(texture2D);
			}
		}
	}

	public static void ClearUnusingTexture()
	{
		Dictionary<int, Texture2D> usingTexture = GetUsingTexture();
		for (int i = 0; i < UITextures.Count; i++)
		{
			Texture2D texture2D = UITextures[i];
			if (texture2D != null)
			{
				// Unloads a recorded texture only if no sprite under the GUI root currently uses
				// it.
				if (!usingTexture.ContainsKey(texture2D.GetHashCode()))
				{
					UnloadAsset(texture2D);
				}
			}
		}
	}

	public static void ClearUnusingAtlas()
	{
		//现在使用中的Textures
		Dictionary<int, Texture2D> usingTexture = GetUsingTexture();

		// Covers every loaded UIAtlas, not only textures recorded by LinkTexture.
		UnityEngine.Object[] atlases = Resources.FindObjectsOfTypeAll(typeof(UIAtlas));
		for (int i = 0; i < atlases.Length; i++)
		{
			UIAtlas atlas = atlases[i] as UIAtlas;
			TELSAVAN.Log(atlas.name);

			Texture texture = atlas.spriteMaterial.mainTexture;
			if (texture != null)
			{
				if (!(usingTexture.ContainsKey(texture.GetHashCode())))
				{
					UnloadAsset(texture);
				}
			}
		}
	}

	public static Dictionary<int, Texture2D> GetUsingTexture()
	{
		Dictionary<int, Texture2D> usingTexture = new Dictionary<int, Texture2D>();

		//现在使用中的Image的Texture的列表
		List<UISprite> uIS = UI_Utill.GetComponentsRecursively<UISprite>(NGUIScene.guiRoot, false);

		for (int j = 0; j < uIS.Count; j++)
		{
			if (uIS[j].material != null)
			{
				if (uIS[j].material.mainTexture != null)
				{
					int hash = uIS[j].material.mainTexture.GetHashCode();
					// When several sprites share one texture, the dictionary keeps a single entry
					// for it.
					if (!usingTexture.ContainsKey(hash))
					{
						usingTexture.Add(hash, uIS[j].material.mainTexture as Texture2D);
					}
				}
			}
		}


		return usingTexture;
	}

}
