/*
 * Shared base for battle scenes. It holds battle-wide static flags and the countdown, derives the
 * battle type from the scene name, and ties battle speed to Time.timeScale. It also persists the
 * auto and speed toggles and picks actors from touch or mouse input by raycast. Subclasses call
 * SetBattleBatchDummy to fill leftDummy and rightDummy from formation prefabs before placing
 * actors, and MemberBattlePosInfo marks front-row actors by formation.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class BattleManager : MonoBehaviour
{
    public static bool IsBattle = false;
    public static bool IsPlayerTurn = false;
    public static bool IsTurnPrgs = false;
    public static bool IsTurnStep = false;
    public static bool WaitForEndComplete = false;
    /// <summary>
    /// Default only; subclasses such as ArenaBattle overwrite it when a battle starts.
    /// </summary>
    public static float BattleTimeCount = 60.0f;
    protected bool isTimeCounting;
    protected bool battleFlag;
    public Action<bool> onBattleEndDelegator;
    /// <summary>
    /// Extra scene objects destroyed and cleared when a battle group is released.
    /// </summary>
    public static List<GameObject> EtcObjects = new List<GameObject>();
    public static bool IsTouchPicked = false;
    /// <summary>
    /// Holds the IFF text of the last actor hit by a pick, or "None" when the last hit had no
    /// CActor.
    /// </summary>
    public static string Picked = string.Empty;
    public static BackgroundEffect bgEffect;
    protected static Transform _effParent;
    protected Transform battleField;
    protected Transform posDummy;
    protected GameObject[] frmPrefabs;
    protected List<Transform> frmDummys;
    /// <summary>
    /// Six anchors per side, indexed by the numeric child name minus one.
    /// </summary>
    protected Transform[] leftDummy = new Transform[6];
    protected Transform[] rightDummy = new Transform[6];
    protected PlayerGroup playerGroup;
    protected MonsterGroup monsterGroup;
    protected MatchGroup matchGroup;
    protected CMonster[] enemyMonsters = new CMonster[5];
    protected BattleEntryInfo myEntry;
    protected BattleEntryInfo enemyEntry;
    protected FormationType MyFormation;
    protected FormationType EnFormation;
    protected UnscaledTime unscaledTime;
    
    public static string CurBattleType
    {
        get
        {
            // The first match wins, so a scene named "ArenaTutorial" returns "Arena" because Arena
            // is checked before Tutorial; an unmatched name logs an error and returns an empty
            // string.
            var loadedLevelName = Application.loadedLevelName;
            if (loadedLevelName.Contains("Dungeon"))
            {
                return "Dungeon";
            }
            if (loadedLevelName.Contains("Labyrinth"))
            {
                return "Labyrinth";
            }
            if (loadedLevelName.Contains("Arena"))
            {
                return "Arena";
            }
            if (loadedLevelName.Contains("Crusade"))
            {
                return "Crusade";
            }
            if (loadedLevelName.Contains("GuildRaid"))
            {
                return "GuildRaid";
            }
            if (loadedLevelName.Contains("Tutorial"))
            {
                return "Tutorial";
            }
            TELSAVAN.LogError("wrong battle type!!!");
            return string.Empty;
        }
    }
    
    protected bool autoBattle { get; set; }
    
    /// <summary>
    /// Backed by the global Time.timeScale, so it also scales every WaitForSeconds in the battle
    /// coroutines.
    /// </summary>
    protected float battleSpeed
    {
        get
        {
            return Time.timeScale;
        }
        
        set
        {
            Time.timeScale = value;
        }
    }
    
    public static Transform EffParent
    {
        get
        {
            // Created lazily as a root "Effects" object and made again if it has been destroyed.
            if (_effParent == null)
            {
                _effParent = new GameObject("Effects").transform;
            }

            return _effParent;
        }
    }
    
    protected virtual void On_AutoBattle(bool auto)
    {
        // Arena scenes ignore the toggle entirely, leaving settings and prefs untouched.
        if (CurBattleType == "Arena")
        {
            return;
        }
        autoBattle = auto;
        if (playerGroup != null)
        {
            playerGroup.autoBattle = autoBattle;
        }
        GameSetting.Battle_Auto = autoBattle;
        ExtendPlayerPrefs.SetBool("Battle_Auto", GameSetting.Battle_Auto);
        
        // A slot left activated by the player is cancelled so it does not linger after the mode
        // changes.
        if (DungeonParty.ActivateSlot != null)
        {
            var actor = DungeonParty.ActivateSlot.pActor;
            actor.MyGroup.CancelActivateSlot(actor, null);
        }
        
        if (autoBattle)
        {
            TELSAVAN.Log("자동전투");
        }
        else
        {
            TELSAVAN.Log("수동전투");
        }
    }
    
    protected virtual void On_BattleSpeed(float speed)
    {
        TELSAVAN.Log("배속 x" + battleSpeed);
        // The new speed is applied at once and saved to prefs for later sessions.
        battleSpeed = speed;
        GameSetting.Battle_Speed = battleSpeed;
        ExtendPlayerPrefs.SetFloat("Battle_Speed", GameSetting.Battle_Speed);
    }

    public static CActor GetTouchTarget(IFFType iffType, List<CActor> tList)
    {
        GameObject target = null;
        // Both flags are reset on every call, so they describe only this frame's input.
        IsTouchPicked = false;
        Picked = string.Empty;
        
        if (Application.platform == RuntimePlatform.Android || 
            Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // On mobile only a single touch counts, and only in the frame it ends; on other
            // platforms a left-button press counts in the frame it goes down. Positions over NGUI
            // are ignored.
            if (Input.touchCount == 1)
            {
                var touches = Input.touches;
                if (touches[0].phase == TouchPhase.Ended)
                {
                    Vector2 touchPos = touches[0].position;
                    Vector3 pos = new Vector3(touchPos.x, touchPos.y, 0);
                    if (!NGUIScene.IsTouchHoverNGUI(pos))
                    {
                        target = PickObjects(pos, iffType, tList);
                        IsTouchPicked = true;
                    }
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0) && !NGUIScene.IsTouchHoverNGUI(Input.mousePosition))
            {
                target = PickObjects(Input.mousePosition, iffType, tList);
                IsTouchPicked = true;
            }
        }
        
        CActor actor = null;
        if (target)
        {
            actor = target.GetComponent<CActor>();
            // Dead actors cannot be picked; the result is null when nothing qualifies.
            if (actor != null && actor.Status.IsDie)
            {
                actor = null;
            }
        }
        
        if (TutorialManager.TutorialBattle)
        {
            actor = TutorialFocus.CheckTutorialPick(actor);
        }
        
        return actor;
    }
    
    /// <summary>
    /// Casts a single ray against the Character layer only.
    /// </summary>
    private static GameObject PickObject(Vector3 pos)
    {
        Camera cam = PlayerControlManager.BattleCamera.GetComponent<Camera>();
        Ray r = cam.ScreenPointToRay(pos);
        var layerMask = 1 << LayerMask.NameToLayer("Character");
        RaycastHit hitInfo;
        if (Physics.Raycast(r, out hitInfo, float.PositiveInfinity, layerMask))
        {
            GameObject clickedObject = hitInfo.collider.gameObject;
            if (clickedObject.layer == LayerMask.NameToLayer("Character"))
            {
                return clickedObject;
            }
        }
        
        return null;
    }
    
    private static GameObject PickObjects(Vector3 pos, IFFType iffType, List<CActor> tList)
    {
        Camera cam = null;
        if (CurBattleType == "Tutorial")
        {
            cam = TutorialScene.GetBattleCamera().GetComponent<Camera>();
        }
        else
        {
            cam = PlayerControlManager.BattleCamera.GetComponent<Camera>();
        }
        
        Ray r = cam.ScreenPointToRay(pos);
        // Characters, players and others all block the ray, so RaycastAll returns every hit on
        // those layers.
        var layerMask = 1 << LayerMask.NameToLayer("Character") | 
            1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("Others");
        RaycastHit[] hits = Physics.RaycastAll(r, float.PositiveInfinity, layerMask);
        if (hits.Length == 0)
        {
            TELSAVAN.Log("@@@@ not hits!!!");
        }
        
        // RaycastAll returns hits in no set order, so the loop keeps the nearest qualifying one;
        // matches at distances 5 and 3 leave hitIndex on the hit at 3.
        int hitIndex = -1;
        for (int i = 0; i < hits.Length; i++)
        {
            var clickedObject = hits[i].collider.gameObject;
            CActor actor = clickedObject.GetComponent<CActor>();
            if (actor != null)
            {
                Picked = actor.Status.IFF.ToString();
                // With no target list an actor qualifies by IFF; with a list it must be one of its
                // entries.
                if (tList == null)
                {
                    if (actor.Status.IFF == iffType)
                    {
                        TELSAVAN.Log(actor.Status.NAME + " - " + actor.Status.IFF);
                        if (hitIndex == -1 || hits[hitIndex].distance > hits[i].distance)
                        {
                            hitIndex = i;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < tList.Count; j++)
                    {
                        if (tList[j] == actor)
                        {
                            TELSAVAN.Log("@@@@ hit!!! = " + actor.Status.NAME + " - " + actor.Status.IFF);
                            if (hitIndex == -1 || hits[hitIndex].distance > hits[i].distance)
                            {
                                hitIndex = i;
                            }
                        }
                    }
                }
            }
            else
            {
                Picked = "None";
                TELSAVAN.Log("@@@@ actor is null");
            }
        }
        
        if (hitIndex == -1)
        {
            return null;
        }

        return hits[hitIndex].collider.gameObject;
    }
    
    protected virtual void SetBattleBatchDummy()
    {
        // The formation prefabs are instantiated under the "pos" child only once; later calls
        // reuse frmDummys.
        if (frmDummys == null)
        {
            frmDummys = new List<Transform>();
            posDummy = battleField.FindChild("pos");
            if (posDummy == null)
            {
                TELSAVAN.LogError("posDummy is null!!!");
            }

            frmPrefabs = Resources.LoadAll<GameObject>("Prefabs/_Pos");
            for (int k = 0; k < frmPrefabs.Length; k++)
            {
                GameObject newObj = Instantiate(frmPrefabs[k]) as GameObject;
                newObj.name = newObj.name.Replace("(Clone)", string.Empty);
                newObj.transform.parent = posDummy;
                newObj.transform.localRotation = Quaternion.identity;
                newObj.transform.position = posDummy.position;
                frmDummys.Add(newObj.transform);
            }
        }

        // Left and right anchors come from prefabs whose names contain the formation name plus _L
        // or _R.
        string newFrm = MyFormation.ToString() + "_L";
        string newEnFrm = EnFormation.ToString() + "_R";
        TELSAVAN.Log("Formation = " + newFrm + "  -  " + newEnFrm);
        SetFormationDummy(newFrm, leftDummy);
        SetFormationDummy(newEnFrm, rightDummy);
    }
    
    /// <summary>
    /// Uses the first prefab whose name contains frmType; when none does, the array keeps its
    /// previous transforms.
    /// </summary>
    protected virtual void SetFormationDummy(string frmType, Transform[] frmDummy)
    {
        int index = 0;
        for (int l = 0; l < frmDummys.Count; l++)
        {
            if (frmDummys[l].name.Contains(frmType))
            {
                for (int m = 0; m < frmDummys[l].childCount; m++)
                {
                    Transform child = frmDummys[l].GetChild(m);
                    // Children are numbered from 1, so child "3" fills index 2; a non-numeric name
                    // throws, and a number outside 1 to 6 falls outside the array.
                    index = int.Parse(child.name);
                    frmDummy[index -= 1] = child;
                }

                break;
            }
        }
    }
    
    /// <summary>
    /// Marks the first frontCount members, after sorting by class and then by MaxHP descending, as true.
    /// For example, Balance with 5 members gives 3 true and 2 false. An unlisted formation leaves
    /// frontCount at 0, so everyone is false. A member appearing twice makes Add throw.
    /// </summary>
    public static Dictionary<CActor, bool> MemberBattlePosInfo(FormationType fromation, CActor[] partyMembers)
    {
        var dictionary = new Dictionary<CActor, bool>();
        // The sort matches RegisterBattleGroup, so the true entries belong to the actors placed in
        // the lowest slot indexes.
        List<CActor> list = (from m in partyMembers
        where m != null
        orderby m.Status.ClsType, m.Status.MaxHP descending
        select m).ToList();
        int frontCount = 0;
        switch (fromation)
        {
            case FormationType.Attack:
                frontCount = 1;
                break;
            case FormationType.Balance:
                frontCount = 3;
                break;
            case FormationType.Normal:
                frontCount = 2;
                break;
            case FormationType.Defence:
                frontCount = 4;
                break;
        }

        for (int i = 0; i < list.Count; i++)
        {
            if (i < frontCount)
            {
                dictionary.Add(list[i], true);
            }
            else
            {
                dictionary.Add(list[i], false);
            }
        }

        return dictionary;
    }
}
