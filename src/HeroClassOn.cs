/*
 * Drives the gender and class picker. Init binds the four class buttons and then applies the
 * starting gender and class. Each click handler changes the selection only when it differs from
 * the stored one, and reports it through OnSelectedGender or OnSelectedClass. Show and Hide slide
 * the panel to local X 400 or 882 and then run the caller's completion coroutine once.
 */
using UnityEngine;
using System.Collections;
using System;

public class HeroClassOn : Panel
{
    //data
    public Action<string> OnSelectedGender;
    public Action<string> OnSelectedClass;

    public ClassSelectButton[] btnClasses = new ClassSelectButton[4];
    //data

    //internal
    public string gender = string.Empty;
    public string className = string.Empty;
    //internal
    
    public void Init(string gender, string className)
    {
        // Button order must match ClassInfo.GetIndexByClass, since SelectedClass highlights the
        // button at that index.
        btnClasses[0].Init("Defender");
        btnClasses[1].Init("DarkWarrior");
        btnClasses[2].Init("Gunner");
        btnClasses[3].Init("Magician");

        // Both calls fire the callbacks, so handlers assigned before Init receive the starting
        // values and handlers assigned later do not.
        SelectedGender(gender);
        SelectedClass(className);
    }

    private void SelectedClass(string className)
    {
        this.className = className;
        // All buttons are cancelled before one is selected, so exactly one stays highlighted. An
        // unknown name is still stored but highlights button 0, the Defender slot.
        for (int i = 0; i < btnClasses.Length; i++)
        {
            btnClasses[i].Cancel();
        }
        btnClasses[ClassInfo.GetIndexByClass(className)].Select();

        if (OnSelectedClass != null)
            OnSelectedClass(className);
    }

    private void SelectedGender(string gender)
    {
        this.gender = gender;

        if (OnSelectedGender != null)
            OnSelectedGender(gender);
    }
    //Event
    public void OnClick_Man()
    {
        // Clicking the current choice returns early, so callbacks fire only on a real change.
        if (gender == "Man")
            return;
        SelectedGender("Man");
    }

    public void OnClick_Woman()
    {
        if (gender == "Woman")
            return;
        SelectedGender("Woman");
    }

    public void OnClick_Defender()
    {
        if (className == "Defender")
            return;
        SelectedClass("Defender");
    }

    public void OnClick_DarkWarrior()
    {
        if (className == "DarkWarrior")
            return;
        SelectedClass("DarkWarrior");
    }

    public void OnClick_Gunner()
    {
        if (className == "Gunner")
            return;
        SelectedClass("Gunner");
    }

    public void OnClick_Magician()
    {
        if (className == "Magician")
            return;
        SelectedClass("Magician");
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

        gameObject.iMoveTo().Islocal(true).X(400).Time(0.7f).EaseType(iTween.EaseType.easeOutExpo)
            .OnComplete("OnShowComplete").Start();
    }
    protected override IEnumerator Disappear()
    {
        yield return new WaitForSeconds(0.1f);

        gameObject.iMoveTo().Islocal(true).X(882).Time(0.7f).EaseType(iTween.EaseType.easeOutExpo)
            .OnComplete("OnHideComplete").Start();
    }
    /// <summary>
    /// Clears the callback after starting it, so a second completion event for the same Show does
    /// nothing.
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
