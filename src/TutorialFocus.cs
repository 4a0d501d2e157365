/*
 * A tutorial overlay panel that points the player at one target: a UI object, a screen position or
 * a field actor. For UI objects it clones the target onto itself, hides the original, raises the
 * clone's depths, and places a bobbing hand and a notice dot beside it. The static Instance,
 * IsFocus and OnTutorialTouch let outside pick code filter taps through CheckTutorialPick while a
 * focus is active. Create builds or reuses the single panel, then one of the focus methods arms it
 * and reroutes the clone's buttons to OnBtnTouched or the long-click handlers. On completion the
 * original is shown again, the stored callback and the original's button handlers run, and the
 * panel closes.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class TutorialFocus : Panel
{
    //-----------------------------------------------------
    public GameObject m_Hand;
    public GameObject m_Hand2;      // ロングクリック用の手
    public GameObject m_Hand3;      // ロングクリック用の手(左上向き)
    public GameObject m_NoticeDot;

    /// <summary>
    /// Which of the three hands the current focus uses; it must be assigned before SetHandAndDot or
    /// any positioning code runs, since they all act on whatever this holds.
    /// </summary>
    GameObject m_CurrentHand;       // 手を入れ替えられるように
    GameObject m_FocusObject;       // フォーカスさせたいオブジェクトだが，複製品です．オリジナルではないよ．
    GameObject m_FocusMeusObject;   // メニューフォーカス用変数

    /// <summary>
    /// Set true by both SetFocus overloads and cleared by OnBtnTouched and Close; CheckTutorialPick
    /// only applies its target filter while it is true.
    /// </summary>
    public static bool IsFocus = false;     // フォーカス中はクリック出来ないようにフォーカス中はtrueになるようにしました。

    // コールバック系
    public static Action OnTutorialTouch = null;

    /// <summary>
    /// Set in Awake and Create and cleared in Close; OnTouched and CheckTutorialPick both test it
    /// before acting.
    /// </summary>
    public static TutorialFocus Instance = null;

    // 長押し判定用
    private bool bEnterLongClick = false;

    /// <summary>
    /// Hidden while its clone is on screen and reshown through SetActiveOriginalObj; in
    /// SetMainMenuFocus it finally holds btnObj rather than the cloned menu.
    /// </summary>
    GameObject m_Original;          // フォーカスさせるオリジナルのオブジェクト

    //-----------------------------------------------------
    public GameObject GetFocusObject()
    {
        return m_FocusObject;
    }

    /// <summary>
    /// オブジェタッチ時のデリゲート
    /// </summary>
    static void OnTouched()
    {
        // Cleared before the instance handles the touch, so later CheckTutorialPick calls no
        // longer limit picks to one actor.
        TutorialManager.FocusTarget = null;
        if (Instance != null)
        {
            Instance.OnBtnTouched();
        }
        else
        {
            TELSAVAN.LogError("instance is null!");
        }
    }

    /// <summary>
    /// チュートリアルのフォーカスでタップを拾うデリゲート
    /// </summary>
    public static CActor CheckTutorialPick(CActor _pickActor)
    {
        // With no OnTutorialTouch every pick returns null; with it set but no Instance, also null.
        // While focusing with FocusTarget = A, picking B gives null and picking A gives A. When
        // IsFocus is false the picked actor passes through unchanged.
        CActor retActor = _pickActor;
        if (OnTutorialTouch != null)
        {
            if(Instance == null)
            {
                retActor = null;
            }
            else if (IsFocus && retActor != null)
            {
                if( TutorialManager.FocusTarget != null && TutorialManager.FocusTarget != retActor )
                {
                    // ターゲット指定がされているにも関わらず、ターゲット出ないアクターを
                    // ピックされた場合はnull
                    retActor = null;
                }
            }
        }
        else
        {
            retActor = null;
        }
        return retActor;
    }

    //-----------------------------------------------------
    // 初期化処理
    void Awake()
    {
        // Hands and dot start hidden so nothing shows until a focus method places them.
        Instance = this;
        m_Hand.SetActive(false);
        m_Hand2.SetActive(false);
        m_Hand3.SetActive(false);
        m_NoticeDot.SetActive(false);
    }

    public override void Close()
    {
        // Destroying the panel also removes the clone and any hand or dot children; Destroy
        // completes at frame end, so the static resets below still run, and the next Create builds
        // a fresh panel.
        Destroy(gameObject);
        IsFocus = false;
        Instance = null;
        //ブラウザが閉じられた後にOnTutorialTouchを登録しているから削除しないように
    }

    public static TutorialFocus Create()
    {
        // Reuses the live panel; otherwise the prefab is added under the NGUI scene, and Awake has
        // already set Instance before this line stores the same component.
        if (Instance != null) return Instance;
        GameObject	obj = NGUIScene.AddChild("Prefabs/UI/TutorialFocus",true);
		Instance = obj.GetComponent<TutorialFocus>();
        Instance.Open();
		return Instance;
    }
    //-----------------------------------------------------
    public static void Destory()
    {
        // Does nothing when no panel exists.
        if (Instance != null)
        {
            Instance.Close();
        }
    }

    //-----------------------------------------------------
    // データチェック
    private bool IsCheckData(string prgsEvent, GameObject kObj)
    {
        // 進捗イベントチェック
        if (prgsEvent.IsNullOrEmpty())
        {
            // An empty event name rejects the call but leaves the panel open.
            TELSAVAN.LogError("prgsEvent is null");
            return false;
        }

        if (kObj == null)
        {
            // A null target closes the whole panel, so the caller's focus is abandoned.
            Close();
            return false;
        }

        if (m_FocusObject != null)
        {
            // The previous original is reshown before its clone goes, so replacing a focus never
            // leaves an object hidden.
            SetActiveOriginalObj(true);
            Destroy(m_FocusObject);
        }

        return true;
    }



    //-----------------------------------------------------
    // ターゲット決定ボタンがタッチした時の処理
    void OnBtnTouched()
    {
        // Order matters here: state is cleared and the original shown again before the callback
        // and the original's handlers run, then the panel closes.
        TELSAVAN.LogWarning("focusBtn Touched");

        IsFocus = false;
        OnTutorialTouch = null;

        if (m_FocusObject != null)
        {
            Destroy(m_FocusObject);
            m_FocusObject = null;
        }

        m_CurrentHand.SetActive(false);
        m_NoticeDot.SetActive(false);

        BoxCollider kBC = GetComponent<BoxCollider>();
        // Re-enables the panel collider that the shorter SetFocus overload turned off.
        kBC.enabled = true;

        // 元のオブジェクトを有効に
        SetActiveOriginalObj(true);

        PrgsEvent = string.Empty;

        if (PrgsEventCallback != null)
        {
            // コールバック
            PrgsEventCallback();
            // Nulled after running so the callback fires once per focus.
            PrgsEventCallback = null;
        }

        // フォーカスを離れる前にボタンだったら実行する
        if (m_Original != null)
        {
            UIButton target_btn = m_Original.GetComponentInChildren<UIButton>();
            if (target_btn != null)
            {
                TELSAVAN.LogWarning("onClick = " + m_Original.name);
                m_Original = null;
                // The original was reactivated above, so its onClick handlers run against a
                // visible object.
                EventDelegate.Execute(target_btn.onClick);
            }
            else
            {
                target_btn = m_Original.GetComponent<UIButton>();
            }
        }

        // The panel is destroyed after every completed tap; the next step must call Create again.
        Close();
    }

    //-----------------------------------------------------
    void OnBtnLongClickEnd()
    {
        // オブジェクトの表示とかを消す
        if (!bEnterLongClick)
        {
            // A release only counts after OnBtnLongTouched has set the flag, so a short press on a
            // long-click button does nothing.
            return;
        }

        Destroy(m_FocusObject);
        m_FocusObject = null;

        // 指を隠す
        m_CurrentHand.SetActive(false);
        // Unlike OnBtnTouched this only deactivates the panel, so Instance survives for reuse.
        gameObject.SetActive(false);
        m_NoticeDot.SetActive(false);

        // 元のオブジェクトを有効に
        SetActiveOriginalObj(true);

        PrgsEvent = string.Empty;
        if (PrgsEventCallback != null)
        {
            PrgsEventCallback();
            PrgsEventCallback = null;
        }

        // The original is active again here, so a plain child search finds its long-click button.
        UIButtonLongClick target_btn = m_Original.GetComponentInChildren<UIButtonLongClick>();
        m_Original = null;
        if (target_btn != null)
        {
            EventDelegate.Execute(target_btn.onUnClick);
        }
    }

    //-----------------------------------------------------
    void OnBtnLongTouched()
    {
        {
            // Marks that a long press happened so the matching release in OnBtnLongClickEnd goes
            // ahead.
            bEnterLongClick = true;

            // 指を隠す
            m_CurrentHand.SetActive(false);
            m_NoticeDot.SetActive(false);

            // The original is still hidden during the press, so the search must include inactive
            // children or it would find nothing.
            UIButtonLongClick target_btn = m_Original.GetComponentInChildren<UIButtonLongClick>(true);

            if (target_btn != null)
            {
                EventDelegate.Execute(target_btn.onLongClick);
            }
        }
    }

    //-----------------------------------------------------
    private void SetHandAndDot()
    {
        UIPanel panel = null;

        // The hand keeps its own panel at explicit queue 5010 and the dot gets a new panel at
        // 5000, so the hand always draws over the dot.
        m_CurrentHand.SetActive(true);
        panel = m_CurrentHand.GetComponent<UIPanel>();
        panel.renderQueue = UIPanel.RenderQueue.Explicit;
        panel.startingRenderQueue = 5010;
        panel.depth = 5010;

        m_NoticeDot.SetActive(true);
        panel = m_NoticeDot.AddComponent<UIPanel>();
        panel.renderQueue = UIPanel.RenderQueue.Explicit;
        panel.startingRenderQueue = 5000;
        panel.depth = 5000;
    }

    // フォーカス用のオブジェクトをカメラから取れないなら、ここで保存しておいて手動でセットする
    private GameObject FocusObj;
    /// <summary>
    /// Fallback target for either SetFocus overload when its kObj is null; both overloads clear it,
    /// so it serves one call only.
    /// </summary>
    public void SetFocusObj(GameObject focusObj)
    {
        FocusObj = focusObj;
    }

    //-----------------------------------------------------
    // フォーカス
    private string PrgsEvent = string.Empty;
    private Action PrgsEventCallback = null;

    /// <summary>
    /// Marks the target with hand and dot but makes no clone and rewires no buttons; the panel
    /// collider is disabled so taps reach the scene, and OnTutorialTouch is pointed at OnTouched so
    /// whoever invokes it ends the focus.
    /// </summary>
    public void SetFocus(string prgsEvent, GameObject kObj, float yOffset = 0,Action onCallback = null)
    {
        GameObject target = null;
        // データチェック
        if (kObj != null) { target = kObj; }
        else if (FocusObj != null) { target = FocusObj; }
        else { TELSAVAN.LogError("FocusObj is null"); }

        {
            IsFocus = true;
            
			OnTutorialTouch = OnTouched;
			
			gameObject.SetActive(true);

			// 指とノーティスドットを再配置する処理
            PrgsEvent = prgsEvent;
            PrgsEventCallback = onCallback;
            FocusObj = null;

            // Reshows and drops anything left from an earlier focus before placing the new
            // markers.
            SetActiveOriginalObj(true);
            if (m_FocusObject != null)
            {
                Destroy(m_FocusObject);
                m_FocusObject = null;
            }
            m_Original = null;

            m_CurrentHand = m_Hand;
            SetHandAndDot();

            // ノーティスドットを再配置する処理
            if (target != null)
            {
                m_NoticeDot.transform.position = target.transform.position;
            }
            else
            {
                // With no target at all the dot sits at the world origin.
                m_NoticeDot.transform.position = new Vector3(0,0,0);
            }

            // 対象物よりyOffset分ずらす
            Vector3 pos = m_NoticeDot.transform.localPosition;
            // yOffset is added in local units after the world position is copied, so it shifts the
            // dot along the panel's own y axis.
            m_NoticeDot.transform.localPosition = new Vector3(pos.x, pos.y + yOffset, pos.z);
            // 対象物右下に手を配置する
            UIWidget widget = m_CurrentHand.GetComponent<UIWidget>();
            // Width and height are integers, so halving truncates: a 101x80 hand gives offsets 50
            // and 40, and the hand moves by (70, 60) from the dot.
            float xOffset = widget.width / 2;
            float yOffset2 = widget.height / 2;

            m_CurrentHand.transform.position = m_NoticeDot.transform.position;
            m_CurrentHand.transform.localPosition += new Vector3(xOffset + 20.0f, yOffset2 + 20.0f, 0);
            TweenPosition tween = m_CurrentHand.GetComponent<TweenPosition>();
            tween.from = m_CurrentHand.transform.localPosition;
            // The tween bobs the hand between its placed position and 10 units higher.
            tween.to = tween.from + new Vector3(0, +10, 0);

            // タッチ無効
            BoxCollider kBC = GetComponent<BoxCollider>();
            kBC.enabled = false;
            
            
			// TutorialManager.FocusTarget を破棄しとく
            TutorialManager.SetFocusObj(null);
        }
    }

    // UIルートまでの親のスケールを掛け合わせる
    Vector3 CalcScale(GameObject obj)
    {
        // Multiplies local scales from obj up to, but not including, the UI root; an object at 0.5
        // under a parent at 2 yields 1, which becomes the clone's local scale.
        Vector3 scale = Vector3.one;
        for (Transform parent = obj.transform; 
            parent.gameObject != NGUIScene.GetUIRoot();
            parent = parent.parent)
        {
            scale = Vector3.Scale(scale, parent.localScale);
        }
        return scale;
    }

    // 指定したオブジェクトのActiveを変更
    void SetActiveOriginalObj(bool bActive)
    {
        // Unity's bool conversion is also false for a destroyed object, so a removed original is
        // skipped.
        if (m_Original)
        {
            m_Original.SetActive(bActive);
        }
    }

    public void SetFocus(string prgsEvent,
                         GameObject kObj,
                         float yOffset=0,
                         bool SetLongClick = false,
                         bool bFlip = false,
                         Action onCallback=null)
    {
        GameObject target = null;

        // データチェック
        if (kObj != null)
        {
            target = kObj;
        }
        else if (FocusObj != null)
        {
            target = FocusObj;
        }
        else
        {
            TELSAVAN.LogError("FocusObj is null");
        }
        // May close the panel, so nothing below runs when there is no target.
        if (!IsCheckData(prgsEvent, target))
        {
            return;
        }

        WaitPrgs.hide();

        //---------------------------------
        // フォーカス有効
        IsFocus = true;

        gameObject.SetActive(true);

        // 対象物を複製して表示する
        m_Original = target;
        // The clone is made before the original is hidden at SetActiveOriginalObj(false); cloning
        // an inactive object would give an inactive clone.
        m_FocusObject = (GameObject)Instantiate(target);
        m_FocusObject.transform.parent = transform;
        m_FocusObject.transform.localScale = this.CalcScale(m_Original);
        m_FocusObject.transform.position = m_Original.transform.position;
        // Keeps the original's name instead of the default clone name.
        m_FocusObject.name = target.name;

        {
            FocusObj = null;

            // TutorialManager.FocusTarget も破棄しとく
            TutorialManager.SetFocusObj(null);

            PrgsEvent = prgsEvent;
            PrgsEventCallback = onCallback;

            // 元のオブジェクトを無効に
            SetActiveOriginalObj(false);
            TELSAVAN.Log(" SetFocus = " + PrgsEvent);

            if (SetLongClick == false)
            {
                // In plain mode every button in the clone, however nested, now only ends the
                // focus.
                UIButton[] btn = m_FocusObject.GetComponentsInChildren<UIButton>();

                for (int i = 0; i < btn.Length; ++i)
                {
                    btn[i].onClick.Clear();
                    btn[i].onClick.Add(new EventDelegate(OnBtnTouched));
                }
            }
            else
            {
                UIButton[] btn = m_FocusObject.GetComponentsInChildren<UIButton>();

                for (int i = 0; i < btn.Length; ++i)
                {
                    btn[i].onClick.Clear();

                    // Long-click buttons get the press and release handlers instead; any other
                    // button in the clone still ends the focus on click.
                    if (btn[i] is UIButtonLongClick)
                    {
                        // 最初は長押し終わり扱いにして連続で長押ししてもOKにしておく
                        bEnterLongClick = false;

                        UIButtonLongClick longClickBtn = (UIButtonLongClick)btn[i];
                        longClickBtn.onLongClick.Clear();
                        longClickBtn.onUnClick.Clear();

                        // onLongClickのイベントに「指を隠して、EventDelegate.Execute()で実行するようにする」処理を追加する
                        longClickBtn.onLongClick.Add(new EventDelegate(OnBtnLongTouched));
                        longClickBtn.onUnClick.Add(new EventDelegate(OnBtnLongClickEnd));
                    }
                    else
                    {
                        btn[i].onClick.Add(new EventDelegate(OnBtnTouched));
                    }
                }

            }

            // スクロールの無効化
            UIDragScrollView kScroll = m_FocusObject.GetComponent<UIDragScrollView>();
            // Drag-scrolling is turned off on the clone so dragging it moves no scroll view.
            if (kScroll)
            {
                kScroll.enabled = false;
            }

            // 深度あげ
            UIWidget[] kWidgets = m_FocusObject.GetComponentsInChildren<UIWidget>();
            for (int i = 0; i < kWidgets.Length; ++i)
            {
                // Lifts every widget in the clone by 1000 and every panel by 1100, so a panel at
                // depth 5 ends at 1105 and draws above the screen beneath.
                kWidgets[i].depth += 1000;
            }
            UIPanel[] kPanels = m_FocusObject.GetComponentsInChildren<UIPanel>();
            for (int i = 0; i < kPanels.Length; ++i)
            {
                kPanels[i].depth += 1000 + 100;
            }

            // どっちの手を使う？
            if (SetLongClick)
            {
                // Long-click focus uses m_Hand3 when bFlip is set and m_Hand2 otherwise; plain
                // focus always uses m_Hand.
                if (bFlip)
                {
                    m_CurrentHand = m_Hand3;
                }
                else
                {
                    m_CurrentHand = m_Hand2;
                }
            }
            else
            {
                m_CurrentHand = m_Hand;
            }

            SetHandAndDot();

            // ↖ピボットにあわせて、NoticeDotの位置をあわせる処理。
            // アイテムアイコンのピボットは左上で、UIWidget.Pivot.TopLeftみたいに指定するんだけど、
            // このままだと手がアイコンの左上に来てしまうので、
            // 一時的にピボットをセンターに移動して位置計算を行ってます。
            bool isAdjustPivot = false;
            UIWidget.Pivot currentPivot = UIWidget.Pivot.Center;

            UIWidget widget = m_FocusObject.GetComponent<UIWidget>();
            if (widget != null)
            {
                // ピボットがCenterじゃないなら変更
                if (widget.pivot != UIWidget.Pivot.Center)
                {
                    isAdjustPivot = true;
                    currentPivot = widget.pivot;
                    // In NGUI a pivot change moves the transform so the rect stays put, so with
                    // Center the transform position read below is the clone's middle.
                    widget.pivot = UIWidget.Pivot.Center;
                }
                // After the branch above the widget's pivot is Center, so the dot's pivot is set
                // to Center in every path.
                m_NoticeDot.GetComponent<UIWidget>().pivot = widget.pivot;
            }
            else
            {
                m_NoticeDot.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Center;
            }

            // オブジェクトの中央の上に配置する
            m_NoticeDot.transform.position = m_FocusObject.transform.position;

            // ピボットもどす
            if (widget && isAdjustPivot)
            {
                // Restoring the pivot moves the clone's transform back to where it was.
                widget.pivot = currentPivot;
            }



            //---------------------------------------------------
            // 対象物ドットにあわせて手を配置する
            UIWidget handWidget = m_CurrentHand.GetComponent<UIWidget>();
            float handHalfWidth = handWidget.width / 2;
            float handHalfHeight = handWidget.height / 2;

            m_CurrentHand.transform.position = m_NoticeDot.transform.position;
            // Same placement as the shorter overload: half the hand's size plus 20 on each axis
            // from the dot.
            m_CurrentHand.transform.localPosition += new Vector3(handHalfWidth + 20.0f, handHalfHeight + 20.0f, 0);
            TweenPosition handTween = m_CurrentHand.GetComponent<TweenPosition>();
            handTween.from = m_CurrentHand.transform.localPosition;
            handTween.to = handTween.from + new Vector3(0, +10, 0);
        }
    }

    public void SetFocus_Actor(CActor actor, Action onCallback = null)
    {
        // Sets neither IsFocus nor OnTutorialTouch; this focus ends only through the dot's own
        // button.
        m_CurrentHand = m_Hand;
        SetHandAndDot();


        // The dot goes to the actor's screen position taken from the field camera at its "body"
        // point.
        Vector3 tPos = actor.GetPosToScreen(CameraMode.Field, "body");

        // ノーティスドットを再配置する処理
        m_NoticeDot.transform.position = tPos;

        // 対象物右下に手を配置する
        UIWidget handWidget = m_CurrentHand.GetComponent<UIWidget>();
        float handHalfWidth = handWidget.width / 2;
        float handHalfHeight = handWidget.height / 2;

        m_CurrentHand.transform.position = m_NoticeDot.transform.position;
        m_CurrentHand.transform.localPosition += new Vector3(handHalfWidth + 20.0f, handHalfHeight + 20.0f, 0);
        TweenPosition tween = m_CurrentHand.GetComponent<TweenPosition>();
        tween.from = m_CurrentHand.transform.localPosition;
        tween.to = tween.from + new Vector3(0, +10, 0);

        // メソッド実行
        PrgsEventCallback = onCallback;


        // 対象物コライダー
        UIButton kButton = m_NoticeDot.AddComponent<UIButton>();
        // Tapping the dot runs OnBtnTouched, which runs the callback and closes the panel.
        kButton.onClick.Add(new EventDelegate(OnBtnTouched));

        BoxCollider kBC = m_NoticeDot.AddComponent<BoxCollider>();
        // Fits the new collider to the dot sprite's size so the tap area matches what is drawn.
        m_NoticeDot.GetComponent<UISprite>().ResizeCollider();
    }


    public void SetMainMenuFocus(Transform menuTransform, GameObject btnObj, float yOffset = 0)
    {
        if (menuTransform == null)
        {
            // A missing menu closes the panel and does nothing else.
            Close();
            return;
        }

        UIPanel panel = null;
        // 開く必要があるオブジェクト
        GameObject mainMenusObj = menuTransform.Find("MainFunc/mianBtns").gameObject;

        // メニューオブジェクトを開いているメインメニューの三角ボタンにフォーカス
        GameObject toggleObj = menuTransform.Find("BtnToggleMain/Background/Checkmark").gameObject;

        // ドットを複製にあわせて配置する
        m_NoticeDot.AddComponent<UIPanel>().depth += 5000;
        m_NoticeDot.GetComponent<UIWidget>().depth += 500;

        // ↓メインメニューのトグルにフォーカス処理
        if (m_FocusObject != null)
        {
            Destroy(m_FocusObject);
            // ↓オリジナルの方のオブジェクトをフォーカス処理のオブジェクトだと思い込んで作業している処理。
            //  Destroyするとバグる処理なので、Instantiateして複製品作成 → 複製品をDestroyだよ。
            m_FocusObject = (GameObject)Instantiate(toggleObj);
            m_FocusObject.transform.parent = transform;
            m_FocusObject.transform.localScale = Vector3.one;
            m_FocusObject.transform.position = toggleObj.transform.position;
            m_FocusObject.name = toggleObj.name;
            m_FocusObject.GetComponent<UISprite>().depth -= 10;

            gameObject.SetActive(true);
        }


        /// ↓メニューオブジェクト複製元
        m_Original = mainMenusObj;
        // The menu is copied while m_Original points at it; it is reassigned to btnObj below, so
        // completion reshows and fires btnObj rather than the menu.
        m_FocusMeusObject = (GameObject)Instantiate(mainMenusObj);
        m_FocusMeusObject.transform.parent = transform;
        m_FocusMeusObject.transform.localScale = Vector3.one;
        m_FocusMeusObject.transform.position = m_Original.transform.position;
        m_FocusMeusObject.name = mainMenusObj.name;

        gameObject.SetActive(true);

        //------------------------------------------------
        // クリック処理と深度を付けかえる
        m_Original = btnObj;
        GameObject copyedBtn = null;
        UIButton[] btns = m_FocusMeusObject.GetComponentsInChildren<UIButton>();
        for (int i = 0; i < btns.Length; ++i)
        {
            btns[i].onClick.Clear();

            // Only the copied button whose name matches btnObj keeps a handler; btnObj's name must
            // match one of them, since copyedBtn is used by WaitHandShow.
            if (btns[i].gameObject.name == btnObj.name)
            {
                copyedBtn = btns[i].gameObject;
                btns[i].onClick.Add(new EventDelegate(OnBtnTouched));
            }
        }

        // メニューの表示を優先させる
        panel = m_FocusMeusObject.GetComponent<UIPanel>();
        // Both the menu copy's panel and its scroll view panel gain 3000 depth, and scrolling is
        // disabled so the button stays where the hand points.
        panel.depth += 3000;

        GameObject scrollView = m_FocusMeusObject.transform.Find("Scroll View").gameObject;
        panel = scrollView.GetComponent<UIPanel>();
        panel.depth += 3000;
        UIScrollView scroll = scrollView.GetComponent<UIScrollView>();
        scroll.enabled = false;





        // どっちの手を使う？
        m_CurrentHand = m_Hand;

        // 手を有効にできるのは、オブジェクトのアニメーションが終わって
        // ボタン位置が確定してからやりたいので、とりあえず非表示に…
        m_CurrentHand.SetActive(false);
        m_NoticeDot.SetActive(false);

        // Runs on this component, so it stops if the panel is destroyed during the wait.
        StartCoroutine(WaitHandShow(copyedBtn, yOffset));
    }

    IEnumerator WaitHandShow(GameObject copyedBtn, float yOffset)
    {
        // メニューオープンのアニメーション待ち
        yield return new WaitForSeconds(0.7f);

        UIWidget handWidget = m_CurrentHand.GetComponent<UIWidget>();
        float handOffset = handWidget.height / 2;
        float handXOffset = handWidget.width / 2;

        // Adds 4000 to the hand panel each time this runs.
        m_CurrentHand.GetComponent<UIPanel>().depth += 4000;
        m_CurrentHand.transform.position = copyedBtn.transform.position;
        // No 20-unit margin here: a 100x80 hand with yOffset 10 sits 50 right and 50 up from the
        // button.
        m_CurrentHand.transform.localPosition += new Vector3(handXOffset, handOffset + yOffset, 0);
        TweenPosition tween = m_CurrentHand.GetComponent<TweenPosition>();
        tween.from = m_CurrentHand.transform.localPosition;
        tween.to = tween.from + new Vector3(0, +10, 0);

        // ピボットあわせ
        UIWidget widget = copyedBtn.GetComponent<UIWidget>();

        if(widget != null)
        {
            // The dot takes the copied button's pivot as is, with no centering as in SetFocus.
            m_NoticeDot.GetComponent<UIWidget>().pivot = widget.pivot;
        }
        else
        {
            m_NoticeDot.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Center;
        }

        // オブジェクトの中央の上に配置する
        m_NoticeDot.transform.position = copyedBtn.transform.position;
        m_NoticeDot.transform.localPosition += new Vector3(0,0);


        // Hand and dot appear only now, after their positions are final.
        m_CurrentHand.SetActive(true);
        m_NoticeDot.SetActive(true);

    }

    public void SetShortFocus(UIWidget widget)
    {
        // Uses the widget's world position and NGUI's bounds for the widget.
        SetShortFocus(widget.transform.position, widget.CalculateBounds());
    }

    public void SetShortFocus( Vector3 pos, Bounds bounds)
    {
        // ドットを複製にあわせて配置する
        UISprite target = NGUITools.AddSprite(gameObject, NGUIScene.GetAtlas("WorldMap_Atlas"), "img_short_cut2", int.MaxValue);
        target.width = (int)(bounds.size.x * 1.1f);
        // Sizes are 110% of the bounds, truncated to int: 100x40 gives 110x44.
        target.height = (int)(bounds.size.y * 1.1f);
        target.transform.position = pos;
        target.type = UIBasicSprite.Type.Sliced;
        // An invisible center leaves only the sliced border, framing the target without covering
        // it.
        target.centerType = UIBasicSprite.AdvancedType.Invisible;

        // アルファフェードで光らせる
        TweenAlpha tween = TweenAlpha.Begin(target.gameObject, 0.5f, 1.0f);
        tween.from = 0.0f;
        // Fades from 0 to 1 over 0.5 seconds and back, repeating until the sprite is removed.
        tween.style = UITweener.Style.PingPong;
    }

    public void ShowParySlotsAlert()
    {   
        // The panel must have a child named "PartySlot"; this only activates it.
        transform.Find("PartySlot").gameObject.SetActive( true);
    }
}
