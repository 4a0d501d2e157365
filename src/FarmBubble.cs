/*
 * Places and drives one floating bubble over a farm field in the UI. Each Set method records the
 * target and field number, projects a point above the target from the farm camera into NGUI space,
 * names the object after the field number and sets up one kind of bubble: countdown, icon button,
 * thief or help marker with a face picture and nickname. Only the countdown kind is updated each
 * frame; it removes itself after its show time and reports this to the static FarmScene. The
 * complete button asks the server for a crystal price, confirms with the player, then completes
 * the field.
 */
using UnityEngine;
using System;

public class FarmBubble : MonoBehaviour
{
    public enum BUBBLE_TYPE
    {
        BT_TIME_BUBBLE = 0,
        BT_HELP_BUBBLE,
        BT_THIEF_BUBBLE,
        BT_ICON_BUBBLE,

        BT_OTHER_THIEF,
    };
    /// <summary>
    /// Seconds left before a countdown bubble removes itself; starts at 5, and AddShowTime extends
    /// it by one second per call.
    /// </summary>
    private float m_fTimeBubleShowTime = 5.0f;      // 풍선이 나타나는 시간
    /// <summary>
    /// Seconds until the crop is ready; only counted down and shown for the countdown bubble type.
    /// </summary>
    private float m_fLeftTime = 0;                  // 작물 남은 시간
    private BUBBLE_TYPE m_eType;                     // 버블 타입
    private Transform m_kTarget;
    /// <summary>
    /// Shared by all bubbles; Update checks it for null, while the complete handlers use it
    /// directly.
    /// </summary>
    public static FarmScene ms_FarmScene;           // 농장 씬
    //--------------------------------------------------------
    // NGUI Objects.
    public UISprite m_sprBubble;                    // 베이스 풍선.
    public UIButton m_btnBubble;                    // 베이스 캡쳐 버튼
    public UnityEngine.GameObject m_HarvestObj;
    public UILabel m_lblName;

    public UILabel m_TimeLabel;             // 남은 시간
    public UIButton m_btnComplete;
    // Object Field.
    private SeedInfo m_SeedInfo;
    /// <summary>
    /// -1 marks a tree bubble and -2 a gold bubble, as IsTreeBubble and IsGoldBubble test; other
    /// values are field numbers.
    /// </summary>
    private int nFieldNumber = -1;

    /// <summary>
    /// Must be assigned before any Set method runs, because each one projects through it.
    /// </summary>
    public static Camera ms_FarmCamera = null;

    /// <summary>
    /// seed_id and field_num are filled from server replies but not read in this class; price is
    /// shown in the confirm message and sent with the complete request.
    /// </summary>
    private string seed_id = string.Empty;
    private int field_num;
    private int price;

    // Constructor
    public FarmBubble()
    {
    }

    public BUBBLE_TYPE GetType()
    {
        return m_eType;
    }

    // 몇 초 있으면 설정 (Text로 씀)

    public void SetTimeBubble(Transform kTarget, int Field_Num, float fLeftTime, bool isHarvest = false, SeedInfo seedInfo = null)
    {
        m_kTarget = kTarget;
        Vector3 vPos = m_kTarget.position;
        // 필드번호
        nFieldNumber = Field_Num;
        m_fLeftTime = fLeftTime;

        // 오브젝트의 좌표값 설정. 필드볻.
        if (Field_Num == -1)
            vPos.y += 3.3f;
        else
            vPos.y += 1.3f;

        vPos.x += 0.1f;

        // 좌표계산.
        vPos = ms_FarmCamera.WorldToViewportPoint(vPos);
        vPos = NGUIScene.GetCamera().ViewportToWorldPoint(vPos);
        vPos.z = 0.0f;
        transform.position = vPos;

        // 아이콘이미지는 비활성
        transform.Find("Icon").gameObject.SetActive(false);

        // 버튼컴포넌트
        UIButton btn = base.gameObject.GetComponent<UIButton>();
        // Clearing onClick leaves the countdown bubble with no click action, and setting hover to
        // defaultColor removes any hover tint.
        btn.onClick = null;
        btn.hover = btn.defaultColor;
        m_eType = BUBBLE_TYPE.BT_TIME_BUBBLE;
        name = Field_Num.ToString();
        m_SeedInfo = seedInfo;

        if (isHarvest)
        {
            m_sprBubble.enabled = false;
            m_HarvestObj.SetActive(true);
            // The harvest view reads the seed name, so seedInfo must be passed when isHarvest is
            // true.
            m_lblName.text = m_SeedInfo.Name;
        }
    }

