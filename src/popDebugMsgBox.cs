/*
 * A debug text popup that exists at most once under the UI root: Pop returns the open one if there
 * is one, otherwise creates it with the text. addText appends lines, and confirming destroys it.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class popDebugMsgBox : MonoBehaviour
{
    public UILabel _descLabel;

    //-----------------------------------------------------------------------
    public static popDebugMsgBox Pop(string text)
    {
        // Looks up an existing popup so repeated calls do not stack windows.
        popDebugMsgBox UI_Alert = UI_Utill.GetComponentFromRoot<popDebugMsgBox>(false);
        if (UI_Alert != null)
        {
            // The new text is not applied here; callers append with addText.
            return UI_Alert;
        }

        GameObject alertObj = NGUIScene.AddChild("Prefabs/UI/etc/popDebugMsgBox", true);

        UI_Alert = alertObj.GetComponent<popDebugMsgBox>();
        UI_Alert.SetText(text);


        return UI_Alert;
    }

    public void SetText(string desc)
    {
        _descLabel.text = desc;
    }

    public void addText(string desc)
    {
        // Adds a line break first, so each appended message goes on its own line.
        _descLabel.text += "\n";
        _descLabel.text += desc;
    }

    public void OnClickConfirm()
    {
        TELSAVAN.Log("OnClickConfirm");

        NGUITools.Destroy(gameObject);
    }
}
