/*
 * Counts seconds without input and invokes eventTimeOver once the count reaches 30. OnEnable
 * zeroes the count and starts the UpdateTime coroutine; Update resets it on any Android touch, and
 * on other platforms a mouse press resets it and sets the Touch flag, which pauses counting until
 * release. The Enable property only turns the component on while no checklist flag is set, and the
 * coroutine stops when the component is disabled or has fired, so a new count starts only through
 * OnEnable.
 */
using UnityEngine;
using System.Collections;

public class PecoInputCheckTimer : MonoBehaviour {

    const float waitTime    = 30f;
    const bool isDebugging  = false;
                
    float currentTime;
    /// <summary>
    /// One flag per InputCheck entry below Max; in this class only the Touch bit is written.
    /// </summary>
    public System.Collections.BitArray checklist = new System.Collections.BitArray((int)InputCheck.Max , false);
    public System.Action eventTimeOver;

    public enum InputCheck
    {
        Touch   = 0,
        UIOpen,
        Peco,
        Max
    }

    void OnEnable()         
    {
        ResetTime();
        StartCoroutine(UpdateTime());
    }

    void Update()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Input.touchCount >= 1)
            {
                OnTouch();
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                TouchStart();
            }
            else if (Input.GetMouseButtonUp(0))
            {
                TouchEnd();
            }
        }
    }

    private void OnTouch()
    {
        ResetTime();
    }

    IEnumerator UpdateTime()
    {
        while(true)
        {
            if (!this.Enable)
                break;

            if (!this.checklist[(int)InputCheck.Touch])
                currentTime += Time.deltaTime;
            // At 60 frames per second deltaTime is about 0.0167, so with no input the event fires
            // after about 1800 frames.
            if (currentTime >= PecoInputCheckTimer.waitTime)
            {
                this.eventTimeOver.Invoke();
                break;
            }
            yield return null;
        }
    }

    public void ResetTime()
    {
        this.currentTime = 0;
    }

    private void TouchStart()
    {
        this.checklist[(int)InputCheck.Touch] = true;
        // The count restarts, and pauses while the mouse is held, so a long press does not count
        // as idle time.
        ResetTime();
    }

    private void TouchEnd()
    {
        this.checklist[(int)InputCheck.Touch] = false;
        // Re-enabling after release restarts the count through OnEnable only if the component had
        // been disabled; an enabled one just resumes counting.
        this.Enable = true;
    }

    public bool Enable
    {
        get { return this.enabled; }
        set
        {
            if((value == true && IsAnyoneTrueCheckList() == false) ||
               (value==false))
            {
                this.enabled = value;
            }
        }
    }

    private bool IsAnyoneTrueCheckList()
    {
        foreach(bool checker in checklist)
        {
            if (checker == true)
            {
                return true;
            }
        }

        return false;
    }

    IEnumerator DeubggingTime()
    {
        UILabel debugLable = GetComponentInChildren<UILabel>();

        while(true)
        {
            if (!this.Enable)
                break;

            debugLable.text = ((int)currentTime).ToString();

            yield return new WaitForSeconds(0.1f);
        }
    }
}
