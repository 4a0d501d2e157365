/*
 * Opens a new, closable character info popup on each pop call: the prefab is instantiated,
 * activated and filled through SetData, which hands the actor to its CharInfo component.
 * OnClickClose destroys the instance rather than hiding it, since every pop makes a fresh one.
 */
using UnityEngine;

public class PopCharInfo : MonoBehaviour
{
    public UISprite _sprBg;
    public CharInfo _charInfo;

    public static void pop(CActor actor)
    {
        GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/PartyManager/PopCharInfo");
        PopCharInfo popCharInfo = obj.GetComponent<PopCharInfo>();
        popCharInfo.gameObject.SetActive(true);
        popCharInfo.SetData(actor);
    }

    public void SetData(AllyMonster allyMon)
    {
        _charInfo.SetData(allyMon);
    }

    public void SetData(CActor actor)
    {
        _charInfo.SetData(actor);
    }

    public void SetData(MonsterAllyInfo monInfo)
    {
        _charInfo.SetData(monInfo);
    }

    public void SetStat(CActor actor)
    {
        _charInfo.SetData(actor);
    }

    public void SetStat(JSONObject statData)
    {
        _charInfo.SetStat(statData);

    }

    public void OnClickClose()
    {
        Destroy(gameObject);
    }
}
