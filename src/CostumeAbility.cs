/*
 * Shows one costume stat as a name and a percentage, then sets the row width to the sum of all
 * child label widths after MakePixelPerfect plus 10 and moves it to x 0. Example: labels 60 and 40
 * wide give a width of 110.
 */
using UnityEngine;

public class CostumeAbility : MonoBehaviour 
{
    public UILabel abilName;
    public UILabel abilValue;
    
   
    public void SetValue( string name, int value )
    {
        abilName.text = name;
        abilValue.text = value + "%";

        int width = 0;

        UILabel[] labels = this.GetComponentsInChildren<UILabel>();
        foreach (UILabel label in labels)
        {
            label.MakePixelPerfect();
            width += label.width;

            label.ResetAnchors();
            label.UpdateAnchors();
        }

        var uiWidget = GetComponent<UIWidget>();
        uiWidget.width = width + 10;

        transform.localPosition = new Vector3(0, transform.localPosition.y, transform.localPosition.z);
    }
}
