/*
 * Pulses a label's alpha while flicker is on: alpha is |sin(2.4·t)|, so it fades out and back in
 * about every 1.31 s. Turning flicker off stops the updates and leaves the alpha where it was.
 */
using UnityEngine;

public class LabelFlicker: MonoBehaviour
{
    UILabel label;

    Color color;
    bool isFlick = false;

    float alpha = 0;

    void Awake()
    {
        // Uses the label on this object, or else the first one found among its children.
        label = GetComponent<UILabel>();
        if (label == null)
        {
            label = GetComponentInChildren<UILabel>();
        }
    }

    void Update()
    {
        if (isFlick)
        {
            if(label)
            {
                alpha += (Time.deltaTime * 2.4f);
                
                float a = Mathf.Abs(Mathf.Sin(alpha));
                
                color = label.color;
                color.a = a;
                label.color = color;
            }
        }


    }

    public void SetActive(bool active)
    {
        isFlick = active;
        
        if (isFlick)
        {
            // Restarting at zero makes each new flicker begin fully transparent.
            alpha = 0;
        }
    }
}
