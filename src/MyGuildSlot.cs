/*
 * One entry of the my-guild menu. It fades in on start, shows a title and a selection highlight,
 * and on click asks the MyGuild found under the same UI root to select it.
 */
using UnityEngine;
using LitJson;

public class MyGuildSlot : MonoBehaviour
{
    public UILabel _title;
    public UISprite _typeSpr;

    public UISprite _sprSlotSelect;
    
    #region init
    void Start()
    {
        UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1, null);
    }
    #endregion

	public void setSelect(bool isSelect)
	{
		_sprSlotSelect.gameObject.SetActive(isSelect);
	}
    public void setData(string str)
    {
		setSelect(false);
        _title.text = str;
    }

    public void onClick()
    {
        GameObject root = NGUITools.GetRoot(gameObject);
        MyGuild myGuild = root.GetComponentInChildren<MyGuild>();
        
        myGuild.SetSelected(this);
    }
}
