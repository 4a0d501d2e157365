/*
 * Drives a class detail panel. Init looks up its child widgets once by name, and SetClass copies a
 * ClassInfo into them. Show or Hide slide the panel along its local X axis and then run the
 * caller's completion coroutine once. Init must run before SetClass, because SetClass writes
 * through the cached references.
 */
using UnityEngine;
using System.Collections;
using System;

public class HeroClassInfo : Panel
{
    //internal
    private UISprite sprBg;
    private UISprite sprClassImg;
    private UILabel lblClassName;
    private UILabel lblClassDesc;

    private UILabel lblMW;
    private UILabel lblAT;
    private UILabel lblBT;

    private UISprite sprAP;
    private UISprite sprDP;
    private UISprite sprSP;
    //internal

    public void Init()
    {
        // Transform.Find returns null when no child has that name, so a renamed child makes these
        // lines throw rather than leave a field empty.
        sprBg = transform.Find("Bg_title").GetComponent<UISprite>();
        sprClassImg = transform.Find("ClassImg").GetComponent<UISprite>();
        lblClassName = transform.Find("ClassName").GetComponent<UILabel>();
        lblClassDesc = transform.Find("ClassDesc").GetComponent<UILabel>();

        lblMW = transform.Find("InfoMW").GetComponent<UILabel>();
        lblAT = transform.Find("InfoAT").GetComponent<UILabel>();
        lblBT = transform.Find("InfoBT").GetComponent<UILabel>();

        sprAP = transform.Find("StatAP").GetComponent<UISprite>();
        sprDP = transform.Find("StatDP").GetComponent<UISprite>();
        sprSP = transform.Find("StatSP").GetComponent<UISprite>();
    }

    public void SetClass(ClassInfo cinfo)
    {
        // Only the four known keys restyle the title. Any other key keeps the previous background
        // and outline color, while the remaining fields still update.
        if (cinfo.Class == "Defender")
        {
            sprBg.spriteName = "bg_title_y";
            lblClassName.effectColor = Utils.ColorInt(202, 148, 3);
        }
        else if (cinfo.Class == "DarkWarrior")
        {
            sprBg.spriteName = "bg_title_r";
            lblClassName.effectColor = Utils.ColorInt(202, 13, 3);
        }
        else if (cinfo.Class == "Gunner")
        {
            sprBg.spriteName = "bg_title_g";
            lblClassName.effectColor = Utils.ColorInt(3, 202, 22);
        }
        else if (cinfo.Class == "Magician")
        {
            sprBg.spriteName = "bg_title_p";
            lblClassName.effectColor = Utils.ColorInt(106, 4, 205);
        }
        // The icon name is built from the lowercased key, so "DarkWarrior" becomes
        // "icon_class_darkwarrior".
        sprClassImg.spriteName = "icon_class_" + cinfo.Class.ToLower();
        lblClassName.text = cinfo.ClassName;
        lblClassDesc.text = cinfo.Desc;

        lblMW.text = cinfo.MainWeapon;
        lblAT.text = cinfo.ArmorType;
        lblBT.text = cinfo.BattleType;

        // Bar widths are the stats times 31, so DP 2 gives a 62-wide sprite.
        sprAP.width = cinfo.AP_s;
        sprDP.width = cinfo.DP_s;
        sprSP.width = cinfo.SP_s;
    }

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
        // After a 0.1 s delay the panel eases to local X -448 over 0.7 s. iTween invokes
        // OnShowComplete by its string name, so the method name must match the string.
        yield return new WaitForSeconds(0.1f);

        gameObject.iMoveTo().Islocal(true).X(-448).Time(0.7f).EaseType(iTween.EaseType.easeOutExpo)
            .OnComplete("OnShowComplete").Start();
    }
    protected override IEnumerator Disappear()
    {
        yield return new WaitForSeconds(0.1f);

        // Mirrors Appear, sliding out to X -840 and ending in OnHideComplete.
        gameObject.iMoveTo().Islocal(true).X(-840).Time(0.7f).EaseType(iTween.EaseType.easeOutExpo)
            .OnComplete("OnHideComplete").Start();
    }
    /// <summary>
    /// Starts the stored callback as a coroutine and clears it, so it fires once per Show. A null
    /// callback is skipped.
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
