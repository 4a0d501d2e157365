using UnityEngine;

public class CircluarMaskRender : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{

	}

	/// <summary>
	/// Sets the texture on the UI2DSprite material, resizes it to pixel size and marks it for
	/// rebuild.
	/// </summary>
	public void setMainTexture(Texture txtr)
	{
		UI2DSprite sdSprite = this.gameObject.GetComponent<UI2DSprite>();

		sdSprite.material.mainTexture = txtr;
		sdSprite.MakePixelPerfect();
		sdSprite.MarkAsChanged();
	}


}
