/*
 * Holds inspector-assigned widgets for a hero panel: name, class, guild and collection labels, an
 * exp slider, six attribute labels, six item slots and three position tweens, with no logic.
 */
using UnityEngine;

public class MyHeroInfo : MonoBehaviour
{
    public UISprite _sprClass;
    public UILabel _labelName;
    public UILabel _labelClassLevel;
    public UILabel _labelGuild;

    public UILabel _labelCollectLv;
    public UISlider _sliderCollectExp;
    
    private CHero _actor;

    public UILabel[] _attr = new UILabel[6];

    public InvenItemInfo[] _attachedItems = new InvenItemInfo[6];

    public TweenPosition[] _showTween = new TweenPosition[3];

    [HideInInspector]
    public bool _isShow = true;
}
