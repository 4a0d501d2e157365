/*
 * Drives the face and hair style picker. Init hands SelectedItem to the item list, so picks are
 * forwarded through OnSelectedItem. SelectedTab keeps the type and gender, highlights one of three
 * tabs and refills the list for them. Show and Hide slide the panel to local X 370 or 900 and run
 * the caller's completion coroutine once.
 */
using UnityEngine;
using System;
using System.Collections;

public class HeroStyleOn : Panel
{
    //internal
    public Action<StyleItem> OnSelectedItem;
    //internal

    //data
    public StyleItemList _styleItemList;

    public UILabel _labelFace;
    public UILabel _labelHairStyle;
    public UILabel _labelHairColor;

    public UIToggle[] _toggleTabs = new UIToggle[3];
    //data

    private string setType = string.Empty;
    private string setGender = string.Empty;
    
    public void Init()
    {
        _styleItemList.Init(SelectedItem);
    }

    /// <summary>
    /// A pick is forwarded only when a subscriber is set, and is dropped otherwise.
    /// </summary>
    private void SelectedItem(StyleItem item)
    {
        if (OnSelectedItem != null)
            OnSelectedItem(item);
    }

    /// <summary>
    /// Sets text and outline colors together, so each tab label flips between two fixed color
    /// pairs.
    /// </summary>
    private void ChangeTabLabelColor(UILabel label, bool active)
    {
        if (active)
        {
            label.color = Utils.ColorInt(241, 211, 173);
            label.effectColor = Utils.ColorInt(22, 14, 9);
        }
        else
        {
            label.color = Utils.ColorInt(57, 38, 25);
            label.effectColor = Utils.ColorInt(162, 122, 91);
        }
    }

    /// <summary>
    /// Uses the gender stored by the two-argument overload, so clicks made before that call pass an
    /// empty gender. An unrecognised type is recorded in setType but changes no tab and does not
    /// refill the list.
    /// </summary>
    public void SelectedTab(string type)
    {
        setType = type;
        if (type == "Face")
        {
            _toggleTabs[0].value = true;
            ChangeTabLabelColor(_labelFace, true);
            ChangeTabLabelColor(_labelHairStyle, false);
            ChangeTabLabelColor(_labelHairColor, false);
            
            _styleItemList.ResetListItem(setType, setGender);            
        }
        else if (type == "HairStyle")
        {
            _toggleTabs[1].value = true;
            ChangeTabLabelColor(_labelFace, false);
            ChangeTabLabelColor(_labelHairStyle, true);
            ChangeTabLabelColor(_labelHairColor, false);

            _styleItemList.ResetListItem(setType, setGender);
        }
        else if (type == "HairColor")
        {
            _toggleTabs[2].value = true;
            ChangeTabLabelColor(_labelFace, false);
            ChangeTabLabelColor(_labelHairStyle, false);
            ChangeTabLabelColor(_labelHairColor, true);

            // Hair colors are listed with an empty gender, so this tab is refilled the same way
            // for either gender.
            _styleItemList.ResetListItem(setType, string.Empty);
        }
    }

    public void SelectedTab(string type, string gender)
    {
        // The gender is stored before delegating, because the one-argument overload reads
        // setGender when it refills the list.
        setType = type;
        setGender = gender;

        SelectedTab(setType);
    }
    //Event
    public void OnClick_Face()
    {
        SelectedTab("Face");
    }

    public void OnClick_HairStyle()
    {
        SelectedTab("HairStyle");
    }

    public void OnClick_HairColor()
    {
        SelectedTab("HairColor");
    }
    //Event

    //Show and Hide
    public override void Show(Func<IEnumerator> onShow_Complete)
    {
        this.onShow_Complete = onShow_Complete;
        StartCoroutine(Appear());
    }
    public override void Hide(Func<IEnumerator> onHide_Complete)
    {
        this.onHide_Complete = onHide_Complete;
        StartCoroutine(Disappear());
    }
    //Show and Hide

    //Appear and Disappear
    protected override IEnumerator Appear()
    {
        yield return new WaitForSeconds(0.1f);

        gameObject.iMoveTo().Islocal(true).X(370).Time(0.7f).EaseType(iTween.EaseType.easeOutExpo)
            .OnComplete("OnShowComplete").Start();
    }
    protected override IEnumerator Disappear()
    {
        yield return new WaitForSeconds(0.1f);

        gameObject.iMoveTo().Islocal(true).X(900).Time(0.7f).EaseType(iTween.EaseType.easeOutExpo)
            .OnComplete("OnHideComplete").Start();
    }
    /// <summary>
    /// Starts the stored callback as a coroutine and clears it, so it runs once per Show.
    /// </summary>
    private void OnShowComplete()
    {
        if (onShow_Complete != null)
        {
            StartCoroutine(onShow_Complete());
            onShow_Complete = null;
        }
    }
    private void OnHideComplete()
    {
        if (onHide_Complete != null)
        {
            StartCoroutine(onHide_Complete());
            onHide_Complete = null;
        }
    }
    //Appear and Disappear
}