    public void SetIconBubble(Transform kTarget, int Field_Num, float yOffset, string altlas, string sprite, EventDelegate delegator, SeedInfo seedInfo = null)
    {
        m_eType = BUBBLE_TYPE.BT_ICON_BUBBLE;
        m_kTarget = kTarget;
        Vector3 vPos = m_kTarget.position;

        // 필드번호
        nFieldNumber = Field_Num;

        // 오브젝트의 좌표값 설정. 필드볻.
        vPos.y += yOffset;
        vPos.x += 0.1f;
        // 좌표계산.
        vPos = ms_FarmCamera.WorldToViewportPoint(vPos);
        vPos = NGUIScene.GetCamera().ViewportToWorldPoint(vPos);
        vPos.z = 0.0f;
        transform.position = vPos;

        GameObject go = transform.Find("Icon").gameObject;
        go.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        UISprite spr = go.GetComponent<UISprite>();
        spr.atlas = NGUIScene.GetAtlas(altlas);
        spr.spriteName = sprite;

        // 라벨은 비활성
        transform.Find("Label").gameObject.SetActive(false);

        // 버튼컴포넌트(활성화)
        UIButton btn = base.gameObject.GetComponent<UIButton>();

        // With no delegate the button is disabled rather than left with an empty action.
        if(delegator != null)
            btn.onClick.Add(delegator);
        else
            btn.isEnabled = false;

        TweenPosition tween = GetComponent<TweenPosition>();
        if (tween)
        {
            tween.SetStartToCurrentValue();
            // The tween rises 15 units from where the bubble was just placed, which is why the
            // start is taken from the current value first.
            tween.to = new Vector3(tween.from.x, tween.from.y + 15, tween.from.z);
            tween.enabled = true;
        }

        name = Field_Num.ToString();

        m_SeedInfo = seedInfo;
    }

    public void SetThiefBubble(Transform kTarget, int Field_Num, string char_id, string nick_name)
    {
        m_eType = BUBBLE_TYPE.BT_OTHER_THIEF;
        m_kTarget = kTarget;
        Vector3 vPos = m_kTarget.position;

        // 필드번호
        nFieldNumber = Field_Num;

        vPos.y += 1.3f;
        vPos.y += 0.2f;
        vPos = ms_FarmCamera.WorldToViewportPoint(vPos);
        vPos = NGUIScene.GetCamera().ViewportToWorldPoint(vPos);
        vPos.z = 0.0f;
        name = Field_Num.ToString();
        transform.position = vPos;

        // 도움 배경은 비활성
        transform.Find("HelpBg").gameObject.SetActive(false);

        // The face comes from the player's own face, from a hero already created on the client, or
        // failing both from a hero fetched from the server; the frame stays hidden until that
        // fetch returns a hero.
        if (char_id == PlayerHeros.Player.Status.CHARID)
        {
            var face = transform.Find("Frame/faceProfile").GetComponent<UITexture>();
            PlayerHeros.Player.GetFaceTexture(delegate (Texture2D tex)
            {
                face.mainTexture = tex;
                transform.Find("faceIcon").gameObject.SetActive(false);
            });
        }
        else
        {
            CActor cActor = PlayerHeros.FindCreated(char_id);
            if (cActor != null)
            {
                cActor.GetFaceTexture(delegate (Texture2D tex) {
                    var face = transform.Find("Frame/faceProfile").GetComponent<UITexture>();
                    face.mainTexture = tex;
                    transform.Find("faceIcon").gameObject.SetActive(false);
                }
                );
            }
            else
            {
                transform.Find("Frame").gameObject.SetActive(false);

                // 서버에서 받아옴
                PlayerHeros.CreateHeroFromServer(char_id, delegate (CActor actor) {
                    if (actor != null)
                    {
                        transform.Find("Frame").gameObject.SetActive(true);
                        actor.GetFaceTexture(delegate (Texture2D tex)
                        {
                            var face = transform.Find("Frame/faceProfile").GetComponent<UITexture>();
                            face.mainTexture = tex;
                            transform.Find("faceIcon").gameObject.SetActive(false);
                        }
                        );
                        // The actor made by the fetch is only used for its face and is deactivated
                        // right after.
                        actor.SetActive(false);
                    }
                }
                );
            }
        }

        transform.Find("Label").GetComponent<UILabel>().text = nick_name;

        // 버튼컴포넌트(비활성화)
        UIButton btn = transform.Find("ThiefBg").GetComponent<UIButton>();
        TweenPosition tween = GetComponent<TweenPosition>();
        // Other players' thief bubbles neither bob nor respond to clicks.
        tween.enabled = false;
        btn.isEnabled = false;
    }

