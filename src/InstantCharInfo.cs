/*
 * Shows one shared floating character info panel, filled from an inventory slot or an actor and
 * placed beside the cursor. The static pop methods create the panel from a prefab on first use,
 * keep it in _inst, reactivate it and pass data through SetData and SetStat to the CharInfo
 * component. hide only deactivates it, so later pops reuse the same object.
 */
using UnityEngine;

public class InstantCharInfo : MonoBehaviour
{
    /// <summary>
    /// Shared by both pop overloads; whichever runs first decides which prefab path backs the
    /// panel, and it is reused from then on.
    /// </summary>
    static InstantCharInfo _inst = null;

    public UISprite _sprBg; 
    public CharInfo _charInfo;

    public static InstantCharInfo pop(InvenCharacter monUI, string type)
    {
        if(monUI == null)
        {
            return null;
        }
        // A slot with neither an actor nor ally info has nothing to show, so no panel is created
        // or shown.
        if(monUI._actor == null && monUI._monAllyInfo == null)
        {
            return null;
        }
        if (_inst == null)
        {
            GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/PartyManager/InstantCharInfo");
            _inst = obj.GetComponent<InstantCharInfo>();
        }
        _inst.gameObject.SetActive(true);

        if (monUI._actor != null)
        {
            _inst.SetData(monUI._actor);
        }

        if (monUI._monAllyInfo != null)
        {
            _inst.SetData(monUI._monAllyInfo);
        }
        if (monUI._statData != null)
        {
            _inst.SetStat(monUI._statData);
        }

        // position
        Vector3 mousePos = Vector3.zero;
        mousePos = UI_Utill.GetMouseScreenPos();

        Vector3 newPos = _inst.transform.localPosition;
        // With a positive cursor x the panel goes to the cursor's left, otherwise to its right,
        // offset by 190 plus 65 per unit of slot scale; with the cursor at x 300 and scale 1 it
        // lands at 300 - 190 - 65 = 45.
        if (mousePos.x > 0)
        {
            newPos.x = mousePos.x - 190 - (65 * monUI.transform.localScale.x);
        }
        else
        {
            newPos.x = mousePos.x + 190 + (65 * monUI.transform.localScale.x);
        }
        newPos.y = mousePos.y;

        float _standardMaxHeight = 360f; 
        float _standardMinHeight = -360f;
        // The panel is kept within y -360..360 using half the background height; with height 200
        // and cursor y 300 the top would be 400, so y drops by 40 to 260.
        float _halfBgHeight = _inst._sprBg.height / 2;
        float _lastHeight = mousePos.y + _halfBgHeight;
        float _lastUnderHeight = mousePos.y - _halfBgHeight;

        if (_lastHeight > _standardMaxHeight)
        {
            newPos.y += _standardMaxHeight - _lastHeight;
        }
        if (_lastUnderHeight < _standardMinHeight)
        {
            // This raises y by the overflow below the min. With a bottom edge of -400 it becomes y
            // += (-360 - -400), which raises y by 40.
            newPos.y += _standardMinHeight - _lastUnderHeight;
        }

        _inst.transform.localPosition = newPos;
        UI_Tweener.TweenAlpha(_inst.gameObject, 0.4f, 0, 1);

        return _inst;
    }

    public static void pop(CActor actor)
    {
        if (_inst == null)
        {
            GameObject obj = NGUIScene.AddChild("Prefabs/UI/lobby/AllyMonList/InstantCharInfo");
            _inst = obj.GetComponent<InstantCharInfo>();
        }
        _inst.gameObject.SetActive(true);
        _inst.SetData(actor);
    }

    public static void hide()
    {
        if (_inst != null)
        {
            _inst.gameObject.SetActive(false);
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnDestroy()
    {
    }

    public void SetData(AllyMonster allyMon){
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

    public void SetStat(CActor actor){
        _charInfo.SetData(actor);
    }

    public void SetStat(JSONObject statData)
    {
        _charInfo.SetStat(statData);
    }
}
