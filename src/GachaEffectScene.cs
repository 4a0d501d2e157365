/*
 * Plays the reveal sequence for the rewards held in the static GachaResult, then shows a summary
 * grid. Awake spawns the background effect, then a coroutine builds one hidden visual per reward,
 * one per frame, so the list can trail behind what the player is viewing. The camera animation's
 * finish callback reveals the reward at index. Next advances index and replays the camera. Once
 * index passes the end, or the summary is up, Next sends the player to the Lobby scene.
 * GachaResult must be set before the scene loads, because Awake reads its list without checking
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class GachaEffectScene : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it refers to a live instance only while the scene
    /// exists.
    /// </summary>
    public static GachaEffectScene Instance;

    public static string GachaId = "Armor";
    public static string SubId = "Free";

    /// <summary>
    /// Its m_ListData holds one entry per reward, with "id" and "type" fields and optional "grade"
    /// and "key" fields; every step below reads it.
    /// </summary>
    public static fastJSON.JsonData GachaResult = null;
    public static List<object> _itemList;

    /// <summary>
    /// Filled by LoadingResultData in the same order as GachaResult.m_ListData, so one index
    /// selects both a reward and its visual.
    /// </summary>
    private List<GachaVisualData> m_ModelObjects = new List<GachaVisualData>();
    public FinishAnimation m_CameraFinishAnimation;
    /// <summary>
    /// The model on display; it is hidden before the next one is shown or the summary opens.
    /// </summary>
    private GameObject m_Model;
    public Animator m_EffectCameraAnimator;
    public Transform m_tfMonsterDummy;
    public Transform m_tfWeaponDummy;
    public Transform m_tfArmorDummy;
    public Transform m_tfGachaEffectCard;

    public GameObject m_NextButton;
    public GameObject m_BackButton;
    public GameObject m_GachaEffect;
    public GameObject m_MainCamera;
    public GameObject m_EffectCamera;
    public GameObject m_SkipButton;
    public GameObject m_NameAndGrade;
    public GameObject m_OKButton;

    public UISprite m_StarGrade;
    public UILabel m_ModelName;

    /// <summary>
    /// isFinish makes Next return to the Lobby once the summary is up; isSkip makes
    /// OnFinishCameraAnimation ignore the camera after Skip.
    /// </summary>
    bool isFinish = false;
    bool isSkip = false;

    public int m_GradeWidth;

    /// <summary>
    /// Zero-based position of the reward being revealed; only OnBtnNext advances it.
    /// </summary>
    private int index;

    void Awake()
    {
        AutoResolution.ResolutionView();
        NGUIScene.ResetNGUI();

        Instance = this;

        // Bound before the effect starts so the first camera finish reaches
        // OnFinishCameraAnimation, which then rebinds it.
        m_CameraFinishAnimation.Finish = OnFinishCameraAnimation;
        SettingEffect();
    
        // Runs over several frames; ShowCurrentReward waits for the entry it needs if this
        // coroutine is still behind.
        StartCoroutine(LoadingResultData());

        m_BackButton.SetActive(false);
        m_NextButton.SetActive (false);
    }

    IEnumerator LoadingResultData()
    {
        if(GachaResult != null) {
            List<object> dataList = GachaResult.m_ListData;
            foreach(fastJSON.JsonData reward in dataList) {
                // Yields before each reward, so a ten-reward result takes ten frames to build.
                yield return null;

                string id = (string)reward["id"];
                string type = (string)reward["type"];
                string grade = "Normal";
                if(reward.ContainsKey("grade")) {
                    grade = (string)reward["grade"];
                }

                Transform parent = null;
                GachaVisualData visual = null;
                visual = GachaVisualData.CreateGachaVisualData(id, grade, type, parent);

                // Only monsters are parented to the monster dummy; other types get a card object
                // created under m_tfGachaEffectCard below.
                if(type == "Monster") {
                    parent = m_tfMonsterDummy;
                }

                visual = GachaVisualData.CreateGachaVisualData(id, grade, type, parent);

                if(type != "Monster") {
                    visual.model = CreateGachaItemCard(visual);
                }
                // Key 11 marks the bonus reward, stored as "Bonus" for ShowTotalGachaItem to find;
                // any other key is stored as its number, e.g. 3 becomes "3".
                int nKey = reward.GetInt("key");
                if(nKey == 11) {
                    visual.key = "Bonus";
                }
                else {
                    visual.key = nKey.ToString();
                }
                // Kept hidden until ShowCurrentReward or the summary uses it.
                visual.model.SetActive(false);
                m_ModelObjects.Add(visual);
            }
        }
        TELSAVAN.Log("Gacha Reward Loading Finish");
    }

    /// <summary>
    /// Maps a grade name to 1–4; unknown names and null fall back to 1, so
    /// ItemGradeToString(ItemGradeToNumber("Legend")) yields "Normal".
    /// </summary>
    public static int ItemGradeToNumber(string grade)
    {
        if(grade == "Normal") {
            return 1;
        }
        else if(grade == "Magic") {
            return 2;
        }
        else if(grade == "Rare") {
            return 3;
        }
        else if(grade == "Unique") {
            return 4;
        }
        else {
            return 1;
        }
    }

    /// <summary>
    /// Inverse of ItemGradeToNumber; any number outside 1–4, such as 0 or 5, gives "Normal".
    /// </summary>
    public static string ItemGradeToString(int nGrade)
    {
        if(nGrade == 1) {
            return "Normal";
        }
        else if(nGrade == 2) {
            return "Magic";
        }
        else if(nGrade == 3) {
            return "Rare";
        }
        else if(nGrade == 4) {
            return "Unique";
        }
        else {
            return "Normal";
        }

    }

    /// <summary>
    /// Reduces each reward to an effect tier of 1–3 and keeps the highest, then instantiates the
    /// gacha effect prefab under m_GachaEffect.
    /// </summary>
    private void SettingEffect()
    {
        string effectType = string.Empty;
        int max = 0;

        List<object> dataList = GachaResult.m_ListData;
        foreach(fastJSON.JsonData reward in dataList) {
            string id = (string)reward["id"];
            string type = (string)reward["type"];
            string grade = "Normal";
            if(reward.ContainsKey("grade")) {
                grade = (string)reward["grade"];
            }

            int gradeInfo = 0;
            if(type == "Weapon") {
                WeaponInfo wInfo = WeaponData.GetData(id);
                gradeInfo = GachaEffectScene.ItemGradeToNumber(grade);
            }
            else if(type == "Monster") {
                MonsterAllyInfo mInfo = MonsterAllyData.GetData(id);
                // Monster grade comes from the monster's static data, not from the reward's
                // "grade" field.
                gradeInfo = mInfo.Grade;
            }
            else if(type == "Armor") {
                ArmorInfo aInfo = ArmorData.GetData(id);
                gradeInfo = GachaEffectScene.ItemGradeToNumber(grade);
            }
            else if(type == "Accessory") {
                AccessoryInfo aInfo = AccessoryData.GetData(id);
                gradeInfo = GachaEffectScene.ItemGradeToNumber(grade);
            }
            else if(type == "Material") {
                MaterialInfo mInfo = MaterialData.GetData(id);
                gradeInfo = GachaEffectScene.ItemGradeToNumber(grade);
            }

            // Materials map Normal and Magic to 1, Rare to 2 and Unique to 3; e.g. a Unique
            // material (4) becomes tier 3.
            if(type == "Material") {
                switch(gradeInfo) {
                    case 1:
                    case 2:
                        gradeInfo = 1;
                        break;
                    case 3:
                        gradeInfo = 2;
                        break;
                    case 4:
                        gradeInfo = 3;
                        break;
                }
            }
            else {
                // Other types pair grades: 1–2 give 1, 3–4 give 2, 5–6 give 3. A Rare weapon (3)
                // becomes 2 and a grade 5 monster becomes 3; values outside 1–6 pass through
                // unchanged.
                switch(gradeInfo) {
                    case 1:
                    case 2:
                        gradeInfo = 1;
                        break;
                    case 3:
                    case 4:
                        gradeInfo = 2;
                        break;
                    case 5:
                    case 6:
                        gradeInfo = 3;
                        break;
                }
            }

            if(max < gradeInfo) {
                max = gradeInfo;
            }
        }

        effectType = "lv" + max;

        string randomEffect = "Blue";
        string heroType = "GachaHero";

        string filePath = "Prefabs/Gacha/" + heroType + "_" + randomEffect;
        TELSAVAN.Log(filePath);
        GameObject go = Instantiate(Resources.Load<GameObject>(filePath)) as GameObject;
        if(go != null) {
            // Setting transform.parent keeps the world pose, so the prefab's local position,
            // rotation and scale are saved and reapplied to keep its layout relative to
            // m_GachaEffect.
            Vector3 pos = go.transform.localPosition;
            Quaternion rot = go.transform.localRotation;
            Vector3 scale = go.transform.localScale;
            go.transform.parent = m_GachaEffect.transform;
            go.transform.localPosition = pos;
            go.transform.localRotation = rot;
            go.transform.localScale = scale;
        }
        else {
            TELSAVAN.LogError("go is null");
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void OnBtnBack()
    {
        AutoFade.LoadLevel("Lobby", 0f, 1f, 1f, Color.black);
    }

    public void OnBtnNext()
    {
        // After the summary, Next only leaves the scene.
        if(isFinish) {
            AutoFade.LoadLevel("Lobby", 0f, 1f, 1f, Color.black);
        }
        else {
            index++;
            // E.g. with three rewards, pressing Next on the third raises index to 3 and returns to
            // the Lobby.
            if(index >= ((List<object>)GachaResult.m_ListData).Count) {
                AutoFade.LoadLevel("Lobby", 0f, 1f, 1f, Color.black);
            }
            else {
                // Hidden until ShowCurrentReward shows it again, so one camera play cannot be
                // advanced twice.
                m_NextButton.SetActive(false);
                m_EffectCameraAnimator.SetTrigger("Second_Play");
            }
        }
    }

    public void OnBtnSkip()
    {
        // Set before the fade so a camera finish arriving during the scene change does not reveal
        // a reward.
        isSkip = true;
        AutoFade.LoadLevel("Lobby", 0f, 1f, 1f, Color.black);
    }

    /// <summary>
    /// Switches back to the main camera and hides the effect; a single reward is shown on its own,
    /// and larger results go straight to the summary.
    /// </summary>
    void SkipComplete() {
        m_MainCamera.SetActive(true);
        m_GachaEffect.SetActive(false);
        m_EffectCamera.SetActive(false);

        if(GachaResult.m_ListData.Count <= 1) {
            ShowCurrentReward();
        }
        else {
            ShowTotalGachaItem();
        }
    }

    private void 
    FadeComplete() {
        // Opens the summary only once index has run past the last reward.
        if(index >= ((List<object>)GachaResult.m_ListData).Count) {
            ShowTotalGachaItem();
        }
    }

    public void OnFinishCameraAnimation()
    {
        if(isSkip) {
            return;
        }
        // Later camera finishes call ShowCurrentReward directly, so the isSkip check above guards
        // only the first one.
        m_CameraFinishAnimation.Finish = ShowCurrentReward;

        ShowCurrentReward();
    }

    private void ShowCurrentReward()
    {
        // Back replaces Skip when there is a single reward or index is past the end; otherwise
        // Next is offered.
        if(GachaResult.m_ListData.Count == 1 || index >= ((List<object>)GachaResult.m_ListData).Count) {
            m_BackButton.SetActive(true);
            m_SkipButton.SetActive(false);
        }
        else {
            m_BackButton.SetActive(false);
            m_NextButton.SetActive(true);
        }

        if(m_Model != null) {
            m_Model.SetActive(false);
        }

        // If the entry is not built yet, WaitModelCreation polls each frame and calls this method
        // again, which reruns the button setup above.
        if(m_ModelObjects.Count <= index) {
            StartCoroutine(WaitModelCreation());
            return;
        }

        GachaVisualData data = GetReward(index);
        m_Model = data.model;
        m_Model.SetActive(true);

        GachaItemCard card = data.model.GetComponent<GachaItemCard>();
        if(card != null) {
            // Item cards flip in; PlayOpenAnimation(3) gives five flips, ending face up.
            card.PlayOpenAnimation(3);
        }
        else {
            // Models without a card, here the monsters, spin around Y from −45° toward about 315°
            // over 20 seconds, looping.
            TweenRotation rot = TweenRotation.Begin(m_Model, 20, Quaternion.AngleAxis(314.9f, Vector3.up));
            rot.from = Vector3.up * -45f;
            rot.style = UITweener.Style.Loop;
            rot.PlayForward();
        }

        GameObject efft = Instantiate(Resources.Load("Prefabs/_Effects/Gacha_Ef")) as GameObject;
        // The burst effect is destroyed after 3 seconds so repeated reveals do not pile up
        // instances.
        Destroy(efft, 3);

        // Only monsters show the name and star bar; the listed item types hide it, and any other
        // type leaves it as it was.
        switch(data.type) {
            case "Monster":
                m_NameAndGrade.SetActive(true);

                m_ModelName.text = data.name;
                UI_Utill.SpriteWidthRate(m_StarGrade, data.grade);
                break;
            case "Armor":
            case "ArmorSet":
            case "Weapon":
            case "Accessory":
            case "Material":
                m_NameAndGrade.SetActive(false);
                break;
        }
    }

    private IEnumerator WaitModelCreation()
    {
        // Ends as soon as LoadingResultData has added the entry at index.
        while(m_ModelObjects.Count <= index) {
            yield return null;
        }
        ShowCurrentReward();
    }

    private GachaVisualData GetReward(int index)
    {
        return m_ModelObjects[index];
    }

    /// <summary>
    /// Marks the scene finished, clears the single-reward UI and lays every built visual into a
    /// TenGachaResult grid, flagging entries whose key is "Bonus".
    /// </summary>
    private void ShowTotalGachaItem()
    {
        isFinish = true;

        if(m_Model != null) {
            m_Model.SetActive(false);
        }

        m_NextButton.SetActive(false);
        m_SkipButton.SetActive(false);
        m_NameAndGrade.SetActive(false);
        m_BackButton.SetActive(true);

        TenGachaResult tenResult = TenGachaResult.Create();

        foreach(GachaVisualData data in m_ModelObjects) {
            bool bonus = data.key == "Bonus";
            tenResult.AddGachaCard(data, bonus);
        }
        tenResult.GridRepostion();
        tenResult.PlayOpenAnimation();
    }

    private GameObject CreateGachaItemCard(GachaVisualData data)
    {
        GachaItemCard itemIcon = GachaItemCard.Create(data);
        itemIcon.transform.parent = m_tfGachaEffectCard;
        return itemIcon.gameObject;
    }

}
