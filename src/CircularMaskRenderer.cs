using UnityEngine;

public class CircularMaskRenderer : MonoBehaviour
{

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	/// <summary>
	/// Assigns the texture to the UITexture on the same object.
	/// </summary>
	public void setMainTexture(Texture txtr)
	{
		UITexture uiTexture = this.gameObject.GetComponent<UITexture>();
		uiTexture.mainTexture = txtr;
	}


}
