/*
 * Drives one class-selection button. Init stores the class name and caches the Bg, Icon and Label
 * child widgets. Select and Cancel then swap sprite names between a coloured highlight with the
 * _01 icon and a shared disabled background with the _02 icon. Init must run first.
 */
using UnityEngine;

public class ClassSelectButton : MonoBehaviour
{
	private UISprite	sprBg;
	private UISprite	sprIcon;
	private UILabel		lblName;

	private string className;

	/// <summary>
	/// Find returns null for a missing child, so GetComponent on it throws; the later Select and
	/// Cancel calls depend on these cached widgets.
	/// </summary>
	public void Init(string className)
	{
		this.className = className;
		sprBg	= transform.Find("Bg").GetComponent<UISprite>();
		sprIcon	= transform.Find("Icon").GetComponent<UISprite>();		
		lblName	= transform.Find("Label").GetComponent<UILabel>();
		lblName.color = new Color(1f,1f,1f);
	}

	public void Select()
	{
		// A class name outside the four cases leaves both sprites as they were.
		switch (className)
		{
			case "Defender":
	    		sprBg.spriteName	= "select_yellow";
				sprIcon.spriteName	= "icon_btn_defender_01";
	    		break;
			case "DarkWarrior":
				sprBg.spriteName	= "select_red";
				sprIcon.spriteName	= "icon_btn_darkwarrior_01";
				break;
			case "Gunner":
				sprBg.spriteName	= "select_green";
				sprIcon.spriteName	= "icon_btn_gunner_01";
				break;
			case "Magician":
				sprBg.spriteName	= "select_purple";
				sprIcon.spriteName	= "icon_btn_magician_01";
				break;
		}	
	}

	public void Cancel()
	{
		// The background changes for any class name, but the icon changes only for the four known
		// ones.
		sprBg.spriteName = "disable_class";
		switch(className)
		{
			case "Defender":
				sprIcon.spriteName = "icon_btn_defender_02";
				break;
			case "DarkWarrior":
				sprIcon.spriteName = "icon_btn_darkwarrior_02";
				break;
			case "Gunner":
				sprIcon.spriteName = "icon_btn_gunner_02";
				break;
			case "Magician":
				sprIcon.spriteName = "icon_btn_magician_02";
				break;
		}
	}
}
