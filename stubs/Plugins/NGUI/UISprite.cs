// Part of the NGUI replacement: sprite widgets (UIBasicSprite, UISprite from an atlas, UI2DSprite, UITexture)
// and the atlas they read. The stand-in draws nothing; they keep what is set.
using UnityEngine;

public class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
	public enum AdvancedType { Invisible, Sliced, Tiled }

	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected float mFillAmount = 1f;
	public AdvancedType centerType = AdvancedType.Sliced;

	public Type type { get { return mType; } set { mType = value; } }
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }

	/// Takes the size of the texture shown whole (simple and filled sprites).
	protected void FitTo (Texture t)
	{
		if (t == null || t.width <= 0 || t.height <= 0 || (mType != Type.Simple && mType != Type.Filled)) return;
		mWidth = t.width;
		mHeight = t.height;
	}
}

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;
	bool mGray;

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
	public override Material material { get { return mAtlas != null ? mAtlas.spriteMaterial : mMat; } set { mMat = value; } }

	/// Shows the sprite in grey (true) or in its own colours (false).
	public void GrayScale (bool gray) { mGray = gray; }
}

public class UI2DSprite : UIBasicSprite
{
	public override void MakePixelPerfect ()
	{
		base.MakePixelPerfect();
		FitTo(material != null ? material.mainTexture : null);
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture { get { return mTexture != null || material == null ? mTexture : material.mainTexture; } set { mTexture = value; } }

	public override void MakePixelPerfect ()
	{
		base.MakePixelPerfect();
		FitTo(mainTexture);
	}
}

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;
}
