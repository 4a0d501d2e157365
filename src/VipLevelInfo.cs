/*
 * Fills one VIP level card with the level number, then a "- " line for each non-empty string field
 * of the VipInfo, and finally the Buff text under its own heading.
 */
using UnityEngine;

public class VipLevelInfo : MonoBehaviour 
{

    public UILabel _lblLv;
    public UILabel _lblLvDesc;


    public void SetVipInfo(VipInfo info)
    {
        _lblLv.text = info.Lv.ToString();

        if (info != null)
        {
            // The VipInfo is serialized to JSON so its fields can be walked by key without naming
            // each one. Buff is skipped in the loop and appended after it.
            string strObj = JSONSerializer.Serialize(info);
            JSONObject infoObj = new JSONObject(strObj);

            _lblLvDesc.text = string.Empty;

            for (int i = 0; i < infoObj.Count; ++i)
            {
                if (infoObj.keys[i] == "Buff")
                    continue;

                if (!infoObj[i].IsBool && !infoObj[i].IsNumber && !infoObj[i].IsArray && infoObj[i].IsString && infoObj[i].str.Length > 0 )
                {                    
                    _lblLvDesc.text += "- ";
                    _lblLvDesc.text += infoObj[i].str;
                    _lblLvDesc.text += "\n";
                }
            }
			
            if (!info.Buff.IsNullOrEmpty() )
            {
                _lblLvDesc.text += "\n";
				_lblLvDesc.text += "[[Vip buff feature]]\n- ";
                _lblLvDesc.text += info.Buff;
            }
        }

    }
  
}
