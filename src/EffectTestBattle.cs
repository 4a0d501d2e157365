/*
 * Runs a self-contained test battle between inspector-chosen left allies and right enemies.
 * PrepareBattle switches to the battle camera and finds the slot markers on the Battle field. It
 * then spawns both sides with very large HP and links them in a PlayerGroup and a MonsterGroup
 * that point at each other. After placing the actors and showing the battle UI, it starts a timed
 * intro. Turns then alternate through coroutines: each group's On_EndAttack callback either starts
 * the other side's turn or, once a result is reported, runs the win or lose panel and the closing
 * fade. RetryBattle depends on the groups and arrays that PrepareBattle fills.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EffectTestBattle : MonoBehaviour
{
    /// <summary>
    /// Created on the first PrepareBattle and kept across battles; PrepareBattle calls Reset on it
    /// every time.
    /// </summary>
    public static BackgroundEffect bgEffect;
    private Transform battleField;
    private Vector3 originPosition;
    private Quaternion originRotation;

    private Transform posDummy;
    /// <summary>
    /// Slot markers indexed by the number in their name minus one, so "lpos_01" goes to index 0;
    /// SetBattleBatchDummy fills them and every member's BattleReady receives both arrays.
    /// </summary>
    private Transform[] leftDummy = new Transform[5];
    private Transform[] rightDummy = new Transform[5];
    PlayerGroup playerGroup;
    MonsterGroup monsterGroup;
    /// <summary>
    /// Five slots that match LeftMembers and RightMembers by index; a null entry is an empty slot,
    /// and both groups copy these arrays.
    /// </summary>
    CActor[] playerMembers = new CActor[5];
    CActor[] enemyMembers = new CActor[5];
    public static bool IsBattle = false;
    public static bool IsPlayerTurn = false;
    /// <summary>
    /// Extra objects that ReleaseBattleGroup destroys and clears after a win.
    /// </summary>
    public static List<GameObject> EtcObjects = new List<GameObject>();
    public static EffectTestBattle instance;

    /// <summary>
    /// Each prefab's name decides what CreateLeftMembers or CreateRightMembers spawns in the slot
    /// with the same index.
    /// </summary>
    public GameObject[] LeftMembers = new GameObject[5];
    public GameObject[] RightMembers = new GameObject[5];

    /// <summary>
    /// Sources of animation clips that are copied onto the actor spawned in the same slot,
    /// replacing any clip with the same name.
    /// </summary>
    public Animation[] LeftMemberAnimation = new Animation[5];
    public Animation[] RightMemberAnimation = new Animation[5];

    private bool isSkill;
    private List<string> monsters = new List<string>();
    /// <summary>
    /// Takes the new speed from On_BattleSpeed only while isSkill is set.
    /// </summary>
    private float prevSpeed = 1f;

    public static bool IsTouchPicked = false;

    private bool autoBattle { get; set; }
    /// <summary>
    /// Writing this changes Time.timeScale for the whole game, which also scales every
    /// WaitForSeconds here: at speed 2.0 the 1.2 s intro wait takes 0.6 s of real time.
    /// </summary>
    private float battleSpeed
    {
        get { return Time.timeScale; }
        set { Time.timeScale = value; }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Returns a living actor whose IFF matches targetType, found under a released tap or click
    /// that is not over an NGUI widget. IsTouchPicked is cleared on every call and set once a pick
    /// is attempted, even if the ray hits nothing. On iPhone only a single touch in its Ended phase
    /// counts; every other platform uses a release of the left mouse button.
    /// </summary>
    public static CActor GetTouchTarget(IFFType targetType)
    {
        GameObject obj = null;
        IsTouchPicked = false;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (Input.touchCount == 1)
            {
                Touch[] touch = Input.touches;
                if (touch[0].phase == TouchPhase.Ended)
                {
                    Vector3 touchPoint = touch[0].position;
                    // Keeps only the screen x and y, with depth zero, for ScreenPointToRay.
                    Vector3 clickPoint = new Vector3(touchPoint.x, touchPoint.y, 0.0f);
                    if (!NGUIScene.IsTouchHoverNGUI(clickPoint))
                    {
                        obj = PickObjects(clickPoint, targetType);
                        IsTouchPicked = true;
                    }
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonUp(0))
            {
                if (!NGUIScene.IsTouchHoverNGUI(Input.mousePosition))
                {
                    obj = PickObjects(Input.mousePosition, targetType);
                    IsTouchPicked = true;
                }
            }
        }
        
        // PickObjects returns only objects that have a CActor, so act is not null here; a dead
        // actor yields null.
        if (obj)
        {
            CActor act = obj.GetComponent<CActor>();
            if (!act.Status.IsDie)
            {
                return act;
            }
        }
        return null;
    }

    private static GameObject PickObject(Vector3 pos)
    {
        Camera camera = PlayerControlManager.BattleCamera.GetComponent<Camera>();
        Ray ray = camera.ScreenPointToRay(pos);
        RaycastHit hit;
        // Casts only against the Character layer, then checks that layer again on the collider
        // that was hit.
        int mask = 1 << LayerMask.NameToLayer("Character");
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, mask))
        {
            GameObject hitObject = hit.collider.gameObject;
            if (hitObject.layer == LayerMask.NameToLayer("Character"))
            {
                return hitObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first hit in RaycastAll's array whose actor has the requested IFF. Unity does
    /// not sort that array by distance, so the first match is not necessarily the closest one. Hits
    /// without a CActor are logged and skipped.
    /// </summary>
    private static GameObject PickObjects(Vector3 pos, IFFType targetType)
    {
        Camera camera = PlayerControlManager.BattleCamera.GetComponent<Camera>();
        Ray ray = camera.ScreenPointToRay(pos);
        // Shift binds tighter than OR, so this builds a mask with one bit set for each of the
        // three layers.
        int mask = 1 << LayerMask.NameToLayer("Character") | 1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("Others");
        RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity, mask);
        if (hits.Length == 0)
        {
            TELSAVAN.Log("@@@@ not hits!!!");
        }
        for (int i = 0; i < hits.Length; i++)
        {
            GameObject hitObject = hits[i].collider.gameObject;
            CActor act = hitObject.GetComponent<CActor>();
            if (act != null)
            {
                if (act.Status.IFF == targetType)
                {
                    TELSAVAN.Log(act.Status.NAME + " - " + act.Status.IFF);
                    return hitObject;
                }
            }
            else
            {
                TELSAVAN.Log("@@@@ actor is null");
            }
        }
        return null;
    }

    /// <summary>
    /// The order of steps matters here. The field must be found before SetBattleBatchDummy reads
    /// its "pos" child. Members must exist before RegisterBattleGroup copies them into the groups.
    /// The groups must be filled before the batch steps place each member.
    /// </summary>
    public void PrepareBattle()
    {
        PlayerControlManager.StartEffectTest();
        PlayerControlManager.ChangeCamera(CameraMode.Battle);

        if (bgEffect == null)
        {
            bgEffect = gameObject.AddComponent<BackgroundEffect>();
        }
        bgEffect.Reset();
        IsBattle = true;

        // Requires an active object named "Battle" in the scene with a child also named "Battle".
        battleField = GameObject.Find("Battle").transform.FindChild("Battle");
        battleField.gameObject.SetActive(true);

        for (int i = 0; i < playerMembers.Length; i++)
        {
            playerMembers[i] = null;
            enemyMembers[i] = null;
        }
        GameSetting.IsTEST = false;

        SetBattleBatchDummy();
        CreateRightMembers();
        CreateLeftMembers();

        RegisterBattleGroup();
        PlayerBattleBatch();
        MonsterBattleBatch();

        ActivateBattleUI();
        // The intro waits 1.2 s scaled by battleSpeed before showing the BattleStart panel.
        StartCoroutine(SEQ_StartBattle_Step2());
    }

    /// <summary>
    /// Applies only to slot 0, and only when that actor is flagged as a boss. For example, MaxHP
    /// 1000 with an HP factor of 1.5 becomes 1500 in MaxHP, HP_t and HP; the int cast truncates any
    /// fraction. Each call multiplies localScale again.
    /// </summary>
    public void SetBossData(RandomeTile.BossData bossData)
    {
        CActor act = enemyMembers[0];
        if (act != null && act.Status.IsBOSS)
        {
            act.transform.localScale *= bossData.BossScale;
            act.Status.ATK = (int)(act.Status.ATK * bossData.ATK);
            int totalHP = (int)(act.Status.MaxHP * bossData.HP);
            act.Status.MaxHP = totalHP;
            act.Status.HP_t = totalHP;
            act.Status.HP = totalHP;
        }
    }

    /// <summary>
    /// Refills the player heroes' HP to full and re-prepares the player group. Only the player side
    /// is placed again, because the monsters are neither re-created nor moved here. The monster
    /// group keeps its actors, resets its flags and stays on auto.
    /// </summary>
    public void RetryBattle()
    {
        IsBattle = true;

        PlayerHeros.EndBattle(RefuelHP.Full, true);
        PlayerHeros.StartBattle();
        monsterGroup.ResetFlag();
        monsterGroup.autoBattle = true;
        playerGroup.Finish(true);
        playerGroup.Prepare();

        PlayerBattleBatch();
        ActivateBattleUI();
        StartCoroutine(SEQ_StartBattle_Step2());
    }

    private IEnumerator OnBattleEnd(bool isWin)
    {
        yield return new WaitForSeconds(0.01f);
    }

    /// <summary>
    /// A win hides the battle UI and destroys the enemies. A loss leaves them in place, which lets
    /// RetryBattle reuse them.
    /// </summary>
    void On_EndBattleFade()
    {
        IsBattle = false;

        TELSAVAN.Log("On_EndBattleFade = " + playerGroup.battleResult);
        if (playerGroup.battleResult == BattleResult.Win)
        {
            DeactivateBattleUI();
            ReleaseBattleGroup();

            StartCoroutine(OnBattleEnd(true));
        }
        else
        {
            StartCoroutine(OnBattleEnd(false));
        }
    }

    private IEnumerator SEQ_StartBattle_Step1()
    {
        yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator SEQ_StartBattle_Step2()
    {
        yield return new WaitForSeconds(1.2f);

        // Passes Step3 to the BattleStart panel as its callback, so the turn cycle starts from
        // that panel.
        BattleStart battleStart = NGUIScene.GetPanel("BattleStart") as BattleStart;
        battleStart.Show(SEQ_StartBattle_Step3, null);
    }

    private IEnumerator SEQ_StartBattle_Step3()
    {
        // Waits for one fixed update, and AutoStartPlayerTurn waits one more frame before the
        // first player turn.
        yield return new WaitForFixedUpdate();
        StartCoroutine(AutoStartPlayerTurn());
    }

    /// <summary>
    /// Turns off only this class's autoBattle flag, not the player group's. It restores normal
    /// speed before the 1.2 s pause so the result panel appears at real speed.
    /// </summary>
    private IEnumerator SEQ_EndBattle_Step1()
    {
        autoBattle = false;
        battleSpeed = 1.0f;
        yield return new WaitForSeconds(1.2f);

        if (playerGroup.battleResult == BattleResult.Win)
        {
            ResultWin win = NGUIScene.GetPanel("ResultWin") as ResultWin;
            win.Show(SEQ_EndBattle_Step2);
        }
        else
        {
            ResultLose lose = NGUIScene.GetPanel("ResultLose") as ResultLose;
            lose.Show(SEQ_EndBattle_Step2);
        }
    }

    /// <summary>
    /// After a win the screen fades to black before On_EndBattleFade runs; after a loss it runs at
    /// once.
    /// </summary>
    private IEnumerator SEQ_EndBattle_Step2()
    {
        if (playerGroup.battleResult == BattleResult.Win)
        {
            AutoFade.StartFade(Color.black, new System.Action(On_EndBattleFade));
        }
        else
        {
            On_EndBattleFade();
        }
        yield return null;
    }

    /// <summary>
    /// Called by the dungeon panel. The setting reaches the player group only if that group exists;
    /// the monster group is always automatic.
    /// </summary>
    private void On_AutoBattle(bool auto)
    {
        autoBattle = auto;
        if (playerGroup != null)
        {
            playerGroup.autoBattle = autoBattle;
        }
        if (autoBattle) TELSAVAN.Log("자동전투"); else TELSAVAN.Log("수동전투");
    }

    /// <summary>
    /// Sets the global time scale through battleSpeed.
    /// </summary>
    private void On_BattleSpeed(float speed)
    {
        battleSpeed = speed;
        TELSAVAN.Log("배속 x" + battleSpeed.ToString("N1"));
        if (isSkill)
        {
            prevSpeed = battleSpeed;
        }
    }

    private void ActivateBattleUI()
    {
        DungeonPanel dungeon = NGUIScene.GetPanel("DungeonPanel") as DungeonPanel;
        // Sets the auto and speed controls to their starting values from GameSetting and registers
        // the two callbacks above.
        dungeon.SetBattleUI(true, GameSetting.Battle_Auto, GameSetting.Battle_Speed, On_AutoBattle, On_BattleSpeed);

        DungeonParty party = NGUIScene.GetPanel("DungeonParty") as DungeonParty;
        if (party != null)
            party.SetMameberStatus(playerMembers, true);
        else
        {
            TELSAVAN.LogError("error");
        }
    }

    private void DeactivateBattleUI()
    {
        DungeonPanel dungeon = NGUIScene.GetPanel("DungeonPanel") as DungeonPanel;
        // Turning the battle UI off passes null callbacks, so the panel holds no references to
        // this object.
        dungeon.SetBattleUI(false, GameSetting.Battle_Auto, GameSetting.Battle_Speed,  null, null);
    }

    GameObject BLMembers;
    GameObject BRMembers;
    /// <summary>
    /// Reads marker names such as "lpos_03": splitting on '_' gives "03", which parses to 3 and
    /// becomes index 2. Names with other prefixes are ignored. The number must fit the five slots.
    /// </summary>
    private void SetBattleBatchDummy()
    {
        posDummy = battleField.FindChild("pos");
        for (int i = 0; i < posDummy.childCount; i++)
        {
            Transform dummy = posDummy.GetChild(i);
            string[] words = dummy.gameObject.name.Split('_');
            int n = int.Parse(words[1]);
            n--;
            if (words[0] == "lpos") // Left
            {
                leftDummy[n] = dummy;
            }
            else if (words[0] == "rpos") // Right
            {
                rightDummy[n] = dummy;
            }
        }

    }

    /// <summary>
    /// The container object is created once and reused for later battles. Each enemy is spawned
    /// from its prefab's name and given 10,000,000 in MaxHP, HP and HP_t. If a slot's animation
    /// source has no Animation component, the clip copy is skipped for that slot only.
    /// </summary>
    private void CreateRightMembers()
    {
        if (BRMembers == null)
        {
            BRMembers = new GameObject("BRightMembers");
        }
        for (int i = 0; i < RightMembers.Length; i++)
        {
            if (RightMembers[i] != null)
            {
                enemyMembers[i] = ActorManager.CreateEnemyMonster(RightMembers[i].name);
                enemyMembers[i].transform.parent = BRMembers.transform;
                enemyMembers[i].Status.MaxHP = 10000000;
                enemyMembers[i].Status.HP = 10000000;
                enemyMembers[i].Status.HP_t = 10000000;

                if (RightMemberAnimation[i] != null)
                {
                    Animation anim = RightMemberAnimation[i].GetComponent<Animation>();
                    if (!anim)
                    {
                        TELSAVAN.Log("anim clips not found!");
                        continue;
                    }
                    // Iterating an Animation yields one AnimationState per clip. Existing clips
                    // with the same name are removed before the source clip is added with the
                    // actor's own wrap mode.
                    foreach (AnimationState state in anim)
                    {
                        if (enemyMembers[i].animation.GetClip(state.name) != null)
                        {
                            enemyMembers[i].animation.RemoveClip(state.name);
                        }
                        state.clip.wrapMode = enemyMembers[i].GetAnimWrapMode(state.name);
                        enemyMembers[i].animation.AddClip(state.clip, state.name);
                    }
                    // The clip set in use must include an "idle_01" clip.
                    enemyMembers[i].animation.Play("idle_01");
                }
            }
            else
            {
                enemyMembers[i] = null;
            }
        }
    }

    /// <summary>
    /// Names containing "TestHero" create a hero on the Player layer and tag. The hero's weapon
    /// comes from substrings in the name, so "TestHero_Swordman_TwoHand" gets NewbieBlade. Its body
    /// armor depends on the class: Newbie, Vagabond or Freshman. Any other name is instantiated as
    /// a monster ally, with its identity taken from MonsterAllyData and every other stat zeroed.
    /// All filled slots end with 10,000,000 HP.
    /// </summary>
    private void CreateLeftMembers()
    {
        if (BLMembers == null)
        {
            BLMembers = new GameObject("BLeftMembers");
        }
        for (int i = 0; i < LeftMembers.Length; i++)
        {
            if (LeftMembers[i] != null)
            {
                if (LeftMembers[i].name.Contains("TestHero"))
                {
                    CHero hero = ActorManager.CreateHero();
                    hero.gameObject.layer = LayerMask.NameToLayer("Player");
                    hero.gameObject.name = "Player";
                    hero.gameObject.tag = "Player";
                    playerMembers[i] = hero;

                    // The prefab must carry EffectTestHero, because its WeaponId holds the chosen
                    // weapon.
                    EffectTestHero eh = LeftMembers[i].GetComponent<EffectTestHero>();
                    if (LeftMembers[i].name.Contains("Swordman"))
                    {
                        if (LeftMembers[i].name.Contains("OneHand"))
                        {
                            eh.WeaponId = "NewbieSword";
                        }
                        else if (LeftMembers[i].name.Contains("TwoHand"))
                        {
                            eh.WeaponId = "NewbieBlade";
                        }
                        hero.Status = new CStatus(string.Empty, "Hero", IFFType.Ally, "Defender", "test", "Defence", 1, 100, 150, 0, 0, 0, 0, 3);
                        hero.PresetEquipment("Man", "Face_01", "Hair_01", "01"
                            , PlayerInventory.GetItem("Newbie") as EquipItem
                            , PlayerInventory.GetItem(eh.WeaponId) as EquipItem
                            , null
                            , null, null, null);
                    }
                    else if (LeftMembers[i].name.Contains("Hunter"))
                    {
                        if (LeftMembers[i].name.Contains("Rifle"))
                        {
                            eh.WeaponId = "OutdatedRifle";
                        }
                        else if (LeftMembers[i].name.Contains("Pistol"))
                        {
                            eh.WeaponId = "TrainingPistol";
                        }
                        hero.Status = new CStatus(string.Empty, "Hero", IFFType.Ally, "Gunner", "test", "Attack", 1, 100, 150, 0, 0, 0, 0, 3);
                        hero.PresetEquipment("Man", "Face_01", "Hair_01", "01"
                            , PlayerInventory.GetItem("Vagabond") as EquipItem
                            , PlayerInventory.GetItem(eh.WeaponId) as EquipItem
                            , null
                            , null, null, null);
                    }
                    else if (LeftMembers[i].name.Contains("Scholar"))
                    {
                        if (LeftMembers[i].name.Contains("Stick"))
                        {
                            eh.WeaponId = "WoodenStick";
                        }
                        else if (LeftMembers[i].name.Contains("Wand"))
                        {
                            eh.WeaponId = "NewbieWand";
                        }
                        hero.Status = new CStatus(string.Empty, "Hero", IFFType.Ally, "Magician", "test", "Magic", 1, 100, 150, 0, 0, 0, 0, 3);
                        hero.PresetEquipment("Man", "Face_01", "Hair_01", "01"
                            , PlayerInventory.GetItem("Freshman") as EquipItem
                            , PlayerInventory.GetItem(eh.WeaponId) as EquipItem
                            , null
                            , null, null, null);
                    }
                }
                else
                {
                    MonsterAllyInfo m = MonsterAllyData.GetData(LeftMembers[i].name);
                    GameObject obj = (GameObject)Instantiate(LeftMembers[i], Vector3.zero, Quaternion.identity);
                    // Removes the "(Clone)" suffix that Instantiate adds, so the name matches the
                    // prefab again.
                    obj.name = obj.name.Replace("(Clone)", string.Empty);
                    CMonster mon = obj.AddComponent<CMonster>();
                    mon.Status = new CStatus();
                    mon.Status.TYPE = "Monster";
                    mon.Status.IFF = IFFType.Ally;
                    mon.Status.ID = m.Id;
                    mon.Status.NAME = m.Name;
                    mon.Status.CLASS = m.Class;
                    mon.Status.ATTR = m.Attr;
                    mon.Status.GRADE = m.Grade;
                    mon.Status.LV = 0;
                    mon.Status.MaxLV = 0;
                    mon.Status.ATK = 0;
                    mon.Status.DEF = 0;
                    mon.Status.HP = 0;
                    // This copies the zero just written to HP; the HP block after the branch
                    // overwrites both values.
                    mon.Status.MaxHP = mon.Status.HP;
                    mon.Status.EVADE = 0;
                    mon.Status.CRI = 0;
                    mon.Status.CRIDG = 0;
                    mon.Status.EXP = 0;
                    mon.Status.IsBOSS = false;
                    mon.Status.IsDie = false;
                    playerMembers[i] = mon;
                    playerMembers[i].transform.parent = BLMembers.transform;
                    if (LeftMemberAnimation[i] != null)
                    {
                        Animation anim = LeftMemberAnimation[i].GetComponent<Animation>();
                        if (!anim)
                        {
                            TELSAVAN.Log("anim clips not found!");
                            return;
                        }
                        foreach (AnimationState state in anim)
                        {
                            if (mon.animation.GetClip(state.name) != null)
                            {
                                mon.animation.RemoveClip(state.name);
                            }
                            state.clip.wrapMode = mon.GetAnimWrapMode(state.name);
                            mon.animation.AddClip(state.clip, state.name);
                        }
                        mon.animation.Play("idle_01");
                    }
                }
                // Applies to both heroes and monster allies.
                playerMembers[i].Status.MaxHP = 10000000;
                playerMembers[i].Status.HP = 10000000;
                playerMembers[i].Status.HP_t = 10000000;
            }
            else
            {
                playerMembers[i] = null;
            }
        }
    }

    /// <summary>
    /// Saves the player's transform and moves the player to the "lpos_01" marker, so
    /// SetBattleBatchDummy must run first. FinishPlayerMembers restores that saved transform.
    /// </summary>
    private void PreparePlayerMembers()
    {
        Transform p = posDummy.Find("lpos_01");
        originPosition = PlayerHeros.Player.transform.position;
        originRotation = PlayerHeros.Player.transform.rotation;
        PlayerHeros.Player.transform.position = p.position;
        PlayerHeros.Player.transform.rotation = p.rotation;
        PlayerControlManager.ChangeCamera(CameraMode.Battle);
        PlayerHeros.StartBattle();
    }

    private void FinishPlayerMembers()
    {
        TELSAVAN.Log("@@@@@ FINISHPLAYERMEMBERS()");
        PlayerHeros.Player.transform.position = originPosition;
        PlayerHeros.Player.transform.rotation = originRotation;
        PlayerControlManager.ChangeCamera(CameraMode.Field);

        // Keeps current HP, whereas RetryBattle refills it.
        PlayerHeros.EndBattle(RefuelHP.Retain, true);
    }

    /// <summary>
    /// Both group components are added only once and reused in later battles. Players start on
    /// manual and monsters on auto. The On_EndAttack callbacks drive the alternating turns. The
    /// groups are linked to each other before SetGroupData runs.
    /// </summary>
    private void RegisterBattleGroup()
    {
        if (playerGroup == null)
        {
            playerGroup = gameObject.AddComponent<PlayerGroup>();
        }
        playerGroup.battleMembers[0] = playerMembers[0];
        playerGroup.battleMembers[1] = playerMembers[1];
        playerGroup.battleMembers[2] = playerMembers[2];
        playerGroup.battleMembers[3] = playerMembers[3];
        playerGroup.battleMembers[4] = playerMembers[4];
        playerGroup.Prepare();
        playerGroup.On_EndAttack = PlayerTurnEnd;
        playerGroup.autoBattle = false;
        playerGroup.groupType = TurnGroup.Player;

        if (monsterGroup == null)
        {
            monsterGroup = gameObject.AddComponent<MonsterGroup>();
        }
        monsterGroup.battleMembers[0] = enemyMembers[0];
        monsterGroup.battleMembers[1] = enemyMembers[1];
        monsterGroup.battleMembers[2] = enemyMembers[2];
        monsterGroup.battleMembers[3] = enemyMembers[3];
        monsterGroup.battleMembers[4] = enemyMembers[4];
        monsterGroup.Prepare();
        monsterGroup.On_EndAttack = MonsterTurnEnd;
        monsterGroup.autoBattle = true;
        monsterGroup.groupType = TurnGroup.Monster;

        playerGroup.matchGroup = monsterGroup;
        monsterGroup.matchGroup = playerGroup;
        // As the other battles do: front and back rows, and each member tied to its group and the enemy.
        playerGroup.SetGroupData();
        monsterGroup.SetGroupData();
    }

    /// <summary>
    /// Destroys only the enemies and extra objects; the player members remain for the next battle.
    /// </summary>
    private void ReleaseBattleGroup()
    {
        for (int i = 0; i < enemyMembers.Length; i++)
        {
            if (enemyMembers[i] != null)
            {
                Destroy(enemyMembers[i].gameObject);
                enemyMembers[i] = null;
            }
        }
        for (int i = 0; i < EtcObjects.Count; i++)
        {
            Destroy(EtcObjects[i]);
        }
        EtcObjects.Clear();

        playerGroup.Finish(true);
        monsterGroup.Finish(true);
    }

    private void PlayerBattleBatch()
    {
        for (int i = 0; i < playerGroup.battleMembers.Length; i++)
        {
            if (playerGroup.battleMembers[i] != null)
            {
                // Each member gets its slot index and both marker arrays, then takes its standing
                // pose.
                playerGroup.battleMembers[i].BattleReady(i, leftDummy, rightDummy);
                playerGroup.battleMembers[i].BattleStand();
            }
        }
    }

    private void MonsterBattleBatch()
    {
        for (int i = 0; i < monsterGroup.battleMembers.Length; i++)
        {
            if (monsterGroup.battleMembers[i] != null)
            {
                // Uses the same slot index and marker arrays as the player side.
                monsterGroup.battleMembers[i].BattleReady(i, leftDummy, rightDummy);
                monsterGroup.battleMembers[i].BattleStand();
            }
        }
    }

    private IEnumerator AutoStartPlayerTurn()
    {
        yield return null;
        TurnStart(TurnGroup.Player);
    }

    private void TurnStart(TurnGroup turn)
    {
        if (turn == TurnGroup.Player)
        {
            StartCoroutine(PlayerTurnStart());
        }
        else
        {
            StartCoroutine(MonsterTurnStart());
        }
    }

    /// <summary>
    /// Player turns and monster turns have the same shape. StartTurn runs first, then a delay of
    /// zero ends at once, and then the attack runs as its own coroutine. The group's On_EndAttack,
    /// set in RegisterBattleGroup, continues the cycle.
    /// </summary>
    private IEnumerator PlayerTurnStart()
    {
        playerGroup.StartTurn();
        yield return StartCoroutine(SEQ_StartTurn(0.0f));
        TELSAVAN.Log("Player TURN START");
        StartCoroutine(playerGroup.StartAttack());
    }

    /// <summary>
    /// When isResult is true, the battle moves to the result sequence; otherwise the monsters take
    /// their turn.
    /// </summary>
    private IEnumerator PlayerTurnEnd(bool isResult)
    {
        playerGroup.EndTurn();
        yield return StartCoroutine(SEQ_EndTurn(0.0f));
        TELSAVAN.Log("Player TURN END");
        if (isResult)
        {
            StartCoroutine(SEQ_EndBattle_Step1());
        }
        else
        {
            TurnStart(TurnGroup.Monster);
        }
    }

    private IEnumerator MonsterTurnStart()
    {
        monsterGroup.StartTurn();
        yield return StartCoroutine(SEQ_StartTurn(0.0f));
        TELSAVAN.Log("Monster TURN START");
        StartCoroutine(monsterGroup.StartAttack());
    }

    /// <summary>
    /// When isResult is true, the battle moves to the result sequence; otherwise the player takes
    /// the next turn.
    /// </summary>
    private IEnumerator MonsterTurnEnd(bool isResult)
    {
        monsterGroup.EndTurn();
        yield return StartCoroutine(SEQ_EndTurn(0.0f));
        TELSAVAN.Log("Monster TURN END");
        if (isResult)
        {
            StartCoroutine(SEQ_EndBattle_Step1());
        }
        else
        {
            TurnStart(TurnGroup.Player);
        }
    }

    /// <summary>
    /// A delay of zero yields nothing, so no wait is added to the turn.
    /// </summary>
    private IEnumerator SEQ_StartTurn(float delayTime)
    {
        if (delayTime != 0.0f)
        {
            yield return new WaitForSeconds(delayTime);
        }
    }

    private IEnumerator SEQ_EndTurn(float delayTime)
    {
        if (delayTime != 0.0f)
        {
            yield return new WaitForSeconds(delayTime);
        }
    }
}
