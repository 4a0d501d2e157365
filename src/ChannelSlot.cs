/*
 * One row of the channel list. setData shows the channel name with a crowding label, setSelect
 * toggles the highlight sprite, and a click reports this slot to the ChannelListPop found from the
 * UI root.
 */
using UnityEngine;

public class ChannelSlot : MonoBehaviour
{
    public UILabel _title;
    public UISprite _sprSlotSelect;

    [HideInInspector]
    public JSONObject _info;
    

    void Start()
    {
    }

    void OnDestroy()
    {
    }

    public void setSelect(bool isSelect)
    {
        _sprSlotSelect.gameObject.SetActive(isSelect);
    }

    public void setData(JSONObject info)
    {
        _info = info;

        setSelect(false);

        _title.text = info["channel"].str;

        int maxCount = (int)info["max_count"].n;
        int num = (int)info["num_of_count"].n;

        // The fill ratio picks the label: above 0.8 gives the first, above 0.4 the second, and
        // anything else the third. For example, 45 of 100 gives 0.45 and the middle label.
        float rate = (float)num / maxCount;
        if(rate > 0.8f)
        {
            _title.text += string.Format("  ( {0} )", LocalizeManager.Translate("혼잡"));
        }
        else if(rate > 0.4f)
        {
            _title.text += string.Format("  ( {0} )", LocalizeManager.Translate("보통"));
        }
        else
        {
            _title.text += string.Format("  ( {0} )", LocalizeManager.Translate("쾌적"));
        }

    }

    public void onClick()
    {
        ChannelListPop ui = UI_Utill.GetComponentFromRoot<ChannelListPop>(false);
        ui.SetSelected(this);
    }
}
