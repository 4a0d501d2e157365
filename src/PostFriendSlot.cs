/*
 * One friend entry in a post friend list. setData fills the name and face from a CActor and clears
 * the highlight, and a click hands this slot to the PostPop found from the root through
 * SetFriendSelected.
 */
using UnityEngine;

public class PostFriendSlot : MonoBehaviour {

    public UILabel _title;
    public UserIcon _userIcon;
    public UISprite _sprSlotSelect;

    [HideInInspector]
    public CActor _actor;

    //============================================
    void Start()
    {

    }

    void OnDestroy()
    {

    }

    void Update()
    {

    }

    public void setSelect(bool isSelect)
    {
        _sprSlotSelect.gameObject.SetActive(isSelect);
    }

    public void setData(CActor actor)
    {
        _actor = actor;
        setSelect(false);

        // 이름
        _title.text = actor.name;

        // 얼굴
        _userIcon.SetData(_actor, gameObject);
    }

    //============================================
    public void onClick()
    {
        PostPop pop = UI_Utill.GetComponentFromRoot<PostPop>();
        pop.SetFriendSelected(this);
    }
}
