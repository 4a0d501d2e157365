/*
 * Fills a product slot's title, count and icon from the given atlas and sprite names.
 */
using UnityEngine;

public class ProductSlot : MonoBehaviour 
{
	public UISprite		_sprIcon;
	public UILabel		_title;
	public UILabel		_count;
	
	public void	setData(string atlas, string texture, string title, string count)
	{
		_title.text = title;
		_count.text	= count;
		UI_Utill.setTexture(_sprIcon , atlas , texture, true);
	}
}
