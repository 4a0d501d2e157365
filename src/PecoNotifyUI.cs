/*
 * Shows the notification popup as one of two child panels, News when the notification store holds
 * any entry and Advice otherwise, and fades the whole object in and out with TweenAlpha. initData
 * must run first to find and hide both panels. Show then subscribes the back key, activates the
 * chosen panel and fires On_OpenedEvent. Closing fades out, deactivates everything and fires
 * On_HidedEvent. An Advice popup closes by itself after five seconds, and any touch move closes an
 * open popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PecoNotifyUI : MonoBehaviour
{
    public enum PecoMessageType
    {
        News,
        Advice,
    }


    private const float fadeTime = 0.1f;
    private const bool useFadeAni = true;

    private Dictionary<PecoMessageType, PecoPanel> panels = new Dictionary<PecoMessageType, PecoPanel>();
    private PecoPanel currentPanel;
    private PecoMessageType currentType;

    public Action On_OpenedEvent;
    public Action On_HidedEvent;

    void Awake()
    {

    }

    public void initData()
    {
        // Without this call the dictionary is empty and Show(type) returns at once.
        panels[PecoMessageType.News] = UI_Utill.GetComponentRecursively<PecoNewsPanel>(this.gameObject, false);
        this.panels[PecoMessageType.News].gameObject.SetActive(false);
        this.panels[PecoMessageType.Advice] = UI_Utill.GetComponentRecursively<PecoAdvicePanel>(this.gameObject, false);
        this.panels[PecoMessageType.Advice].gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePecoPopup, OnClick_Close);
    }

    void Update()
    {
        // Dragging on the screen while the popup is up closes it.
        if (this.gameObject.activeSelf && PlayerControlManager.IsTouchMove)
        {
            OnClick_Close();
        }
    }

    /// <summary>
    /// 閉じるボタンプッシュ
    /// </summary>
    public void OnClick_Close()
    {
        TweenAlpha tweenAlpha = TweenAlpha.Begin(this.gameObject, fadeTime, 0f);
        tweenAlpha.SetOnFinished(OnFadeOutFinish);
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePecoPopup, OnClick_Close);

    }

    /// <summary>
    /// 表示
    /// </summary>
    public void Show()
    {
        PecoMessageType type;
        if(this.IsAnyNews())
        {
            type = PecoMessageType.News;
        }
        else
        {
            type = PecoMessageType.Advice;
        }
        this.Show(type);
    }

    public void Show(PecoMessageType type)
    {
        if (!panels.ContainsKey(type))
        {
            return;
        }
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePecoPopup, OnClick_Close);

        currentType = type;
        gameObject.SetActive(true);

        currentPanel = panels[type];
        currentPanel.gameObject.SetActive(true);
        currentPanel.Show();

        this.GetComponent<UIPanel>().alpha = 0f;

        TweenAlpha tweenAlpha = TweenAlpha.Begin(this.gameObject, fadeTime, 1f);
        tweenAlpha.SetOnFinished(OnFadeInFinish);
        if (type == PecoMessageType.Advice)
        {            
            StartCoroutine(StartHideTime());
        }
        On_OpenedEvent();
    }
    public bool IsAnyNews()
    {
        bool isAnyNews = true;

        // True when the store has at least one entry, read or not.
        return !(PecoNotifySystem.IsEmpty() == isAnyNews);
    }


    public void OnFadeInFinish()
    {
    }

    public void OnFadeOutFinish()
    {
        if (currentPanel)
        {
            currentPanel.gameObject.SetActive(false);
        }
        this.gameObject.SetActive(false);
        if (On_HidedEvent != null)
        {
            On_HidedEvent();
        }
    }
    IEnumerator StartHideTime()
    {
        yield return new WaitForSeconds(5f);

        // Skips the close if the popup was already hidden in the meantime.
        if (this.gameObject.activeSelf)
        {
            this.OnClick_Close();
        }
    }
}
