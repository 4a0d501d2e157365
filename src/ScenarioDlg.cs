/*
 * Plays a boss conversation for a map as a full-screen dialogue panel. The first Create call loads
 * every conversation from a JSON resource into a static dictionary keyed by map id, then opens the
 * panel. StartScenario then hides the dungeon UI, the head-up objects and the main camera, and
 * shows the first line. Each line puts the boss on the right anchor or a clone of the player hero
 * on the left anchor, with a name box and typewriter text. OnTouch either finishes the line or
 * moves to the next one. After the last line, OnSceneEnd restores the UI, resumes the battle and
 * destroys both models and the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScenarioDlg : Panel
{
    /// <summary>
    /// One line of dialogue. A type of "mob" makes the boss speak on the right; any other value
    /// makes the player hero speak on the left.
    /// </summary>
    private class ScenarioTalk
    {
        public string type;
        public string say;
    }
    /// <summary>
    /// A map's conversation: boss is the monster id passed to ActorManager.CreateEnemyMonster, and
    /// talks play in list order.
    /// </summary>
    private class ScenarioConv
    {
        public string boss;
        public List<ScenarioTalk> talks = new List<ScenarioTalk>();
    }
    /// <summary>
    /// Static, so the JSON is parsed once and every panel shares the result.
    /// </summary>
    private static Dictionary<string, ScenarioConv> ms_ScenaroTalkData;
    /// <summary>
    /// Index of the next talk that StepScenario will show; StartScenario resets it to 0.
    /// </summary>
    private int m_talk_index;
    /// <summary>
    /// The conversation being played. OnSceneEnd sets it to null, so any later StepScenario call
    /// ends at once.
    /// </summary>
    ScenarioConv aCurrent;
    private static ScenarioDlg g_instance = null;
    
    public Camera m_ModelCam;
    public UILabel m_Text;
    public GameObject m_Hand;
    public GameObject m_LeftPos;
    public GameObject m_RightPos;
    public UILabel m_LeftName;
    public UILabel m_RightName;
    public TweenPosition m_LeftTween;
    public TweenPosition m_RightTween;

    public static ScenarioDlg Create()
    {
        // Unity's overloaded equality makes a destroyed panel compare equal to null, so a new
        // panel is built once the previous scene has ended.
        if (g_instance != null)
            return g_instance;

        if (ms_ScenaroTalkData == null)
        {
            ms_ScenaroTalkData = new Dictionary<string, ScenarioConv>();

            // The resource must be a JSON array of objects with "map", "boss" and a "talk" array
            // whose items have "type" and "say". Dictionary.Add throws if two entries share a map
            // id.
            TextAsset resource = Resources.Load("Scenario/BossConv") as TextAsset;
            LitJson.JsonData jObj = LitJson.JsonMapper.ToObject(resource.text);
            int nleng = (int)jObj.Count;
            for (int i = 0; i < nleng; ++i)
            {
                LitJson.JsonData newObj;
                newObj = jObj[i];
                string mapid = newObj["map"].ToString();
                ScenarioConv neo = new ScenarioConv();
                neo.boss = newObj["boss"].ToString();
                newObj = newObj["talk"];
                int count = newObj.Count;
                for (int n = 0; n < count; ++n)
                {
                    LitJson.JsonData talk = newObj[n];
                    ScenarioTalk speech = new ScenarioTalk();
                    speech.type = talk["type"].ToString();
                    speech.say = talk["say"].ToString();
                    neo.talks.Add(speech);
                }
                ms_ScenaroTalkData.Add(mapid, neo);
            }
        }

        // The panel opens immediately; StartScenario must follow to choose the conversation.
        GameObject kWindow = NGUIScene.AddChild("Prefabs/UI/etc/ScenarioPanel", true);
        g_instance = kWindow.GetComponent<ScenarioDlg>();

        g_instance.Open();
        return g_instance;
    }

    override protected void Awake()
    {
        // Both name boxes stay hidden until SetSpeechData shows the speaker's box.
        m_LeftName.transform.parent.gameObject.SetActive(false);
        m_RightName.transform.parent.gameObject.SetActive(false);
    }

    public bool StartScenario(string map_id)
    {
        // An unknown map id destroys the panel and returns false, so the caller must not keep
        // using the returned instance.
        if (!ms_ScenaroTalkData.TryGetValue(map_id, out aCurrent))
        {
            Destroy(gameObject);
            return false;
        }
        DungeonScene.ms_Instance.ShowUI(false);
        if (HeadUpStatus.HeadUpObjs)
        {
            HeadUpStatus.HeadUpObjs.SetActive(false);
        }
        // Main 카메라 여부를 따지는 쪽이 있음.
        if (PlayerControlManager.MainCamera != null)
        {
            PlayerControlManager.MainCamera.SetActive(false);
        }
        m_ModelCam.enabled = true;
        gameObject.SetActive(true);

        // Shows the first talk at once; CheckJoystick then keeps the joystick hidden for the whole
        // scene.
        m_talk_index = 0;
        StepScenario();
        EventManager.dispatchEvent("OnScenarioStart", null);
        StartCoroutine(CheckJoystick());

        return true;
    }
    bool isStartScenario;
    /// <summary>
    /// Hides the joystick every frame, so it stays hidden even if it is shown again mid-scene. The
    /// loop ends on the frame after OnSceneEnd clears isStartScenario.
    /// </summary>
    IEnumerator CheckJoystick()
    {
        isStartScenario = true;
        while (true)
        {
            if(PlayerControlManager.Joystick.visible)
            {
                PlayerControlManager.Joystick.visible = false;
            }
            if (!isStartScenario)
            {
                break;
            }
            yield return null;
        }
    }

    public void OnSceneEnd()
    {
        // Undoes what StartScenario hid, resumes the battle, and destroys the speaker models and
        // the panel.
        m_ModelCam.enabled = false;
        aCurrent = null;
        if (PlayerControlManager.BattleCamera != null)
        {
            PlayerControlManager.BattleCamera.SetActive(true);
        }
        isStartScenario = false;
        PlayerControlManager.Pause();
        gameObject.SetActive(false);
        DungeonScene.ms_Instance.ShowUI(true);
        if (HeadUpStatus.HeadUpObjs)
        {
            HeadUpStatus.HeadUpObjs.SetActive(true);
        }

        DungeonBattle.instance.ContinueBattle();
        if (PrevMonster != null)
            Destroy(PrevMonster.gameObject);
        if (copy != null)
            Destroy(copy.gameObject);

        Destroy(gameObject);
    }
    CMonster PrevMonster;
    /// <summary>
    /// With three talks, successive calls show indexes 0, 1 and 2; the next call, at index 3, ends
    /// the scene.
    /// </summary>
    private void StepScenario()
    {
        // 유저가 두번 누르기
        if (aCurrent == null || m_talk_index >= aCurrent.talks.Count)
        {
            OnSceneEnd();
            return;
        }

        SetSpeechData(aCurrent.talks[m_talk_index++]);
    }
    UILabel targetLabel;
    CHero copy;

    private void WaitHand()
    {
        m_Hand.SetActive(true);
    }

    private void SetSpeechData(ScenarioTalk aData)
    {
        if (targetLabel != null)
        {
            // Hides the previous speaker's name box before the new speaker is chosen.
            targetLabel.transform.parent.gameObject.SetActive(false);
        }
        m_Hand.SetActive(false);

        m_LeftPos.transform.localScale = Vector3.one;
        m_RightPos.transform.localScale = Vector3.one;

       
        string name = "test";
        if (aData.type == "mob")
        {
            // The boss is created on its first line and only reshown after that. It starts at the
            // player's pose and is then moved onto the right anchor.
            if (PrevMonster == null)
            {
                PrevMonster = ActorManager.CreateEnemyMonster(aCurrent.boss);
                PrevMonster.BattleStand();
                PrevMonster.transform.position = PlayerHeros.Player.transform.position;
                PrevMonster.transform.rotation = PlayerHeros.Player.transform.rotation;
                PrevMonster.gameObject.name = aCurrent.boss;
                PrevMonster.ShowNickname(false);
            }
            else
            {
                PrevMonster.SetActive(true);
                PrevMonster.ShowNickname(false);
            }

            name = PrevMonster.Status.NAME;
            Transform move = null;
            move = m_RightPos.transform;
            targetLabel = m_RightName;

            // Each line restarts the speaker's slide-in tween from its beginning.
            m_RightTween.ResetToBeginning();
            m_RightTween.PlayForward();
            PrevMonster.transform.parent = move;
            PrevMonster.transform.position = move.transform.position;
            PrevMonster.transform.rotation = move.transform.rotation;

            // Only one speaker model is visible at a time.
            if (copy != null)
                copy.SetActive(false);
        }
        else
        {
            if (copy == null) 
            {
                // The player's hero object is cloned on the hero's first line, and the clone is
                // reused for later lines.
                GameObject go = (GameObject)GameObject.Instantiate(PlayerHeros.Player.gameObject);
                copy = go.GetComponent<CHero>();

                copy.SetActive(true);
                copy.ShowNickname(false);
            }
            copy.SetActive(true);
            name = copy.Status.NAME;

            if (PrevMonster != null)
                PrevMonster.SetActive(false);

            copy.transform.parent = m_LeftPos.transform;
            copy.transform.position = m_LeftPos.transform.position;
            copy.transform.rotation = m_LeftPos.transform.rotation;
            targetLabel = m_LeftName;

            m_LeftTween.ResetToBeginning();
            m_LeftTween.PlayForward();
        }


        //숨김이 따로 없음. 주인공 이름을 가져오기
        if (!string.IsNullOrEmpty(name))
        {
            // A non-empty name goes into the label and its box is shown. With an empty name the
            // box is hidden and targetLabel cleared, so the next line has nothing to hide.
            targetLabel.text = name;
            targetLabel.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            if (targetLabel)
            {
                targetLabel.transform.parent.gameObject.SetActive(false);
                targetLabel = null;
            }
        }
        setText(aData.say, true);
    }

    

    /// <summary>
    /// Full text of the current line, kept so that OnTouch can show it whole.
    /// </summary>
    string _msgString = string.Empty;
    private void setText(string msgString, bool typeChar)
    {
        _msgString = msgString;
        // With typeChar false the whole text appears at once and the hand shows, so the next touch
        // advances.
        if (typeChar)
        {
            StopCoroutine("setTextScript");
            m_Text.text = string.Empty;
            StartCoroutine(setTextScript(msgString));
        }
        else
        {
            StopAllCoroutines();
            m_Text.text = msgString;
            m_Hand.SetActive(true);
        }
     }

    /// <summary>
    /// Types the text one character every 0.04 s with a typing sound, then shows the hand.
    /// </summary>
    private IEnumerator setTextScript(string msgString)
    {
        int nIndex = 0;

        char[] chars = msgString.ToCharArray();

        while (true)
        {
            // Bracketed markup is copied through its closing ']' in one step, so tags never appear
            // half-typed. For example, "a[b]c" shows "a", then "a[b]c" on the next step, and stops
            // there.
            if (chars[nIndex] == '[')
            {
                string colorText = string.Empty;
                while (true)
                {
                    colorText += chars[nIndex];

                    if (chars[nIndex] == ']')
                    {
                        break;
                    }
                    ++nIndex;
                }

                m_Text.text += colorText;
                ++nIndex;
                if (nIndex == chars.Length)
                {
                    m_Hand.SetActive(true);
                    break;
                }
            }

            m_Text.text += (chars[nIndex]);
            ++nIndex;

            // Reaching the end shows the hand, which turns the next touch into an advance rather
            // than a completion.
            if (nIndex == chars.Length)
            {
                m_Hand.SetActive(true);
                break;
            }
            AudioLive.PlayClip("U_Menu_Typing", true);


            yield return new WaitForSeconds(0.04f);
        }

        // Dispatched only when typing finishes on its own; completing the line by touch stops this
        // coroutine before this point.
        EventManager.dispatchEvent("OnOpenScenarioPanel", null);
    }

     bool bWait = false;
    /// <summary>
    /// A first touch on a line still being typed shows it whole; a touch once the hand is visible
    /// moves to the next line.
    /// </summary>
    public void OnTouch()
    {
        if(bWait)
        {
            return;
        }
        if (m_Hand.activeSelf)
        {
      
            StepScenario();
        }
        else
        {
            setText(_msgString, false);
        }
    }
}