    public void SetCheckThiefBubble(Transform kTarget, int Field_Num, string char_id, string nick_name, EventDelegate delegator)
    {
        m_eType = BUBBLE_TYPE.BT_THIEF_BUBBLE;
        m_kTarget = kTarget;
        Vector3 vPos = m_kTarget.position;

        // 필드번호
        nFieldNumber = Field_Num;

        vPos.y += 1.3f;
        vPos.y += 0.2f;
        vPos = ms_FarmCamera.WorldToViewportPoint(vPos);
        vPos = NGUIScene.GetCamera().ViewportToWorldPoint(vPos);
        vPos.z = 0.0f;
        name = Field_Num.ToString();

        transform.position = vPos;

        // 도움 배경은 비활성
        transform.Find("HelpBg").gameObject.SetActive(false);

        if (char_id == PlayerHeros.Player.Status.CHARID)
        {
            var face = transform.Find("Frame/faceProfile").GetComponent<UITexture>();
            PlayerHeros.Player.GetFaceTexture(delegate (Texture2D tex)
            {
                face.mainTexture = tex;
                transform.Find("faceIcon").gameObject.SetActive(false);
            });
        }
        else
        {
            // Unlike SetThiefBubble, this looks only in the friend list and does not ask the
            // server, so non-friends show no frame.
            CActor cActor = PlayerFriends.GetFriend(char_id);
            if (cActor != null)
            {
                cActor.GetFaceTexture(delegate (Texture2D tex) {
                    var face = transform.Find("Frame/faceProfile").GetComponent<UITexture>();
                    face.mainTexture = tex;
                    transform.Find("faceIcon").gameObject.SetActive(false);
                }
                );
            }
            else
            {
                transform.Find("Frame").gameObject.SetActive(false);
            }
        }

        transform.Find("Label").GetComponent<UILabel>().text = nick_name;

        // 버튼컴포넌트(활성화)
        UIButton btn = transform.Find("ThiefBg").GetComponent<UIButton>();

        // The button's object takes the field number as its name, the same as the bubble.
        btn.gameObject.name = this.name;
        TweenPosition tween = GetComponent<TweenPosition>();
        // The bob target is set here, but this method does not enable the tween.
        tween.SetStartToCurrentValue();
        tween.to = new Vector3(tween.from.x, tween.from.y + 15, tween.from.z);

        if (delegator != null)
            btn.onClick.Add(delegator);
        else
            btn.isEnabled = false;
    }

    public void SetHelpBubble(Transform kTarget, int Field_Num, string char_id, string nick_name, EventDelegate delegator)
    {
        m_eType = BUBBLE_TYPE.BT_HELP_BUBBLE;
        m_kTarget = kTarget;
        Vector3 vPos = m_kTarget.position;

        // 필드번호
        nFieldNumber = Field_Num;

        vPos.y += 1.3f;
        vPos.x += 0.1f;

        vPos = ms_FarmCamera.WorldToViewportPoint(vPos);
        vPos = NGUIScene.GetCamera().ViewportToWorldPoint(vPos);
        vPos.z = 0.0f;
        transform.position = vPos;
        name = Field_Num.ToString();

        transform.Find("ThiefBg").gameObject.SetActive(false);

        if (char_id == PlayerHeros.Player.Status.CHARID)
        {
            PlayerHeros.Player.GetFaceTexture(delegate (Texture2D tex)
            {
                var face = transform.Find("Frame/faceProfile").GetComponent<UITexture>();
                face.mainTexture = tex;
                transform.Find("faceIcon").gameObject.SetActive(false);
            });
        }
        else
        {
            CActor cActor = PlayerFriends.GetFriend(char_id);
            if (cActor != null)
            {
                cActor.GetFaceTexture(delegate (Texture2D tex) {
                    var face = transform.Find("Frame/faceProfile").GetComponent<UITexture>();
                    face.mainTexture = tex;
                    transform.Find("faceIcon").gameObject.SetActive(false);
                }
                );
            }
            else
            {
                transform.Find("Frame").gameObject.SetActive(false);
            }
        }

        transform.Find("Label").GetComponent<UILabel>().text = nick_name;
        this.gameObject.name = Field_Num.ToString();

        // 버튼컴포넌트(활성화)
        UIButton btn = transform.Find("HelpBg").GetComponent<UIButton>();
        btn.gameObject.name = this.gameObject.name;
        TweenPosition tween = GetComponent<TweenPosition>();

        // The bob and the button depend on the delegate: with one the bubble bobs and is
        // clickable, and without one it is still and disabled.
        if (delegator != null)
        {
            btn.onClick.Add(delegator);
            tween.SetStartToCurrentValue();
            tween.to = new Vector3(tween.from.x, tween.from.y + 15, tween.from.z);
            tween.enabled = true;
        }
        else
        {
            btn.isEnabled = false;
            tween.enabled = false;
        }
    }


    public int GetFieldNumber()
    {
        return nFieldNumber;
    }

