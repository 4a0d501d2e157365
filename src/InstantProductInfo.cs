/*
 * Keeps one shared info panel, created on first use, and places it beside the mouse. It goes to
 * the left of the pointer when the pointer is right of center, and to the right otherwise. The
 * horizontal offset is 190 plus 65 times the target's x scale, and the panel is kept inside ±360
 * vertically using half its background height.
 */
using UnityEngine;

public class InstantProductInfo: MonoBehaviour {
	
	public UISprite _sprBg;
	public UILabel _labelDesc;
	
	private static InstantProductInfo _inst;
	
	public static InstantProductInfo pop(GameObject go)
	{
		if(_inst == null)
		{
			GameObject gm = NGUIScene.AddChild("Prefabs/UI/lobby/Shop/InstantProductInfo"); 
			_inst = gm.GetComponent<InstantProductInfo>();
		}
        _inst.gameObject.SetActive(true);
		
		Vector3 pos = Vector3.zero;
        pos = UI_Utill.GetMouseScreenPos();
		
		Vector3 p = _inst.transform.localPosition;
		
		if( pos.x > 0 )
		{
			p.x = pos.x - 190.0f - 65.0f * go.transform.localScale.x;
		}
		else
		{
			p.x = pos.x + 190.0f + 65.0f * go.transform.localScale.x;
		}
		
		p.y = pos.y;
		
		float y = 360.0f;
		// The background height is an integer, so halving it truncates: a height of 201 gives 100.
		float height = _inst._sprBg.height / 2;
		
		float _min = pos.y + height;
		float _max = pos.y - height;
		
		// For example, a half height of 100 with pointer y 300 gives _min 400, so p.y drops by 40
		// to 260 and the top edge sits at 360.
		if( _min > y)
		{
			p.y += y - _min;
		}
		
		if( _max < -y)
		{
			p.y -= y + _max;
		}
		
		_inst.transform.localPosition = p;

        UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0, 1.0f);
		
		return _inst;
	}
	
	public static void hide()
	{
		if(_inst != null)
			_inst.gameObject.SetActive(false);
	}
}