    public void AddShowTime()
    {
        m_fTimeBubleShowTime+=1.0f;
    }

    public bool IsTreeBubble()
    { // 나무버블
        return (nFieldNumber == -1);
    }

    public bool IsGoldBubble()
    { // 골드버블
        return (nFieldNumber == -2);
    }

    void Update()
    {
        // UpdateBubbleTime.
        if (m_eType == BUBBLE_TYPE.BT_TIME_BUBBLE)
        {
            // Both timers run down together; once the show time ends the label is no longer
            // refreshed.
            m_fTimeBubleShowTime -= Time.deltaTime;

            m_fLeftTime -= Time.deltaTime;
            if (m_fTimeBubleShowTime <= 0.0f)
            {
                // 튜토리얼 진행시에는 버블을 없앨 수 없다.
                if (!TutorialManager.IsPrgsTutorial())
                {
                    if (ms_FarmScene != null)
                    { // 버블이 사라질 때 큐에 넣음
                        ms_FarmScene.OnBubbleDestroy(this);
                    }

                    Destroy(gameObject);
                }
            }
            else
            {
                // Whole minutes left. For example, 3725 s gives 62 minutes, which is above 60, so
                // the label shows hour 01 and minute 02. 3599 s gives 59 and shows minute 59 and
                // second 59, and exactly 3600 s stays in the minute form as 60 and 00.
                int nLeftTime = (int)(m_fLeftTime / 60f);

                if (nLeftTime > 60)
                {
                    int nHour = nLeftTime / 60;
                    nLeftTime = nLeftTime % 60;

                    m_TimeLabel.text = string.Format(LocalizeManager.Translate("{0:D2}시 {1:D2}분"), nHour, nLeftTime);
                }
                else
                {
                    // Casting before dividing drops fractions of a second.
                    int nLeftMin = (int)m_fLeftTime / 60;
                    int nLeftSec = (int)m_fLeftTime % 60;

                    m_TimeLabel.text = string.Format(LocalizeManager.Translate("{0:D2}분 {1:D2}초"), nLeftMin, nLeftSec);
                }
            }
        }
    }

    public void OnClick_Harvest()
    {   // 수확가능 작물을 바로 터치하면 희귀도 팝업이 뜨도록 
        var btn = this.gameObject.GetComponent<UIButton>();
        // Runs the root button's onClick list by hand, which holds whatever SetIconBubble added to
        // it.
        EventDelegate.Execute(btn.onClick);
    }

    public void OnClick_Complete()
    {
        if (m_SeedInfo == null)
        {
            TELSAVAN.LogError("SeedInfo is null");
        }

        // In a tutorial the field completes locally at once, without the price check or the
        // server.
        if (TutorialManager.IsPrgsTutorial())
        {
            ms_FarmScene.YardImmediateComplete(m_SeedInfo.Id, nFieldNumber);
            return;
        }

        TELSAVAN.LogWarning("OnClick_Complete = " + m_SeedInfo.Id + " " + nFieldNumber);
        // Step one of two: the server returns the crystal price, the player confirms in a dialog,
        // and the confirm callback REQ_ImmediateComplete sends step two.
        ClientNet.webServer.REQ_ImmediateCheck(m_SeedInfo.Id, nFieldNumber.ToString(), delegate (int rcode, JSONObject data)
        {
            if (rcode == 0)
            {
                if (data.HasField("seed_id"))
                    seed_id = data["seed_id"].str;

                if (data.HasField("field_num"))
                    field_num = (int)data["field_num"].n;

                if (data.HasField("price"))
                    price = (int)data["price"].n;

                popMsgBox.Pop(LocalizeManager.Translate("즉시 완료를 위해, 크리스탈 {0}개가 소모됩니다.", price), popMsgBox.MT_OK_CANCEL, REQ_ImmediateComplete);
            }
        });
    }

    private void REQ_ImmediateComplete(object obj)
    {
        ClientNet.webServer.REQ_ImmediateComplete(m_SeedInfo.Id, nFieldNumber.ToString(), price.ToString(), delegate (int rcode, JSONObject data)
        {
            if (rcode == 0)
            {
                if (data.HasField("seed_id"))
                    seed_id = data["seed_id"].str;

                if (data.HasField("field_num"))
                    field_num = (int)data["field_num"].n;

                // price now holds the crystal value from the reply, which is written straight to
                // the player's crystal count.
                if (data.HasField("crystal"))
                    price = (int)data["crystal"].n;

                PlayerHeros.Crystal = price;

                // The scene finishes the field only after the server accepts; a non-zero rcode
                // changes nothing.
                ms_FarmScene.YardImmediateComplete(m_SeedInfo.Id, nFieldNumber);
            }
        });
    }
}
