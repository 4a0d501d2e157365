/*
 * Holds the local player's hero, the active party group and the player's counters, and turns
 * server JSON into profiles, items, monsters and clear records. JsonToCharInfo reads the profile,
 * sets the counters through their setters and resets the friend, ally monster and inventory lists.
 * JsonToCharData then refills the inventory, monsters, party groups and stage and labyrinth
 * records, and CreatePlayer builds the hero from the parsed UserDefault and starts the stamina
 * refresh. Party operations all act on the shared static partyGroup. The countdowns (stamina,
 * skill point, roulette, tomorrow reward) listen for the "SecTimer" event, which OneSecTimer
 * raises every second and OnApplicationPause raises once with the seconds spent paused.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Almost every member is static; the singleton instance supplies what needs a MonoBehaviour:
/// running the OneSecTimer and ConfuseMemHack coroutines, receiving OnApplicationPause, and acting
/// as the parent transform of the player object in Prepare and CreatePlayer.
/// </summary>
public class PlayerHeros : MonoSingleton<PlayerHeros>
{
    /// <summary>
    /// Both Prepare and CreatePlayer build this by joining GameSetting.ApkBuildDate and
    /// ApkBuildNumber with no separator; CreatePlayer also appends "_" and the stored bundle build
    /// number before passing it to analytics.
    /// </summary>
    public static string BuildVersion { get; private set; }

    /// <summary>
    /// CreatePlayer destroys the old hero's game object before replacing this, while Prepare fills
    /// it only when it is still null.
    /// </summary>
    private static CHero mPlayer;
    public static CHero Player { get { return mPlayer; } }
	
    /// <summary>
    /// The party every member operation works on: slot reads and writes, activation, dungeon and
    /// battle hooks. Most of those return early when it is null, but DelFriend, CheckFriendHP,
    /// PotionRecovery and IsAllMemberFullHP index it directly. JsonToCharInfo, Prepare and
    /// ChangePartyGroup reassign it.
    /// </summary>
    public static PartyGroup partyGroup = null;
    /// <summary>
    /// Filled only by RefreshAllMemberList; nothing else here keeps it in step with the friend or
    /// ally monster lists, so GetMemberFromAll sees whatever the last rebuild collected.
    /// </summary>
    public static List<CActor> AllMemberList = new List<CActor>();

    /// <summary>
    /// Yields null when no party group is set, so GetMemberIndex and PlayMembersTutorialReset,
    /// which index the result directly, need partyGroup assigned first.
    /// </summary>
    public static CActor[] PlayMember
    {
        get
        {
            if ( partyGroup != null )
                return (partyGroup.Members);

            return (null);
        }
    }    

    /// <summary>
    /// Matches by reference, unlike GetIndex, which matches by CHARID; returns -1 when the actor
    /// sits in no slot.
    /// </summary>
    public static int GetMemberIndex( CActor actor )
    {
        for( int i = 0; i < PlayMember.Length; i ++ )
        {
            if ( actor == PlayMember[i] )
                return (i);
        }

        return (-1);
    }

    /// <summary>
    /// Rebuilds the list in a fixed order: the player at index 0, then each friend actor, then the
    /// actor of each ally monster. Clearing first keeps repeated calls from piling up duplicates.
    /// </summary>
    public static void RefreshAllMemberList()
    {
        PlayerHeros.AllMemberList.Clear();
        AllMemberList.Add( PlayerHeros.Player );

        foreach ( CActor actor in PlayerFriends.FriendList )
        {
            PlayerHeros.AllMemberList.Add( actor );
        }

        foreach ( AllyMonster monster in PlayerAllyMonList.AllyMonList )
        {
            PlayerHeros.AllMemberList.Add( monster.Actor );
        }
    }

    /// <summary>
    /// Linear scan by CHARID in list order, so the first match wins: the player before friends,
    /// friends before ally monsters. Returns null when no entry matches.
    /// </summary>
    public static CActor GetMemberFromAll( string char_id )
    {
        for ( int i = 0; i < PlayerHeros.AllMemberList.Count; ++i )
        {
            if ( PlayerHeros.AllMemberList[i].Status.CHARID == char_id )
                return ( PlayerHeros.AllMemberList[i] );
        }

        return ( null );
    }

    /// <summary>
    /// Deactivates and empties every slot holding someone other than the player; the player's slot
    /// and empty slots are left as they are.
    /// </summary>
    public static void PlayMembersTutorialReset()
    {
        CActor[] members = null;
        members = PlayMember;

        for ( int i = 0; i < members.Length; i++ )
        {
            if ( members[i] != null && members[i] != Player )
            {
                members[i].SetActive(false);
                members[i] = null;
            }
        }
    }

    /// <summary>
    /// Reads come straight from the ACInt field. The setter stores the value and then pushes it
    /// into the UserProperty and PopPartyManager components when either is found from the UI root;
    /// if neither exists, only the stored value changes.
    /// </summary>
    public static int Crystal
    {
        get
        {
            return _Crystal.value;
        }
        set
        {
            _Crystal.value = value;
            
            UserProperty userProp = UI_Utill.GetComponentFromRoot<UserProperty>( false );
            if ( userProp != null )
                userProp.SetCrystal( _Crystal.value );

            PopPartyManager partyMgr = UI_Utill.GetComponentFromRoot<PopPartyManager>( false );
            if ( partyMgr != null )
                partyMgr.Unit_Crystal.Value = _Crystal.value.ToString();
        }
    }
    /// <summary>
    /// The private ACInt fields are also written directly by ConfuseMemHack, which skips the public
    /// setters and so does not refresh any UI.
    /// </summary>
    private static ACInt _Crystal;

    public static int Gold
    {
        get
        {
            return _Gold.value;
        }
        set
        {
            _Gold.value = value;

            UserProperty userProp = UI_Utill.GetComponentFromRoot<UserProperty>( false );
            if ( userProp != null )
                userProp.SetGold( _Gold.value );

            PopPartyManager partyMgr = UI_Utill.GetComponentFromRoot<PopPartyManager>( false );
            if ( partyMgr != null )
                partyMgr.Unit_Gold.Value = _Gold.value.ToString();
        }
    }
    private static ACInt _Gold;

    /// <summary>
    /// Only UserProperty is refreshed here, and it receives the player's current level together
    /// with the exp. That means Player has to exist whenever a UserProperty is on the UI root and
    /// EXP is assigned.
    /// </summary>
    public static int EXP
    {
        get
        {
            return _Exp.value;
        }
        set
        {
            _Exp.value = value;

            UserProperty userProp = UI_Utill.GetComponentFromRoot<UserProperty>( false );
            if ( userProp != null )
                userProp.SetLevelExp( Player.Status.LV, _Exp.value );
        }
    }
    private static ACInt _Exp;

    /// <summary>
    /// CollectEXP, CollectLevel, MaxSkillPoint, SkillPoint, GuildCoin, RouletteCoin,
    /// RouletteProgTime and GuildPoint only store into their ACInt; no UI component hears about
    /// their changes.
    /// </summary>
    public static int CollectEXP
    {
        get
        {
            return _CollectExp.value;
        }
        set
        {
            _CollectExp.value = value;
        }
    }
    private static ACInt _CollectExp;

    public static int CollectLevel
    {
        get
        {
            return _CollectLevel.value;
        }
        set
        {
            _CollectLevel.value = value;
        }
    }
    private static ACInt _CollectLevel;

    /// <summary>
    /// Plain int, not ACInt; JsonToCharInfo fills it from the "guild_force_exit" field.
    /// </summary>
    public static int GuildRequest
    {
        get
        {
            return _GuildRequest;
        }
        set
        {
            _GuildRequest = value;
        }
    }
    private static int _GuildRequest;

    public static int GuildMaxRequest
    {
        get
        {
            return _GuildMaxRequest;
        }
        set
        {
            _GuildMaxRequest = value;
        }
    }
    private static int _GuildMaxRequest;

    /// <summary>
    /// Within this class it is only read, by the final log line of JsonToCharInfo.
    /// </summary>
    public static int _newNotification = 0;

    /// <summary>
    /// Set by JsonToCharInfo from "d_day" only when that field is present; otherwise the previous
    /// value, starting at 0, stays.
    /// </summary>
    public static int _d_day = 0;

    /// <summary>
    /// Same pattern as Crystal, but only UserProperty is refreshed.
    /// </summary>
    public static int FarmPoint
    {
        get
        {
            return _FarmPoint.value;
        }
        set
        {
            _FarmPoint.value = value;

            UserProperty userProp = UI_Utill.GetComponentFromRoot<UserProperty>( false );
            if ( userProp != null )
                userProp.FarmPoint( _FarmPoint.value );
        }
    }
    private static ACInt _FarmPoint;

    public static int MaxSkillPoint
    {
        get
        {
            return _MaxSkillPoint.value;
        }
        set
        {
            _MaxSkillPoint.value = value;
        }
    }
    private static ACInt _MaxSkillPoint;

    public static int SkillPoint
    {
        get
        {
            return _SkillPoint.value;
        }
        set
        {
            _SkillPoint.value = value;
            
        }
    }
    private static ACInt _SkillPoint;

    /// <summary>
    /// A plain int that UpdateStaminaTimer fills from "skill_point_prog_time" and lowers by the
    /// elapsed seconds on every SecTimer event, clamping at 0.
    /// </summary>
    public static int SkillPointProgTime { get; set; }

    public static int FriendshipPoint
    {
        get
        {
            return _FriendshipPoint.value;
        }
        set
        {
            _FriendshipPoint.value = value;

            UserProperty userProp = UI_Utill.GetComponentFromRoot<UserProperty>( false );
            if ( userProp != null )
                userProp.FriendshipPoint( _FriendshipPoint.value );
        }
    }
    private static ACInt _FriendshipPoint;

    /// <summary>
    /// The three numbers are joined with underscores to form the stored id, so (3, 7, 1) is looked
    /// up as "3_7_1". A stage counts as cleared exactly when StageClearList has an entry with that
    /// id.
    /// </summary>
    public static bool IsStageClear( int group, int stage, int grade )
    {
        return ( IsStageClear( string.Format( "{0}_{1}_{2}", group, stage, grade ) ) );
    }
    
    public static bool IsStageClear( string stage )
    {
        StageClearInfo target = GetStageClearInfo( stage );
        return ( target != null );
    }

    public static StageClearInfo GetStageClearInfo( int group, int stage, int grade )
    {
        return ( GetStageClearInfo( string.Format( "{0}_{1}_{2}", group, stage, grade ) ) );
    }

    /// <summary>
    /// Linear search returning the first entry with a matching StageId; null when there is none,
    /// which is also how IsStageClear reports an uncleared stage.
    /// </summary>
    public static StageClearInfo GetStageClearInfo(string stage)
    {
        foreach (StageClearInfo data in StageClearList)
        {
            if (data.StageId == stage)
                return data;
        }

        return null;
    }

    public static bool IsLabyrinthClear(string stage)
    {
        LabyrinthClearInfo target = GetLabyrinthClearInfo(stage);
        return (target != null);
    }

    /// <summary>
    /// LabyrinthClearList ids are the decimal strings of the server's numeric ids (see
    /// JsonToCharData), so the argument must be in that form, for example "12".
    /// </summary>
    public static LabyrinthClearInfo GetLabyrinthClearInfo(string stage)
    {
        foreach ( LabyrinthClearInfo data in LabyrinthClearList )
        {
            if ( data.id == stage )
                return data;
        }

        return null;
    }

    /// <summary>
    /// Finds the furthest cleared stage of one grade; with group -1 it searches across all groups,
    /// otherwise only the given group. Entries are split by UI_Utill.getStageNums, and indexes 0, 1
    /// and 2 are read as group, stage and grade. Example with grade 1, group -1 and ids "1_5_1",
    /// "2_3_1", "2_8_1", "3_2_2": the first entry raises nStage to 5; "2_3_1" moves to group 2 with
    /// stage 3; "2_8_1" raises it to 8; "3_2_2" is skipped for its grade. The result is {2, 8, 1}.
    /// </summary>
    public static int[] getLastStageNums(int grade, int group = -1)
    {
        // Both start at 1, so a cleared stage only takes over when its group or stage number is
        // larger than these starting values.
        int nGroup = 1;
        int nStage = 1;
        int[] stageNums;
        foreach ( StageClearInfo data in StageClearList )
        {
            stageNums = UI_Utill.getStageNums( data.StageId );

            // Entries of other grades never affect the result.
            if ( stageNums[2] != grade )
                continue;


            // 해당 그룹이 -1이 아닐때 해당 그룹의 마지막 스테이지를 클리어한 것을 찾는 것이므로  
            // stagenNums[0]이 group과 같은 지 판단해서 같다면 stageNums[1]을 대입한다. 
            if( -1 != group  )
            {                
                if( stageNums[0] != group )
                    continue;

                nGroup = group;

                if(nStage < stageNums[1])
                    nStage = stageNums[1];
            }       
            else //해당 그룹이 -1이면 가장 마지막 그룹의 가장 마지막 스테이지를 클리어한 것을 찾는 것이므로 그룹비교의 의미가 없음. 
            {
                // Moving to a higher group resets the stage to that entry's stage even if it is
                // smaller, since any stage in a later group is further on; within the same group
                // only a larger stage replaces the current one.
                if ( nGroup < stageNums[0] )
                {
                    nGroup = stageNums[0];
                    nStage = stageNums[1];
                }
                else if ( nGroup == stageNums[0] && nStage < stageNums[1] )
                    nStage = stageNums[1];
            }
        }
        
        // Layout is {group, stage, grade}. When nothing matched, this is {1, 1, grade} for group
        // -1 or {group, 1, grade} otherwise, the same as a record of stage 1 being cleared.
        int[] stageInfo = new int[3];

        if ( -1 != group )
            stageInfo[0] = group;
        else
            stageInfo[0] = nGroup;

        stageInfo[1] = nStage;
        stageInfo[2] = grade;

        return stageInfo;
    }

    /// <summary>
    /// Set from "labyrinth_clear" by JsonToCharInfo.
    /// </summary>
    public static int LabyrinthClear { get; set; }

    /// <summary>
    /// JsonToCharInfo sets MaxPotion equal to the loaded CurPotion, so right after a load both are
    /// the same.
    /// </summary>
    public static int MaxPotion { get; set; }
    public static int CurPotion { get; set; }
    /// <summary>
    /// For example CurPotion 3 and MaxPotion 5 give "3/5"; every *Page property here uses this
    /// current/max format.
    /// </summary>
    public static string CurPotionPage
    {
        get
        {
            return ( string.Format( "{0}/{1}", CurPotion, MaxPotion ) );
        }
    }

    /// <summary>
    /// A plain property, while CurStamina sits in an ACInt. JsonToCharInfo and Prepare set it, the
    /// latter from the level table.
    /// </summary>
    public static int MaxStamina { get; set; }
    public static int CurStamina
    {
        get
        {
            return _StaminaPoint.value;
        }
        set
        {
            _StaminaPoint.value = value;
        }
    }
    /// <summary>
    /// Seconds until the next stamina refresh. UpdateStaminaTimer reads it from "stamina_prog_time"
    /// with .f, which is why it is a float, and lowers it by whole seconds on each SecTimer event.
    /// </summary>
    public static float NextStaminaTime { get; set; }
    public static string CurStaminaPage
    {
        get
        {
            return ( string.Format( "{0}/{1}", CurStamina, MaxStamina ) );
        }
    }
    private static ACInt _StaminaPoint;

    /// <summary>
    /// The formation lives in partyGroup as a string. The getter converts it through ArenaManager
    /// and the setter stores the enum's name, so both need partyGroup to be set.
    /// </summary>
    public static FormationType Formation
    {
        get
        {
            return ( ArenaManager.ConvertStringToFormationType( partyGroup.Formation ) );
        }
        set
        {
            partyGroup.Formation = value.ToString();
        }
    }

    public static int GuildCoin
    {
        get
        {
            return _GuildCoin.value;
        }
        set
        {
            _GuildCoin.value = value;
        }
    }
    private static ACInt _GuildCoin;

    public static int RouletteCoin
    {
        get
        {
            return _RouletteCoin.value;
        }
        set
        {
            _RouletteCoin.value = value;
        }
    }
    private static ACInt _RouletteCoin;

    public static int RouletteProgTime
    {
        get
        {
            return _RouletteProgTime.value;
        }
        set
        {
            _RouletteProgTime.value = value;
        }
    }
    private static ACInt _RouletteProgTime;

    public static int GuildPoint
    {
        get
        {
            return _GuildPoint.value;
        }
        set
        {
            _GuildPoint.value = value;
        }
    }
    private static ACInt _GuildPoint;

    /// <summary>
    /// The current counts below are read live from the friend, inventory and ally monster lists;
    /// only the maxima are stored here, filled by JsonToCharInfo.
    /// </summary>
    public static int MaxFriend { get; set; }
    public static int CurFriend
    {
        get
        {
            return ( PlayerFriends.FriendList.Count );
        }
    }
    public static string CurFriendPage
    {
        get
        {
            return ( string.Format( "{0}/{1}", CurFriend, MaxFriend ) );
        }
    }

    public static int MaxInvenItem { get; set; }
    public static int CurInvenItem
    {
        get
        {
            return ( PlayerInventory.InvenItemList.Count );
        }
    }
    public static string CurInvenPage
    {
        get
        {
            return ( string.Format( "{0}/{1}", CurInvenItem, MaxInvenItem ) );
        }
    }
    /// <summary>
    /// Uses a strict comparison: 100 items with a maximum of 100 is not an overflow, but 101 is.
    /// IsAllyMonOverflow follows the same rule.
    /// </summary>
    public static bool IsInvenOverflow
    {
        get
        {
            return ( CurInvenItem > MaxInvenItem );
        }
    }

    public static int MaxAllyMon { get; set; }
    public static int CurAllyMon
    {
        get
        {
            return ( PlayerAllyMonList.AllyMonList.Count );
        }
    }
    public static string CurAllyMonPage
    {
        get
        {
            return ( string.Format( "{0}/{1}", CurAllyMon, MaxAllyMon ) );
        }
    }

    /// <summary>
    /// Asks PlayerPartyManager on every read rather than returning the static partyGroup field.
    /// </summary>
    public static PartyGroup CurPartyGroup
    {
        get
        {
            return ( PlayerPartyManager.GetPartyGroup() );
        }
    }
    /// <summary>
    /// Shows PlayerPartyManager's current party number over its maximum group count, in the same
    /// "x/y" format.
    /// </summary>
    public static string CurPartyPage
    {
        get
        {
            return ( string.Format( "{0}/{1}", PlayerPartyManager.CurParty, PlayerPartyManager.MaxPartyGroup ) );
        }
    }
    public static bool IsAllyMonOverflow
    {
        get
        {
            return ( CurAllyMon > MaxAllyMon );
        }
    }

    /// <summary>
    /// Created by Initialize as "Adventure_hero" and kept across scene loads.
    /// </summary>
    public GameObject adventure;

    /// <summary>
    /// Remaining seconds for the countdown started by setTomowrrowRewardCount; each tick lowers it
    /// and clamps it at 0.
    /// </summary>
    private static int _currentTomorrowRewardSec = 0;

    /// <summary>
    /// The list does not check for duplicates; an actor added twice stays until it is removed
    /// twice, since List.Remove drops only the first occurrence.
    /// </summary>
    public static void AddCreated( CActor actor )
    {
        _currentCreateActor.Add( actor );
    }

    public static void RemoveCreated( CActor actor )
    {
        _currentCreateActor.Remove( actor );
    }

    /// <summary>
    /// Linear scan returning the first registered actor whose CHARID matches; null when none does.
    /// </summary>
    public static CActor FindCreated( string id )
    {
        for ( int i = 0; i < _currentCreateActor.Count; ++i )
        {
            if ( _currentCreateActor[i].Status.CHARID == id )
                return ( _currentCreateActor[i] );
        }

        return ( null );
    }

    /// <summary>
    /// Fetches another character's data from the server, builds an actor for it and hands that
    /// actor to OnCreate when the reply arrives. OnCreate runs only on a zero rcode: with the built
    /// actor, or with null when the reply carries no entries. On any other rcode it is never
    /// called.
    /// </summary>
    public static void CreateHeroFromServer( string char_id, System.Action<CActor> OnCreate )
	{
        // The request body has the shape {"data":["<char_id>"]}: one object whose "data" array
        // holds the requested id.
        JSONObject jsonArr = new JSONObject( JSONObject.Type.ARRAY );

        JSONObject jsonObj = new JSONObject( JSONObject.Type.OBJECT );
        jsonObj.AddField( "data", jsonArr );
        
        jsonArr.Add( char_id );

        // The request is sent under the local player's CHARID, so Player must exist before this is
        // called.
        ClientNet.webServer.REQ_OtherCharInfo( PlayerHeros.Player.Status.CHARID, "for_userIcon", jsonObj.ToString(), 
        ( int rcode, JSONObject data ) =>
        {
            TELSAVAN.Log( "in OthercharInfo: " + rcode );

            if ( rcode == 0 )
            {
                UserDefault userDefault = null;
                List<UserDefault> listUD = new List<UserDefault>();

                string type = data["type"].str;

                foreach ( var item in data["info"].list )
                {
                    userDefault = PlayerHeros.JsonToUserDefault( item );
                    listUD.Add( userDefault );
                }

                // Only the first parsed entry becomes an actor; any others are parsed and dropped.
                if ( listUD.Count > 0 )
                {
                    CActor actor = LobbyManager.CreatePlayer( listUD[0] );
                    // The new actor is registered with TemporaryPlayerMgr under "defaultTemporary"
                    // before OnCreate sees it.
                    TemporaryPlayerMgr.AddTmpPlayer( actor, "defaultTemporary" );

                    OnCreate( actor );
                }
                else
                {
                    OnCreate( null );
                }
            }
        });
	}

    /// <summary>
    /// Singleton setup: creates the persistent adventure object, empties the render texture slots
    /// and starts the ConfuseMemHack loop, which then runs for the life of the instance.
    /// </summary>
    protected override void Initialize()
    {
        adventure = new GameObject( "Adventure_hero" );
        GameObject.DontDestroyOnLoad( adventure );

        for ( int i = 0; i < pTexture.Length; ++i )
        {
            pTexture[i] = null;
        }
        
        StartCoroutine( ConfuseMemHack() );
    }

    /// <summary>
    /// Six slots: GetRenderTexture exposes indexes 0 to 4, and the profile shots use slots 0 to 3.
    /// </summary>
    static RenderTexture[] pTexture = new RenderTexture[6];

    public static Vector3 LastLobbyPosition = Vector3.zero;

    /// <summary>
    /// JsonToCharData clears and rebuilds this list, and the lookup methods above search it; the
    /// same goes for LabyrinthClearList.
    /// </summary>
    public static List<StageClearInfo> StageClearList = new List<StageClearInfo>();

    public static List<LabyrinthClearInfo> LabyrinthClearList = new List<LabyrinthClearInfo>();

    /// <summary>
    /// Registry behind AddCreated, RemoveCreated and FindCreated.
    /// </summary>
    public static List<CActor> _currentCreateActor = new List<CActor>();

    /// <summary>
    /// -1 means "not paused"; OnApplicationPause stores the pause moment here and resets it to -1
    /// after dispatching the catch-up tick.
    /// </summary>
    float _sleepTime = -1;

    void Update()
    {
    }

    /// <summary>
    /// Fetches stamina and skill point values from the server, then counts both timers down locally
    /// on SecTimer events. When a timer runs out while its pool is below the maximum, the listener
    /// removes itself and calls this method again, so the server is asked for fresh values. The
    /// reply then registers a new listener.
    /// </summary>
    public void UpdateStaminaTimer()
    {
        ClientNet.webServer.REQ_UserCharStamina( new System.Action<int, JSONObject>( ( int rcode, JSONObject data ) =>
        {
            // On a nonzero rcode nothing is updated and no listener is added, so local countdowns
            // stop until something calls this again.
            if ( rcode == 0 )
            {                
                NextStaminaTime = data["stamina_prog_time"].f;
                CurStamina = ( int )data["stamina"].n;
                SkillPoint = ( int )data["skill_point"].n;
                SkillPointProgTime = ( int )data["skill_point_prog_time"].n;

				// Makes sure OneSecTimer runs; startSecTimer ignores repeat calls, so calling it
				// on every refresh is harmless.
				startSecTimer();

				EventManager.addEventListener("SecTimer", (ZEvent e) => {
                    int nSec = (int)e._data;

                    // Each event carries the seconds elapsed: 1 from OneSecTimer, or the paused
                    // span from OnApplicationPause. For example, 4.5 seconds left and a 7-second
                    // catch-up tick give -2.5, which is clamped to 0.
                    NextStaminaTime -= nSec;
                    if (NextStaminaTime < 0)
                    {
                        NextStaminaTime = 0;

                        // With the pool already at or above MaxStamina the timer simply stays at 0
                        // and the listener keeps running, without asking the server.
                        if (MaxStamina > CurStamina)
                        {
                            // The listener is removed before re-requesting because the reply
                            // registers a new one; leaving this one would make both count down on
                            // each tick.
                            EventManager.removeEventListener(e);
                            UpdateStaminaTimer();
                            // Returning here keeps the skill point branch below from sending a
                            // second request in the same tick.
                            return;
                        }

                    }

                    // Same rule as stamina: reaching 0 while SkillPoint is under MaxSkillPoint
                    // removes the listener and requests fresh values.
                    SkillPointProgTime -= nSec;
                    if (SkillPointProgTime < 0)
                    {
                        SkillPointProgTime = 0;

                        if (MaxSkillPoint > SkillPoint)
                        {
                            EventManager.removeEventListener(e);
                            UpdateStaminaTimer();
                        }

                    }
                });
            }
        }));
    }

    /// <summary>
    /// Endless loop: every interval it calls Renew on the Status and Stat of each party member and
    /// writes eight ACInt fields back to themselves. The interval is 1 second while the loaded
    /// scene name contains "Dungeon", else 5 seconds.
    /// </summary>
    IEnumerator ConfuseMemHack()
    {
        float rnTime = 5f;
        while ( true )
        {
            yield return (new WaitForSeconds( rnTime ));
            // PlayMember is null before any party group is set, so the renewal is skipped until
            // then.
            if ( PlayMember != null )
            {
                for ( int i = 0; i < PlayMember.Length; ++i )
                {
                    if ( PlayMember[i] != null && PlayMember[i].Status != null )
                        PlayMember[i].Status.Renew();

                    if ( PlayMember[i] != null && PlayMember[i].Stat != null )
                        PlayMember[i].Stat.Renew();
                }
            }

            // Each assignment runs the ACInt value setter again with the value it already holds.
            // It uses the private fields, so the UI updates in the public setters do not run. Only
            // these eight fields are covered here.
            _Crystal.value = _Crystal.value;
            _Gold.value = _Gold.value;
            _Exp.value = _Exp.value;
            _FarmPoint.value = _FarmPoint.value;
            _FriendshipPoint.value = _FriendshipPoint.value;
            _StaminaPoint.value = _StaminaPoint.value;
            _CollectLevel.value = _CollectLevel.value;
            _CollectExp.value = _CollectExp.value;
            
			// The new interval takes effect on the next wait, so after a scene change the old
			// interval still applies once.
			if ( Application.loadedLevelName.Contains( "Dungeon" ) )
			{
                rnTime = 1.0f;
			}
            else
            {
                rnTime = 5f;
            }
        }
    }

    /// <summary>
    /// Parses the logged-in player's own profile, fills the static counters and resets the friend,
    /// ally monster and inventory lists, then returns the UserDefault used to build the hero. It
    /// also requests friend data, which arrives later through On_FriendCharInfo. Fields read
    /// without a HasField check are expected in every reply.
    /// </summary>
    public static UserDefault JsonToCharInfo(JSONObject char_info)
    {
        // The three list singletons are created first because later steps call
        // PlayerFriends.InitList, PlayerAllyMonList.InitList and PlayerInventory.Clear.
        MonoSingleton<PlayerAllyMonList>.CreateSingleton(string.Empty);

        MonoSingleton<PlayerFriends>.CreateSingleton(string.Empty);

        MonoSingleton<PlayerInventory>.CreateSingleton(string.Empty);

        TELSAVAN.LogWarning("char_info = " + char_info.ToString() );
        UserDefault userDefault = new UserDefault();

        userDefault.CharId = char_info["char_id"].str;
        
        // An empty or missing nick name is shown as "???".
        userDefault.Name = char_info["nick_name"].str;
        if( string.IsNullOrEmpty(userDefault.Name) )
            userDefault.Name = "???";

        userDefault.Id = char_info["char_class"].str;
        userDefault.Class = char_info["class"].str;
        userDefault.Grade = ( int )char_info["grade"].n;
        userDefault.Lv = ( int )char_info["level"].n;
        userDefault.Crystal = ( int )char_info["crystal"].n;
        userDefault.Exp = ( int )char_info["exp"].n;
        userDefault.Gold = ( int )char_info["gold"].n;
        userDefault.FriendshipPoint = ( int )char_info["friend_point"].n;
        userDefault.Gender = char_info["gender"].str;
        userDefault.FaceType = char_info["face_type"].str;
        userDefault.HairStyle = char_info["hair_style"].str;
        userDefault.HairColor = char_info["hair_color"].str;
		userDefault.ArmorId = char_info["armor_id"].str;
		userDefault.WeaponId = char_info["weapon_id"].str;
		userDefault.EarringId = char_info["earring_id"].str;
		userDefault.NecklaceId = char_info["necklace_id"].str;
		userDefault.BraceletId = char_info["bracelet_id"].str;
		userDefault.RingId = char_info["ring_id"].str;
		userDefault.CostumeId = char_info["costume_body_id"].str;

        // Optional fields: when one is absent, the UserDefault keeps its own default for it.
        if ( char_info.HasField( "head_view" ) )
        {
            userDefault.HelmetView = char_info["head_view"].b;
        }

        if ( char_info.HasField( "last_time" ) )
        {
            userDefault.LastConnectSec = ( int )char_info["last_time"].n;
        }

        // "friend_point" feeds two values: FriendshipPoint above, read without a check, and
        // FriendPoint here, only when the field exists.
        if ( char_info.HasField( "friend_point" ) )
        {
            userDefault.FriendPoint = ( int )char_info["friend_point"].n;
        }

        if ( char_info.HasField( "last_stage_time" ) )
        {
            userDefault.LastStageSec = ( int )char_info["last_stage_time"].n;
        }

        if ( char_info.HasField( "guild_name" ) )
        {
            userDefault.GuildName = char_info["guild_name"].str;
        }

        userDefault.ATK = ( int )char_info["attack"].n;
        userDefault.DEF = ( int )char_info["defence"].n;
        userDefault.HP = ( int )char_info["hp"].n;
        userDefault.EVADE = ( int )char_info["evade"].n;
        userDefault.CRI = ( int )char_info["cri"].n;
        userDefault.CRIDG = ( int )char_info["cri_dmg"].n;        
        userDefault.BattlePoint = ( int )char_info["battle_point"].n;
        // When a leader skill is present, Attr is set to empty; without it only an error is logged
        // and both fields stay at their defaults.
        if ( char_info.HasField( "leader_skill" ) )
        {
            userDefault.LeaderSkillId = char_info["leader_skill"].str;
            userDefault.Attr = string.Empty;
        }
        else
        {
            TELSAVAN.LogError("none leader_skill field!!!");
        }

        TutorialManager.SetData( ( int ) char_info["tutorial"].n, ( int ) char_info["tutorial_clear"].n );

        // Assigned through the public setters, so any UserProperty or PopPartyManager on the UI
        // root shows the new values at once.
        Crystal = userDefault.Crystal;
        Gold    = userDefault.Gold;
        EXP     = userDefault.Exp;
        FriendshipPoint = userDefault.FriendshipPoint;

        if ( char_info.HasField( "roulette_coin" ) )
        {
            RouletteCoin = (int)char_info["roulette_coin"].n;
        }

        // setRouletteProgTime also registers a SecTimer listener; it only counts down once
        // OneSecTimer has been started by startSecTimer.
        if ( char_info.HasField( "roulette_prog_time" ) )
        {
            RouletteProgTime = (int)char_info["roulette_prog_time"].n;

            setRouletteProgTime( RouletteProgTime );
        }

        // MaxPotion is set equal to the current count, so after a load the potion page always
        // reads full, for example "4/4".
        CurPotion = ( int )char_info["potion"].n;
        MaxPotion = CurPotion;

        if ( char_info.HasField( "skill_point" ) )
        {
            SkillPoint = ( int )char_info["skill_point"].n;
        }

        if ( char_info.HasField( "skill_point_max" ) )
        {
            MaxSkillPoint = ( int )char_info["skill_point_max"].n;
        }

        if ( char_info.HasField( "d_day" ) )
        {
            _d_day = ( int )char_info["d_day"].n;
        }

        // These fields are read without a check, so the reply must carry them.
        MaxStamina = ( int )char_info["max_stamina"].n;
        CurStamina = ( int )char_info["stamina"].n;
        MaxFriend = ( int )char_info["max_friend"].n;
        MaxInvenItem = ( int )char_info["max_inven"].n;
        MaxAllyMon = ( int )char_info["max_ally"].n;

        GuildRequest = ( int )char_info["guild_force_exit"].n;

        LabyrinthClear = ( int )char_info["labyrinth_clear"].n;

        JSONObject jsonSkillArr = char_info["skill_list"];
        foreach ( JSONObject jsonSkillData in jsonSkillArr.list )
        {
            SkillInfo skillInfo = JsonToSkillInfo( jsonSkillData );
            // userDefault was created above and is never null here, so every parsed skill is
            // added.
            if ( userDefault != null )
                userDefault.SkillList.Add( skillInfo );
        }

        // Eight skills are expected; any other count is only logged, and the list is kept as
        // parsed.
        if ( userDefault.SkillList.Count != 8 )
            TELSAVAN.LogError( "SkillList Count = " + userDefault.SkillList.Count );

        // Rebuilds the default party groups, then makes the stage group current by overwriting
        // partyGroup.
        PlayerPartyManager.InitDefaultParty();
        partyGroup = PlayerPartyManager.GetPartyGroup( PlayerPartyManager.PGI_STAGE );

        // The friend list is reset before the request, so the later AddFriend calls in
        // On_FriendCharInfo fill an empty list.
        PlayerFriends.InitList();

        jsonSkillArr = char_info["friend_list"];
        string _friendList = PlayerFriends.ListToString( jsonSkillArr );
        // Friend data is requested only when the list has entries. It arrives asynchronously, so
        // friends are not present yet when this method returns.
        if ( jsonSkillArr.list.Count > 0 )
        {
            ClientNet.webServer.REQ_OtherCharInfo( userDefault.CharId, "on_friend", _friendList, On_FriendCharInfo );
        }

        // Ally monsters and inventory are emptied here, and JsonToCharData refills them, so
        // JsonToCharData has to run after this method.
        PlayerAllyMonList.InitList();

        PlayerInventory.Clear();

        TELSAVAN.Log("@@@@@ Crystal = " + Crystal);
        TELSAVAN.Log("@@@@@ Gold =  " + Gold);
        TELSAVAN.Log("@@@@@ FriendShipPoint =  " + FriendshipPoint );
        TELSAVAN.Log("@@@@@ Exp =  " + EXP);

        TELSAVAN.Log("@@@@@ CurPotion =  " + CurPotion);
        TELSAVAN.Log("@@@@@ MaxPotion =  " + MaxPotion);
        TELSAVAN.Log("@@@@@ CurStamina =  " + CurStamina);
        TELSAVAN.Log("@@@@@ MaxStamina =  " + MaxStamina);

        // jsonSkillArr was reassigned to friend_list above, so this logs the number of friend
        // entries from the server.
        TELSAVAN.Log("@@@@@ CurFriend : " + jsonSkillArr.list.Count );
        TELSAVAN.Log("@@@@@ MaxFriend =  " + MaxFriend );
        TELSAVAN.Log("@@@@@ MaxInvenItem =  " + MaxInvenItem );
        TELSAVAN.Log("@@@@@ MaxAllyMon =  " + MaxAllyMon );
        TELSAVAN.Log("@@@@@ LabyrinthClear =  " + LabyrinthClear );

        TELSAVAN.Log("@@@@@ Notification =  " + _newNotification );
        return ( userDefault );
    }

    /// <summary>
    /// Parses another character's profile (friends, CreateHeroFromServer). Unlike JsonToCharInfo it
    /// touches no static state: no counters, lists or party. Apart from the identity and appearance
    /// fields, everything is optional and keeps the UserDefault default when absent.
    /// </summary>
    public static UserDefault JsonToUserDefault( JSONObject char_info )
    {
        TELSAVAN.Log("CharInfo = " + char_info.ToString() );

        UserDefault userDefault = new UserDefault();

        userDefault.CharId = char_info["char_id"].str;        
        userDefault.Name = char_info["nick_name"].str;
        userDefault.Id = char_info["char_class"].str;
        userDefault.Class = char_info["class"].str;
        userDefault.Grade = (int)char_info["grade"].n;
        userDefault.Lv = (int)char_info["level"].n;
        userDefault.Gender = char_info["gender"].str;
        userDefault.FaceType = char_info["face_type"].str;
        userDefault.HairStyle = char_info["hair_style"].str;
        userDefault.HairColor = char_info["hair_color"].str;

        if ( char_info.HasField( "last_time" ) )
        {
            userDefault.LastConnectSec = ( int )char_info["last_time"].n;
        }

        if ( char_info.HasField( "friend_point" ) )
        {
            userDefault.FriendPoint = ( int )char_info["friend_point"].n;
        }

        if ( char_info.HasField( "last_stage_time" ) )
        {
            userDefault.LastStageSec = ( int )char_info["last_stage_time"].n;
        }

        if ( char_info.HasField( "guild_name" ) )
        {
            userDefault.GuildName = char_info["guild_name"].str;
        }

        if ( char_info.HasField( "costume_body_view" ) )
        {
            userDefault.CostumeId = char_info["costume_body_view"].str;
        }

        if (char_info.HasField("head_view"))
        {
            userDefault.HelmetView = char_info["head_view"].b;
        }

        // Equipment comes as full item objects, not ids; each is parsed, its Id copied to the
        // matching *Id field, and the item stored in Items under its slot name. Each key is added
        // at most once per call on the freshly created UserDefault.
        if(char_info.HasField("armor"))
        {
            ArmorItem item = JsonToArmorItem(char_info["armor"]);
            userDefault.ArmorId = item.Id;
            userDefault.Items.Add("armor", item);
        }

        if (char_info.HasField("weapon"))
        {
            WeaponItem item = JsonToWeaponItem(char_info["weapon"]);
            userDefault.WeaponId = item.Id;
            userDefault.Items.Add("weapon", item);
        }

        if(char_info.HasField("ring"))
        {
            AccessoryItem item = JsonToAccessoryItem(char_info["ring"]);
            userDefault.RingId = item.Id;
            userDefault.Items.Add("ring", item);
        }

        if (char_info.HasField("earring"))
        {
            AccessoryItem item = JsonToAccessoryItem(char_info["earring"]);
            userDefault.EarringId = item.Id;
            userDefault.Items.Add("earring", item);
        }

        if (char_info.HasField("necklace"))
        {
            AccessoryItem item = JsonToAccessoryItem(char_info["necklace"]);
            userDefault.NecklaceId = item.Id;
            userDefault.Items.Add("necklace", item);
        }

        if (char_info.HasField("bracelet"))
        {
            AccessoryItem item = JsonToAccessoryItem(char_info["bracelet"]);
            userDefault.BraceletId = item.Id;
            userDefault.Items.Add("bracelet", item);
        }

        if ( char_info.HasField( "attack" ) )
        {
            userDefault.ATK = ( int )char_info["attack"].n;
        }

        if ( char_info.HasField( "defence" ) )
        {
            userDefault.DEF = ( int )char_info["defence"].n;
        }

        if ( char_info.HasField( "hp" ) )
        {
            userDefault.HP = ( int )char_info["hp"].n;
        }

        if ( char_info.HasField( "evade" ) )
        {
            userDefault.EVADE = ( int )char_info["evade"].n;
        }

        if ( char_info.HasField( "cri" ) )
        {
            userDefault.CRI = ( int )char_info["cri"].n;
        }

        if ( char_info.HasField( "cri_dmg" ) )
        {
            userDefault.CRIDG = ( int )char_info["cri_dmg"].n;
        }

        if ( char_info.HasField( "battle_point" ) )
        {
            userDefault.BattlePoint = ( int )char_info["battle_point"].n;
        }

        if ( char_info.HasField( "labyrinth_clear" ) )
        {
            userDefault.LabyrinthClear = ( int )char_info["labyrinth_clear"].n;
        }

        // When "leader" is present, "leader_level" is read without a check, so the two must arrive
        // together.
        if ( char_info.HasField( "leader" ) )
        {
            userDefault.LeaderSkillId = char_info["leader"].str;
            userDefault.LeaderSkillLV = ( int )char_info["leader_level"].n;
        }

        // An explicit "attr" wins; otherwise the attribute comes from the leader skill table. With
        // neither, Attr keeps its default.
        if ( char_info.HasField( "attr" ) )
        {
            userDefault.Attr = char_info["attr"].str;
        }
        else if ( !string.IsNullOrEmpty( userDefault.LeaderSkillId ) )
        {
            userDefault.Attr = LeaderSkillData.GetData( userDefault.LeaderSkillId ).Attr;
        }

        // Skills are appended in server order; without "skill_list" the list stays as constructed.
        if ( char_info.HasField( "skill_list" ) )
        {
            foreach ( JSONObject card in char_info["skill_list"].list )
            {
                SkillInfo skillInfo = JsonToSkillInfo( card );
                userDefault.SkillList.Add( skillInfo );
            }
        }

        TELSAVAN.Log( userDefault.CharId + " :  " + userDefault.ATK + " - " + userDefault.DEF + " - " + userDefault.HP );

        return ( userDefault );
    }

    /// <summary>
    /// With weaponItemRef given, that existing item is updated in place and returned, and the
    /// identity fields of the JSON (item_id, char_id, type, id) are not read again. Otherwise a new
    /// item is built from them. The numeric fields after that are read unconditionally.
    /// </summary>
    public static WeaponItem JsonToWeaponItem( JSONObject item,WeaponItem weaponItemRef = null )
	{				
        WeaponItem newItem = null;

        if ( weaponItemRef != null )
            newItem = weaponItemRef;
        else 
            newItem = new WeaponItem( item["item_id"].str, item["char_id"].str, ItemCategory.Equipment, item["type"].str, item["id"].str );

        newItem.ItemLv = ( int )item["item_lv"].n;
        newItem.ItemMaxLv = ( int )item["item_max_lv"].n;
        newItem.AttackId = item["attack_id"].str;
        newItem.UpgradePoint = ( int )item["upgrade_point"].n;
        newItem.BattlePoint = ( int )item["battle_point"].n;
        newItem.Grade = item["grade"].str;
        newItem.ATK = ( int )item["attack"].n;
        newItem.DEF = ( int )item["defence"].n;
        newItem.CRI = item["cri"].f;

        // Expansion stats are optional. When one is absent on the update path, the item keeps its
        // previous value for that stat.
        if ( item.HasField( "expansion_attack" ) ) newItem.EXP_ATK = ( int )item["expansion_attack"].n;
        if ( item.HasField( "expansion_hp" ) ) newItem.EXP_HP = ( int )item["expansion_hp"].n;
        if ( item.HasField( "expansion_defence" ) ) newItem.EXP_DEF = ( int )item["expansion_defence"].n;
        if ( item.HasField( "expansion_evade" ) ) newItem.EXP_EVADE = ( int )item["expansion_evade"].n;
        if ( item.HasField( "expansion_cri" ) ) newItem.EXP_CRI = ( int )item["expansion_cri"].n;
        if ( item.HasField( "expansion_cri_dmg" ) ) newItem.EXP_CRI_DMG = ( int )item["expansion_cri_dmg"].n;

        newItem.SellPrice = ( int )item["sell_price"].n;
        // CreatedTime keeps the raw JSON number, with no int cast.
        newItem.CreatedTime = item["created"].n;

		return (newItem);
	}
	
    /// <summary>
    /// Same scheme as JsonToWeaponItem: update in place when armorItemRef is given, otherwise build
    /// new. There is no attack_id field for armor.
    /// </summary>
    public static ArmorItem JsonToArmorItem( JSONObject item, ArmorItem armorItemRef = null )
	{
        ArmorItem newItem = null;

        if ( armorItemRef != null )
            newItem = armorItemRef;
        else 
            newItem = new ArmorItem( item["item_id"].str, item["char_id"].str, ItemCategory.Equipment, item["type"].str, item["id"].str );

        newItem.ItemLv = ( int )item["item_lv"].n;
        newItem.ItemMaxLv = ( int )item["item_max_lv"].n;
        newItem.UpgradePoint = ( int )item["upgrade_point"].n;
        newItem.BattlePoint = ( int )item["battle_point"].n;
        newItem.Grade = item["grade"].str;
        newItem.ATK = ( int )item["attack"].n;
        newItem.DEF = ( int )item["defence"].n;
        newItem.CRI = item["cri"].f;

        if ( item.HasField( "expansion_attack" ) ) newItem.EXP_ATK = ( int )item["expansion_attack"].n;
        if ( item.HasField( "expansion_hp" ) ) newItem.EXP_HP = ( int )item["expansion_hp"].n;
        if ( item.HasField( "expansion_defence" ) ) newItem.EXP_DEF = ( int )item["expansion_defence"].n;
        if ( item.HasField( "expansion_evade" ) ) newItem.EXP_EVADE = ( int )item["expansion_evade"].n;
        if ( item.HasField( "expansion_cri" ) ) newItem.EXP_CRI = ( int )item["expansion_cri"].n;
        if ( item.HasField( "expansion_cri_dmg" ) ) newItem.EXP_CRI_DMG = ( int )item["expansion_cri_dmg"].n;

        newItem.SellPrice = ( int )item["sell_price"].n;
        newItem.CreatedTime = item["created"].n;

		return (newItem);
	}

    /// <summary>
    /// Same update-or-create scheme. Accessories carry more stats than weapons and armor (HP,
    /// EVADE, CRIDG) and have no expansion fields.
    /// </summary>
    public static AccessoryItem JsonToAccessoryItem( JSONObject item, AccessoryItem accItemRef = null )
	{	
        AccessoryItem newItem = null;

        if ( accItemRef != null )
            newItem = accItemRef;        
        else
            newItem = new AccessoryItem( item["item_id"].str, item["char_id"].str, ItemCategory.Accessory, item["type"].str, item["id"].str );

        // This JSON value is overwritten below by the AccessoryData table, so the table's Type is
        // what the item ends up with.
        newItem.Type = item["type"].str;
        newItem.ItemLv = ( int )item["item_lv"].n;
        newItem.ItemMaxLv = ( int )item["item_max_lv"].n;
        newItem.UpgradePoint = ( int )item["upgrade_point"].n;
        newItem.BattlePoint = ( int )item["battle_point"].n;
        newItem.Grade = item["grade"].str;
        newItem.ATK = ( int )item["attack"].n;
        newItem.DEF = ( int )item["defence"].n;
        newItem.HP = ( int )item["hp"].n;
        newItem.EVADE = item["evade"].f;
        newItem.CRI = item["cri"].f;
        newItem.CRIDG = ( int )item["cri_dmg"].n;
        newItem.SellPrice = ( int )item["sell_price"].n;
        newItem.CreatedTime = item["created"].n;

        // The lookup is by the item's Id, so every accessory the server sends needs an entry in
        // AccessoryData.
        newItem.Type = AccessoryData.GetData( newItem.Id ).Type;

		return (newItem);
	}
	
    /// <summary>
    /// Always builds a new item; materials have no update path. Count holds the stack size and Type
    /// comes from the MaterialData table by Id.
    /// </summary>
    public static MaterialItem JsonToMaterialItem( JSONObject item )
	{				
        MaterialItem mtrialItem = new MaterialItem( item["item_id"].str, item["char_id"].str, ItemCategory.Material, item["type"].str, item["id"].str );

        mtrialItem.Grade = item["grade"].str;
		mtrialItem.SellPrice = (int)item["sell_price"].n;
        mtrialItem.Count = ( int )item["count"].n;
        mtrialItem.Exp = ( int )item["exp"].n;
        mtrialItem.CreatedTime = item["created"].n;

        mtrialItem.Type = MaterialData.GetData( mtrialItem.Id ).Type;

        return (mtrialItem);
    }

    /// <summary>
    /// The item is keyed by "leader_id", and its type is always "Leader" under the Skill category.
    /// </summary>
    public static LeaderSkillItem JsonToLeaderSkillItem( JSONObject item)
	{				
        LeaderSkillItem levelItem = new LeaderSkillItem( item["leader_id"].str, item["char_id"].str, ItemCategory.Skill, "Leader", item["id"].str );

        levelItem.Attr = item["attr"].str;
        levelItem.Level = ( int )item["level"].n;

		return (levelItem);
	}

    /// <summary>
    /// Same update-or-create scheme as the equipment parsers, plus two rules. On the create path an
    /// entry without "id" is rejected with null, which JsonToCharData checks. On the update path
    /// the new stats are also copied into the live actor, if one exists.
    /// </summary>
    public static AllyMonster JsonToAllyMonster( JSONObject item, AllyMonster allyMonRef = null )
	{
        AllyMonster newItem = null;

        if ( allyMonRef != null )
            newItem = allyMonRef;
        else
        {
            if ( !item.HasField( "id" ) )
            {
                TELSAVAN.LogError( "JsonToAllyMonster :: Invalid monster info!!!" );
                return null;
            }

            newItem = new AllyMonster( item["item_id"].str, item["char_id"].str, item["id"].str );
        }

        newItem.Class = item["class"].str;
        newItem.Grade = ( int )item["grade"].n;
        newItem.EXP = ( int )item["exp"].n;

        // Without an explicit level, it is derived from the experience through
        // LevelExpData.GetLevelByExp.
        if ( item.HasField( "level" ) )
        {
            newItem.LV = ( int )item["level"].n;
        }
        else
        {
            newItem.LV = LevelExpData.GetLevelByExp( newItem.EXP );
        }

        newItem.HP = ( int )item["hp"].n;
        newItem.ATK = ( int )item["attack"].n;
        newItem.DEF = ( int )item["defence"].n;
        newItem.EVADE = item["evade"].f;
        newItem.CRI = item["cri"].f;
        newItem.CRIDG = ( int )item["cri_dmg"].n;
        newItem.BattlePoint = ( int )item["battle_point"].n;
        newItem.CreatedTime = item["created"].n;
        newItem.ArmorId = item["armor_id"].str;
        newItem.WeaponId = item["weapon_id"].str;
        newItem.EarringId = item["earring_id"].str;
        newItem.NecklaceId = item["necklace_id"].str;
		newItem.BraceletId = item["bracelet_id"].str;
        newItem.RingId = item["ring_id"].str;

        // Only on the update path: the monster's actor already exists, so its Stat gets the fresh
        // values directly.
        if ( allyMonRef != null && newItem.Actor != null )
        {
            newItem.Actor.Stat.ATK = newItem.ATK;
            newItem.Actor.Stat.DEF = newItem.DEF;
            newItem.Actor.Stat.HP = newItem.HP;
            newItem.Actor.Stat.EVADE = newItem.EVADE;
            newItem.Actor.Stat.CRI = newItem.CRI;
            newItem.Actor.Stat.CRIDG = newItem.CRIDG;
        }

        // Skills are appended, so on the update path they are added after whatever SkillList
        // already holds.
        if ( item.HasField( "skill_list" ) && item["skill_list"].list != null )
        {
            foreach ( JSONObject card in item["skill_list"].list )
            {
                SkillInfo skillInfo = JsonToSkillInfo( card );
                newItem.SkillList.Add( skillInfo );
            }
        }

		return (newItem);
	}
		
    public static CostumeItem JsonToCostume(JSONObject item)
    {

        CostumeItem newItem = null;
        newItem = new CostumeItem( item["costume_id"].str, "char_id", ItemCategory.Decoration, "Costume", item["id"].str );
        // ExtraTime holds the raw "prog_time" number. "forever" only matters when it is present
        // and true; otherwise isUnlimited keeps its default.
        newItem.ExtraTime = item["prog_time"].n;
        if(item.HasField("forever") && item["forever"].b)
        {
            newItem.isUnlimited = true;
        }
        return newItem;
    }

    /// <summary>
    /// WeaponType defaults to empty and is replaced only when "weapon_type" is present; the other
    /// four fields are read without a check.
    /// </summary>
    public static SkillInfo JsonToSkillInfo( JSONObject item )
    {
        SkillInfo newItem = new SkillInfo();
        
        newItem.Id = item["id"].str;
        newItem.Level = ( int )item["level"].n;
        newItem.SkillType = item["skill_type"].str;
        newItem.Action = item["action"].b;
        newItem.WeaponType = string.Empty;

        if ( item.HasField( "weapon_type" ) )
            newItem.WeaponType = item["weapon_type"].str;

        return ( newItem );
    }

    /// <summary>
    /// Fills the player's holdings from the login data. Order matters: monsters are added before
    /// group_list is read, so groups can refer to them. The "weapon", "armor", "accessory",
    /// "material", "monster", "stage_list" and "labyrinth_list" arrays are read without a check and
    /// must be present. Inventory and monster lists are assumed empty beforehand, as JsonToCharInfo
    /// leaves them.
    /// </summary>
    public static void JsonToCharData( JSONObject char_data, UserDefault userDefault = null )
	{
        JSONObject itemArr = char_data["weapon"];
        foreach ( JSONObject item in itemArr.list )
        {
            WeaponItem weaponItem = JsonToWeaponItem( item );
            // Every item goes in with false as the second argument of AddItem, the same for all
            // equipment and materials loaded here.
            PlayerInventory.AddItem( weaponItem, false );
        }

        itemArr = char_data["armor"];
        foreach ( JSONObject item in itemArr.list )
        {
            ArmorItem armorItem = JsonToArmorItem( item );
            PlayerInventory.AddItem( armorItem, false );
        }

        itemArr = char_data["accessory"];
        foreach ( JSONObject item in itemArr.list )
        {
            AccessoryItem accessoryItem = JsonToAccessoryItem( item );
            PlayerInventory.AddItem( accessoryItem, false );
        }

        itemArr = char_data["material"];
        foreach ( JSONObject item in itemArr.list )
        {
            // Null entries in the material array are logged and skipped instead of being parsed.
            if ( item == null || item.IsNull )
            {
                TELSAVAN.LogError( "JsonToCharData item == null" );
                continue;
            }

			MaterialItem materialItem = JsonToMaterialItem( item );
            PlayerInventory.AddItem( materialItem, false );
        }

        // Without "leader" an error is logged and no leader skills are loaded.
        if ( char_data.HasField( "leader" ) )
        {
            itemArr = char_data["leader"];
            foreach ( JSONObject item in itemArr.list )
            {
                LeaderSkillItem leaderItem = JsonToLeaderSkillItem( item );
                PlayerInventory.AddLeaderSkill( leaderItem );
            }
        }
        else
        {
            TELSAVAN.LogError( "leader" );
        }

        itemArr = char_data["monster"];
        foreach ( JSONObject item in itemArr.list )
        {
            // A monster is skipped when JsonToAllyMonster rejects it (null) or when GetActor gives
            // no actor; the latter case is only logged.
            AllyMonster monster = JsonToAllyMonster( item );

            if ( monster != null )
            {
                CActor actor = monster.GetActor();
                if ( actor != null )
                    PlayerAllyMonList.AddMon( monster );
                else
                    TELSAVAN.Log("  @@@ NULL = " + monster.ToString() );
            }
        }

        // The party groups the server keeps, their members found among the monsters just added.
        if ( char_data.HasField( "group_list" ) )
        {
            foreach ( JSONObject g in char_data["group_list"].list )
                PlayerPartyManager.AddGroup( g["group_type"].str, g["ally_formation"].str, g["monster_one"].str, g["monster_two"].str, g["monster_three"].str, g["monster_four"].str, g["monster_five"].str );
        }

        // CostumeTimer is created only when a costume list arrives.
        if(char_data.HasField("costume_list"))
        {
            itemArr = char_data["costume_list"];
            foreach(JSONObject item in itemArr.list)
            {
                CostumeItem costume = JsonToCostume(item);
                PlayerInventory.AddCostume(costume);
            }
            CostumeTimer.Create();
        }
        // Passing null when "guild_info" is absent makes GuildManager drop any guild info left
        // from before.
        if(char_data.HasField("guild_info"))
        {
            JSONObject guildInfo = char_data["guild_info"];
            GuildManager.SetMyGuildInfo(guildInfo);
        }
        else
        {
            GuildManager.SetMyGuildInfo(null);
        }

        // BuffManager receives the whole char_data, not just the "buff_info" field; without that
        // field all buffs are cleared.
        if(char_data.HasField("buff_info"))
        {
            BuffManager.ParseUsingBuffInfo(char_data);
        }
        else
        {
            BuffManager.Clear();
        }

		// Stage Clear List.
        JSONObject stageArr = char_data["stage_list"];

		// Cleared before rebuilding, so a reload replaces the records rather than adding to them;
		// each record keeps the stage id, score and both reward flags.
		StageClearList.Clear();

        foreach ( JSONObject stageData in stageArr.list )
        {
            string id = stageData["stage_clear"].str;
            int score = (int)stageData["score"].n;

            bool reward = stageData["reward"].b;
   
            bool event_reward = stageData["event_reward"].b;

			StageClearInfo item = new StageClearInfo(id, score, reward, event_reward);
			StageClearList.Add(item);
            
            TELSAVAN.Log(item.ToString());
        }

        JSONObject labyrinthArr = char_data["labyrinth_list"];

        LabyrinthClearList.Clear();

        foreach ( JSONObject jsonData in labyrinthArr.list )
        {
            int id = ( int )jsonData["id"].n;
            int score = ( int )jsonData["score"].n;

            bool reward = jsonData["reward"].b;

            bool event_reward = jsonData["event_reward"].b;

            // The numeric id becomes its decimal string, for example 12 becomes "12", matching how
            // GetLabyrinthClearInfo compares ids.
            LabyrinthClearInfo item = new LabyrinthClearInfo( id.ToString(), score, reward, event_reward );
            LabyrinthClearList.Add( item );

            TELSAVAN.Log( item.ToString() );
        }

	}

    /// <summary>
    /// Reply handler for the friend request made in JsonToCharInfo. It parses every entry with
    /// JsonToUserDefault and adds them as friends only when the reply type is "on_friend". A
    /// nonzero rcode is ignored without a log.
    /// </summary>
    private static void On_FriendCharInfo( int rcode, JSONObject data )
    {
        if ( rcode == 0 )
        {
            UserDefault userDefault = null;
            List<UserDefault> listUD = new List<UserDefault>();

            string type = data["type"].str;

            foreach ( var item in data["info"].list )
            {
                userDefault = PlayerHeros.JsonToUserDefault( item );
                listUD.Add( userDefault );
            }

            if(listUD.Count > 0)
            {
                if ( type == "on_friend" )
                {
                    TELSAVAN.Log( "Friend Char Count : " + listUD.Count );

                    foreach ( var item in listUD )
                    {
                        // Each friend is added with true as the second argument of AddFriend.
                        PlayerFriends.AddFriend( item,true );
                    }
                }
                else
                {
                    TELSAVAN.Log("wrong char_info list!!!");
                }
            }
            else
            {
                TELSAVAN.Log("char_info not list!!!");
            }
        }
    }

    /// <summary>
    /// Builds a separate hero on the "Others" layer and tag that looks and fights like the given
    /// hero. Identity fields are copied first, then skills, equipment (by id, through
    /// PresetEquipment) and costume, and the level and stats last. That way the clone ends with the
    /// source's numbers whatever the equipment calls set.
    /// </summary>
    public static CHero GetClone(CHero hero)
    {
        CHero clone = ActorManager.CreateHero();
        clone.gameObject.layer = LayerMask.NameToLayer( "Others" );
        clone.gameObject.tag = "Others";
		clone.gameObject.name = hero.Status.NAME;

        clone.Status.CHARID = hero.Status.CHARID;
        clone.Status.TYPE = hero.Status.TYPE;
        clone.Status.IFF = hero.Status.IFF;
        clone.Status.ID = hero.Status.ID;
        clone.Status.NAME = hero.Status.NAME;
        clone.Status.CLASS = hero.Status.CLASS;
        clone.Status.LastConnectSec = hero.Status.LastConnectSec;
        clone.Status.FriendPoint = hero.Status.FriendPoint;
        clone.Status.LastStageSec = hero.Status.LastStageSec;

        clone.Status.GuildName = hero.Status.GuildName;

        clone.Status.GRADE = hero.Status.GRADE;
        clone.Status.BattlePoint = hero.Status.BattlePoint;
        clone.Status.LeaderSkillId = hero.Status.LeaderSkillId;
        clone.Status.LeaderSkillLV = hero.Status.LeaderSkillLV;
        clone.Status.ATTR = hero.Status.ATTR;

        ArmorItem armor = null;
        WeaponItem weapon = null;
        AccessoryItem earring = null;
        AccessoryItem necklace = null;
        AccessoryItem bracelet = null;
        AccessoryItem ring = null;
        CostumeItem costume = null;

        if(!string.IsNullOrEmpty(hero.Feature.CostumeId))
        {
            costume = new CostumeItem(string.Empty, clone.Status.CHARID, ItemCategory.Decoration, "Costume", hero.Feature.CostumeId);
        }

        armor = ( ArmorItem )hero.GetEquipedItem( EquipSlot.Armor );
        weapon = ( WeaponItem )hero.GetEquipedItem( EquipSlot.Weapon );
        earring = ( AccessoryItem )hero.GetEquipedItem( EquipSlot.Earring );
        necklace = ( AccessoryItem )hero.GetEquipedItem( EquipSlot.Necklace );
        bracelet = ( AccessoryItem )hero.GetEquipedItem( EquipSlot.Bracelet );
        ring = ( AccessoryItem )hero.GetEquipedItem( EquipSlot.Ring );

		clone.SetSkillInfo(hero.SkillInfoList);
        clone.SkillItem_AddSkill(hero.SkillItems);
        clone.PresetEquipment( hero.Feature.Gender, hero.Feature.FaceType, hero.Feature.HairStyle, hero.Feature.HairColor, hero.Feature.ArmorId, hero.Feature.WeaponId, hero.Feature.EarringId, hero.Feature.NecklaceId, hero.Feature.BraceletId, hero.Feature.RingId );   

        if(!string.IsNullOrEmpty(hero.Feature.CostumeId))
        {
            clone.ChangeCostume(hero.Feature.CostumeId);
        }
        

        clone.Status.LV = hero.Status.LV;
        // Each stat goes into both Status and Stat, so both views of the clone agree with the
        // source hero's Status values.
        clone.Status.ATK = clone.Stat.ATK = hero.Status.ATK;
        clone.Status.DEF = clone.Stat.DEF = hero.Status.DEF;
        clone.Status.HP = clone.Stat.HP = hero.Status.HP;
        clone.Status.EVADE = clone.Stat.EVADE = hero.Status.EVADE;
        clone.Status.CRI = clone.Stat.CRI = hero.Status.CRI;
        clone.Status.CRIDG = clone.Stat.CRIDG = hero.Status.CRIDG;

        return ( clone );
    }

	/// <summary>
	/// Sets BuildVersion and, only when no player exists yet, creates a default hero with a fixed
	/// starting status and starter equipment. It sets friend and stamina maxima from the level
	/// table and builds the default party. Calling it again with a player present changes only
	/// BuildVersion.
	/// </summary>
	public static void Prepare()
	{
        BuildVersion = string.Format( "{0}{1}", GameSetting.ApkBuildDate, GameSetting.ApkBuildNumber );
        TELSAVAN.Log("Build = " + BuildVersion);

        if ( mPlayer == null )
		{
            CHero player = ActorManager.CreateHero();
			player.gameObject.layer = LayerMask.NameToLayer( "Player" );
            player.gameObject.name = "Player";
			player.gameObject.tag = "Player";
            // Parenting under the singleton ties the hero to the instance's transform.
            player.transform.parent = MonoSingleton<PlayerHeros>.instance.transform;
            player.Status = new CStatus( string.Empty, "Hero", IFFType.Ally, "Defender", string.Empty, "Defence", 1, 100, 150, 0, 0.0f, 0.0f, 0, 3 );
			player.PresetEquipment( "Man", "Face_01", "Hair_01", "01", "Newbie", "Sword_Newbie", string.Empty, string.Empty, string.Empty, string.Empty );
            player.Status.ATTR = "Earth";
			
			mPlayer = player;
			
			mPlayer.Status.NAME = "TELSAVAN";
            // The maxima come from the level table for the hero's starting level.
            LevelExpInfo levExpInfo = LevelExpData.GetData( mPlayer.Status.LV );
            MaxFriend = levExpInfo.Max_Friend;
            MaxStamina = levExpInfo.Max_Stamina;

            ActorManager.CalcStatForHero( mPlayer );
			PlayerControlManager.onTarget = mPlayer;

            // As in JsonToCharInfo, the default groups are built and the stage group becomes
            // partyGroup.
            PlayerPartyManager.InitDefaultParty();
            partyGroup = PlayerPartyManager.GetPartyGroup( PlayerPartyManager.PGI_STAGE );
		}
	}
		
	/// <summary>
	/// Destroys the player object, ends control and clears the party manager; does nothing when no
	/// player exists.
	/// </summary>
	public static void ClearHero()
	{
		if ( mPlayer == null )
			return;
		
		GameObject.Destroy( mPlayer.gameObject );
		PlayerControlManager.EndControl();
		PlayerControlManager.onTarget = null;

        PlayerPartyManager.Clear();
	}

    /// <summary>
    /// Replaces any existing player with a hero built from userDefault and makes it the controlled,
    /// tagged "Player" object. It then reports the build and user name to analytics and starts the
    /// stamina refresh. Each call sends a new UpdateStaminaTimer request.
    /// </summary>
    public static void CreatePlayer( UserDefault userDefault )
	{			
        BuildVersion = string.Format( "{0}{1}", GameSetting.ApkBuildDate, GameSetting.ApkBuildNumber );
        TELSAVAN.Log("Build = " + BuildVersion);

		// The old hero's game object is destroyed before mPlayer is replaced.
		if ( mPlayer != null )
		{
			GameObject.Destroy( mPlayer.gameObject );
		}

		mPlayer = CreateHero( userDefault );
		mPlayer.gameObject.layer = LayerMask.NameToLayer( "Player" );
        mPlayer.transform.parent = MonoSingleton<PlayerHeros>.instance.transform;
        mPlayer.gameObject.name = "Player";
		mPlayer.gameObject.tag = "Player";
        mPlayer.Status.ID = userDefault.Id;
		mPlayer.Status.CLASS = userDefault.Class;
        mPlayer.Status.GuildName = userDefault.GuildName;
        mPlayer.Status.BattlePoint = userDefault.BattlePoint;

        mPlayer.UseHelmet(userDefault.HelmetView);

		TELSAVAN.Log( "CREATE PLAYER!!!" );
		PlayerControlManager.onTarget = mPlayer;

        // The version reported is BuildVersion, "_" and the stored "BundleControlBuild" value,
        // which defaults to 0 when unset.
        int bundlebuild = ExtendPlayerPrefs.GetInt( "BundleControlBuild", 0 );
        AnalyticsManager.Get().SetVersionName( BuildVersion + "_" + bundlebuild );
        AnalyticsManager.Get().SetUserId( PlayerHeros.Player.Status.NAME );

        PlayerHeros.instance.UpdateStaminaTimer();
    }

    /// <summary>
    /// Builds a hero from a UserDefault without touching mPlayer. Status and base stats come
    /// straight from the profile. Equipment and costume are resolved through PlayerInventory by id,
    /// so the inventory needs those items loaded (JsonToCharData) before this runs.
    /// </summary>
    public static CHero CreateHero( UserDefault userDefault )
    {        
        CHero tempHero = ActorManager.CreateHero();
		tempHero.Status = new CStatus( "Hero", IFFType.Ally, userDefault );
        tempHero.Status.GuildName = userDefault.GuildName;        
		tempHero.Stat = new CBaseStat( userDefault.ATK, userDefault.DEF, userDefault.HP, userDefault.EVADE, userDefault.CRI, userDefault.CRIDG );
        tempHero.Status.BattlePoint = userDefault.BattlePoint;

        tempHero.Feature.IsHelmet = userDefault.HelmetView;

		tempHero.SetSkillInfo(userDefault.SkillList);

        tempHero.PresetEquipment( userDefault.Gender, userDefault.FaceType, userDefault.HairStyle, userDefault.HairColor, 
            PlayerInventory.GetEquipItem( userDefault.ArmorId ), PlayerInventory.GetEquipItem( userDefault.WeaponId ),
            PlayerInventory.GetEquipItem( userDefault.EarringId ), PlayerInventory.GetEquipItem( userDefault.NecklaceId ),
            PlayerInventory.GetEquipItem(userDefault.BraceletId), PlayerInventory.GetEquipItem( userDefault.RingId ) );

        // The costume is equipped only when CostumeId differs from the empty string.
        if (userDefault.CostumeId != string.Empty)
        {
            tempHero.EquipDecoration(PlayerInventory.GetCostumeItem(userDefault.CostumeId), true);
        }

        return ( tempHero );
    }

    /// <summary>
    /// The current members are deactivated before partyGroup is swapped; otherwise the old group's
    /// actors would stay active next to the new ones.
    /// </summary>
    public static void ChangePartyGroup( int index )
	{
        DeactivateMember();
        
        partyGroup = PlayerPartyManager.GetPartyGroup( index );
		ActivateMember();
	}

    /// <summary>
    /// Puts actor into slot index (0 to 4) of the current group and returns whatever was there,
    /// after deactivating it through DelMember, or null if the slot was empty. Returns null without
    /// changes for an out-of-range index or a missing group. Passing null just empties the slot.
    /// </summary>
    public static CActor AddMember( CActor actor, int index )
    {
        if ( index < 0 || index >= 5 )
        {
            TELSAVAN.Log( "invalid index : out of bound!" );
            return null;
        }

        if ( partyGroup == null || partyGroup.Members == null )
        {
            return null;
        }

        CActor retActor = null;
        if ( partyGroup.Members[index] != null )
        {
            retActor = DelMember( index );
        }

        partyGroup.Members[index] = actor;

        return retActor;
    }

    /// <summary>
    /// Sorts the current group into the number of slots the player's level unlocks. Below the
    /// "ThirdParty" level only 3 slots are used, below "FourthParty" 4, otherwise 5. For example,
    /// with thresholds 10 and 20, a level-15 player gets 4.
    /// </summary>
    public static void SortMemberForBattle()
    {        
		if (partyGroup == null) {
			return;
		}
		
        LevelLimitInfo thirdpartyLevelLimitInfo = LevelLimitData.GetDataByTag( "ThirdParty" );
        LevelLimitInfo fourthpartyLevelLimitInfo = LevelLimitData.GetDataByTag( "FourthParty" );


        int limit = 5;

        if ( Player.Status.LV < thirdpartyLevelLimitInfo.Level )
        {
            limit = 3;
        }
        else if ( Player.Status.LV < fourthpartyLevelLimitInfo.Level )
        {
            limit = 4;
        }

		SortMemberForBattle(ref partyGroup.Members , limit);
    }

    /// <summary>
    /// Orders the non-null members by ClsType ascending, then MaxHP descending, and writes them
    /// back from slot limit - 1 downward. With limit 3 and sorted order A, B, C the result is slot
    /// 2 = A, slot 1 = B, slot 0 = C, and slots 3 and 4 are empty. The array needs at least five
    /// slots, and the member count must not exceed limit so the index stays at 0 or above.
    /// </summary>
    public static void SortMemberForBattle(ref CActor[] Members, int limit = 5)
    {
        
        if (Members == null)
        {
            return;
        }

        var sortedMember =
            from m in Members where m != null orderby m.Status.ClsType, m.Status.MaxHP descending 
            select m;

        List<CActor> actorList = sortedMember.ToList();

        // All five slots are emptied first, so slots at or above limit end up null.
        for ( int i = 0; i < 5; ++i )
        {
            Members[i] = null;
        }

        for ( int i = 0; i < actorList.Count; ++i )
        {
            Members[limit - 1 - i] = actorList[i];
        }

    }

	/// <summary>
	/// Deactivates and removes every CHero in the current group other than the player; actors that
	/// are not CHero stay. partyGroup must be set.
	/// </summary>
	public static void DelFriend()
	{
		for (int i = 0; i < PlayerHeros.partyGroup.Members.Length; i++)
		{
			if (PlayerHeros.partyGroup.Members[i] != PlayerHeros.Player && PlayerHeros.partyGroup.Members[i] is CHero)
			{
				CActor friend = PlayerHeros.partyGroup.Members[i];
				friend.SetActive(false);
				PlayerHeros.partyGroup.Members[i] = null;
			}
		}		
	}

    /// <summary>
    /// Empties slot index (0 to 4), deactivating and returning its actor, or null when the slot was
    /// empty, the index out of range or no group is set.
    /// </summary>
    public static CActor DelMember( int index )
    {
        if ( index < 0 || index >= 5 )
        {
            TELSAVAN.Log( "invalid index : out of bound!" );
            return null;
        }

        if ( partyGroup == null || partyGroup.Members == null )
        {
            return null;
        }

        CActor retActor = null;
        if ( partyGroup.Members[index] != null )
        {
            retActor = partyGroup.Members[index];
            retActor.SetActive( false );

            partyGroup.Members[index] = null;
        }

        return retActor;
    }

    /// <summary>
    /// GetIndex yields -1 for an actor not in the party, which DelMember(int) rejects with a log
    /// and null.
    /// </summary>
    public static CActor DelMember( CActor actor )
    {
        int index = GetIndex( actor );        
        return ( DelMember( index ) );
    }

    /// <summary>
    /// With a null actor it returns the first empty slot; otherwise the first slot whose actor has
    /// the same CHARID, skipping empty ones. Returns -1 when nothing matches or no group is set.
    /// </summary>
    public static int GetIndex( CActor actor )
    {
        if ( partyGroup == null || partyGroup.Members == null )
        {
            return -1;
        }

        for ( int i=0; i<partyGroup.Members.Length; i++ )
        {
            if ( actor == null )
            {
                if ( partyGroup.Members[i] == null )
                {
                    return ( i );
                }
            }
            else
            {
                if ( partyGroup.Members[i] == null )
                    continue;

                if ( partyGroup.Members[i].Status.CHARID == actor.Status.CHARID )
                {
                    return ( i );
                }
            }
        }

        return ( -1 );
    }


    /// <summary>
    /// Returns the actor in the given slot of the current group, or null when no group is set.
    /// </summary>
    public static CActor GetMember( int index )
    {
        if ( index < 0 && index >= 4 )
        {
            TELSAVAN.Log( "invalid index : out of bound!" );
            return null;
        }

        if ( partyGroup == null || partyGroup.Members == null )
        {
            return null;
        }

        return ( partyGroup.Members[index] );
    }
	
	/// <summary>
	/// Sets every occupied slot of the current group active; DeactivateMember below does the
	/// reverse. Both do nothing without a group.
	/// </summary>
	public static void ActivateMember()
	{
        if ( partyGroup == null || partyGroup.Members == null )
        {
            return;
        }

		for ( int x = 0; x < partyGroup.Members.Length; ++x )
		{
            if ( partyGroup.Members[x] != null )
            {                
                partyGroup.Members[x].SetActive( true );
            }
		}
	}

	public static void DeactivateMember()
	{
        if ( partyGroup == null || partyGroup.Members == null )
        {
            return;
        }

		for ( int x = 0; x < partyGroup.Members.Length; ++x )
		{
            if ( partyGroup.Members[x] != null )
            {
                partyGroup.Members[x].SetActive( false );
            }
		}
	}

    /// <summary>
    /// Gives slot 0 to 4 of pTexture; any other index returns null.
    /// </summary>
    public static RenderTexture GetRenderTexture( int index )
    {
		if ( index < 0 || index >= 5 )
		{
            return ( null );
		}
        
		return ( pTexture[index] );
    }

    /// <summary>
    /// Player's full shot always uses texture slot 0.
    /// </summary>
    public static void PlayerProfileShot( bool active )
    {
		mPlayer.ProfileShot( active, pTexture[0], CActor.ShotType.FullShot );
        mPlayer.ProfilePosition(Vector3.zero);
    }

    static bool isProfileShot = false;

    /// <summary>
    /// Turns full profile shots on or off for the members in slots 0 to 3, each rendering to the
    /// texture with its own slot index. When turning on, the player's own shot into slot 0 is
    /// switched off first, so the slot 0 member renders there alone.
    /// </summary>
    public static void MemberProfileShot( bool active )
    {
        if ( partyGroup == null || partyGroup.Members == null )
        {
            return;
        }

        isProfileShot = active;

        if ( active )
        {
            mPlayer.ProfileShot( false, pTexture[0], CActor.ShotType.FullShot );
        }

        for ( int i = 0; i < 4; ++i )
        {
            if ( partyGroup.Members[i] != null )
            {
                partyGroup.Members[i].ProfileShot( active, pTexture[i], CActor.ShotType.FullShot );
                partyGroup.Members[i].ProfilePosition(i);
            }
        }
    }
	
    /// <summary>
    /// Snapshot of the VIP buffs in use, taken by SetVipBuffs when a dungeon or labyrinth starts
    /// and kept until the next call.
    /// </summary>
    static List<VipBuff> vipBuffs = null;

    public static void SetVipBuffs()
    {
        vipBuffs = BuffManager.GetUsingVipBuffsForStatBuff();
    }

    /// <summary>
    /// The same list is returned for every iffType; before SetVipBuffs runs it is null, which is
    /// logged and returned as is.
    /// </summary>
    public static List<VipBuff> GetVipBuffs(IFFType iffType)
    {
        if (vipBuffs == null)
            TELSAVAN.LogError("vipbuffs is null");

        return vipBuffs;
    }

    /// <summary>
    /// Refreshes the VIP buff snapshot, then for each occupied slot resets dummies before
    /// DungeonPrepare. EndLabyrinth runs DungeonFinish on the same slots.
    /// </summary>
    public static void StartLabyrinth()
    {
		if ( partyGroup != null )
		{
            SetVipBuffs();
	        for ( int i=0; i<partyGroup.Members.Length; i++ )
	        {
	            if ( partyGroup.Members[i] != null )
	            {
                    partyGroup.Members[i].ResetDummys();
	                partyGroup.Members[i].DungeonPrepare();
	            }
	        }
		}
    }

    public static void EndLabyrinth()
    {
        if ( partyGroup == null )
        {
            return;
        }

        for ( int i = 0; i < partyGroup.Members.Length; i++ )
        {
            if ( partyGroup.Members[i] != null )
            {
                partyGroup.Members[i].DungeonFinish();
            }

        }
    }

    /// <summary>
    /// Only living members get ResetHP_r(30.0f); dead members and empty slots are left alone.
    /// </summary>
    public static void PrepareBattleStage()
    {
		if ( partyGroup != null )
		{
	        for ( int i=0; i<partyGroup.Members.Length; i++ )
	        {
                if ( partyGroup.Members[i] != null && !partyGroup.Members[i].Status.IsDie )
	            {
                    partyGroup.Members[i].ResetHP_r( 30.0f );
	            }
	        }
		}
    }

    /// <summary>
    /// When true, TrapDamage returns at once without any damage, effect or sound.
    /// </summary>
    public static bool unbeatable = false;
    
    /// <summary>
    /// Same steps as StartLabyrinth, but it first clears the player's current battle monster.
    /// </summary>
    public static void StartDungeon()
    {
		if ( partyGroup != null )
		{
            Player.CurBattleMonster = null;
            SetVipBuffs();
			for ( int i=0; i<partyGroup.Members.Length; i++ )
			{
				if ( partyGroup.Members[i] != null )
				{	
                    partyGroup.Members[i].ResetDummys();
					partyGroup.Members[i].DungeonPrepare();
				}
			}
		}
    }

    public static void EndDungeon()
    {
        if ( partyGroup == null )
        {
            return;
        }

        for ( int i = 0; i < partyGroup.Members.Length; i++ )
        {
            if ( partyGroup.Members[i] != null )
            {
                partyGroup.Members[i].DungeonFinish();
            }

        }
    }

    
    /// <summary>
    /// Logs the HP of whoever sits in slot 4 of the current group; partyGroup must be set.
    /// </summary>
    public static void CheckFriendHP()
    {
        if ( PlayerHeros.partyGroup.Members[4] != null )
            TELSAVAN.Log( "Check HP : " + PlayerHeros.partyGroup.Members[4].Status.HP + " / " + PlayerHeros.partyGroup.Members[4].Status.MaxHP );
    }

    /// <summary>
    /// Heals each occupied slot by a share of its MaxHP picked at random per member: 80% when the
    /// roll is a multiple of ten, else 40%. For example, MaxHP 500 heals 400 or 200. During a
    /// battle dead members get nothing; outside one every member is healed, with true as the last
    /// HitHealEffect argument.
    /// </summary>
    public static void PotionRecovery()
    {
        CActor actor = null;
        int potionHP = 0;
        bool sound = false;

        for ( int i = 0; i < partyGroup.Members.Length; i++ )
        {
            actor = partyGroup.Members[i];
            if ( actor != null )
            {
                int rnDam = Utils.RandomRange( 1, 100 );

                if ( rnDam % 10 == 0 )
                {
                    potionHP = ( int )( actor.Status.MaxHP * 0.8f );
                }
                else
                {
                    potionHP = ( int )( actor.Status.MaxHP * 0.4f );
                }

                if ( BattleManager.IsBattle )
                {
                    if ( actor.Status.IsDie == false )
                    {
                        actor.HitHealEffect( potionHP, sound, false );
                        if ( actor.partySlot != null )
                            actor.partySlot.ShowHealEffect();
                    }
                }
                else
                {
                    actor.HitHealEffect( potionHP, sound, true );
                    if ( actor.partySlot != null )
                        actor.partySlot.ShowHealEffect();
                }
            }
        }
    }

    /// <summary>
    /// Removes fRate percent of MaxHP from each party member (or from the player alone without a
    /// party), never going below 1 HP. It then shows the effect on the player, recalculates the
    /// DungeonParty panel's HP and plays a wound sound by the player's gender. isAdd only switches
    /// the shown effect to the heal one; HP is reduced the same way.
    /// </summary>
    public static void TrapDamage( float fRate, string damage_type, bool isAdd = false )
    {
        if ( unbeatable )
            return;

        if ( partyGroup != null )
        {
            for ( int i = 0; i < partyGroup.Members.Length; i++ )
            {
                if ( partyGroup.Members[i] != null )
                {
                    CStatus status = partyGroup.Members[i].Status;
                    // fRate is a percentage: MaxHP 1200 with fRate 15 gives (int)(1200 * 0.15) =
                    // 180 damage.
                    int damage = ( int )( status.MaxHP * ( fRate / 100.0f ) );
                    status.HP -= damage;
                    // HP is floored at 1, so trap damage alone can never kill.
                    if ( status.HP <= 0 )
                        status.HP = 1;

                    if ( i == 0 )
                    { // 데미지는 MainPlayer 만 띄운다.
                        if ( isAdd == false )
                            Player.HitDamageEffect( damage, false, true );
                        else
                        {
                            Player.HitHealEffect( damage, true, false );
                        }
                    }
                }
            }
        }
        else
        {
            // Without a party group only the player's own status is hit, by the same rule.
            CStatus status = Player.Status;
            int damage = ( int )( status.MaxHP * ( fRate / 100.0f ) );
            status.HP -= damage;
            if ( status.HP <= 0 )
                status.HP = 1;

            if ( isAdd == false )
                Player.HitDamageEffect( damage, false, true );
            else
            {
                Player.HitHealEffect( damage, true, false );
            }
        }

        // The DungeonParty panel is cast and used without a check, so it has to be open when traps
        // fire.
        DungeonParty party = ( DungeonParty )NGUIScene.GetPanel( "DungeonParty" );
        party.CalcMameberHP();

        if ( Player.Feature.Gender == "Man" )
        {
            AudioLive.PlayClip( "wound_m", true );
        }
        else
        {
            AudioLive.PlayClip( "wound_w", true );
        }
    }

    /// <summary>
    /// Puts the player into battle stance and activates the whole party; EndBattle reverses both.
    /// </summary>
    public static void StartBattle()
    {
        mPlayer.BattleStand();
        ActivateMember();
    }

    /// <summary>
    /// Revives every occupied slot with refuel_hp, recalculates the DungeonParty panel's HP when
    /// that panel exists, then returns the player to field stance and deactivates the members.
    /// </summary>
    public static void EndBattle(RefuelHP refuel_hp, bool effect = true)
    {
		if ( partyGroup != null )
		{
            for ( int i=0; i<partyGroup.Members.Length; i++ )
            {
                if ( partyGroup.Members[i] != null )
                {
                    partyGroup.Members[i].Revival( refuel_hp, effect );
                }
            }
		}

        DungeonParty party = ( DungeonParty )NGUIScene.GetPanel( "DungeonParty" );
        if ( party != null )
        {
            party.CalcMameberHP();
        }

        mPlayer.FieldStand();
        DeactivateMember();
    }
    
    /// <summary>
    /// Plays the world map sound and loads toMap additively behind a black fade, with onFade passed
    /// on to AutoFade; CheckDungeonEnter currently returns true in every case.
    /// </summary>
    public static void LobbyToDungeonMap( string toMap, System.Action onFade = null )
	{
        if ( !CheckDungeonEnter() )
        {
            return;
        }

        AudioLive.PlayClip( "UI_Worldmap", true );

		AutoFade.LoadLevelAdditive( toMap, Color.black, onFade );
	}

    public static bool CheckDungeonEnter()
    {
        return ( true );
    }

    /// <summary>
    /// Each occupied slot must report exactly 100 from CurHP(true); empty slots are skipped, so a
    /// group with no members counts as full. partyGroup must be set.
    /// </summary>
    public static bool IsAllMemberFullHP()
    {
        for ( int i = 0; i < partyGroup.Members.Length; ++i )
        {
            if ( partyGroup.Members[i] != null )
            {
                if ( partyGroup.Members[i].CurHP( true ) != 100 )
                    return false;
            }
        }

        return true;
    }

	/// <summary>
	/// Starts a countdown of nSec seconds on SecTimer events that broadcasts the remaining seconds
	/// as "tomorrowRewardSec" on every tick. The final 0 is broadcast before the listener removes
	/// itself, so listeners see the end. Calling it again adds another listener, and both then
	/// lower the same field.
	/// </summary>
	public void setTomowrrowRewardCount(int nSec)
	{
        _currentTomorrowRewardSec = nSec;

        startSecTimer();

		EventManager.addEventListener("SecTimer", (ZEvent e) => {
            

            _currentTomorrowRewardSec -= (int)e._data;
            if (_currentTomorrowRewardSec <= 0)
            {
                _currentTomorrowRewardSec = 0;
            }

            EventManager.dispatchEvent("tomorrowRewardSec", new ZEvent(_currentTomorrowRewardSec));

            if (_currentTomorrowRewardSec == 0)
            {
                EventManager.removeEventListener(e);
            }
        });
	}

    /// <summary>
    /// Counts RouletteProgTime down on SecTimer events and stops at 0, but the listener is never
    /// removed and stays for the session. Being static it cannot start OneSecTimer itself, so it
    /// only ticks once startSecTimer has been called.
    /// </summary>
    public static void setRouletteProgTime(int nSec)
    {
        RouletteProgTime = nSec;

        EventManager.addEventListener("SecTimer", (ZEvent e) => {

            RouletteProgTime -= (int)e._data;
            if (RouletteProgTime < 0)
            {
                RouletteProgTime = 0;
            }

        });
    }

    /// <summary>
    /// Guards startSecTimer so OneSecTimer is started at most once per instance; otherwise every
    /// call would add another coroutine and each second would be counted several times.
    /// </summary>
    bool isstartSecTimer = false;
	public void startSecTimer()
	{
        if ( isstartSecTimer == true )
            return;
        isstartSecTimer = true;
		StartCoroutine( "OneSecTimer" );
	}

	/// <summary>
	/// Raises "SecTimer" with 1 at once, then once per second for as long as the instance runs;
	/// every countdown in this class is driven by these events.
	/// </summary>
	IEnumerator OneSecTimer()
	{
		while(true)
		{
            EventManager.dispatchEvent("SecTimer", new ZEvent(1));
			yield return new WaitForSeconds(1.0f);
		}

	}

    /// <summary>
    /// On pause it records Time.realtimeSinceStartup. On resume it dispatches one SecTimer event
    /// carrying the whole seconds paused, so the countdowns catch up. For example, a 95.7-second
    /// pause gives a tick of 95. A resume without a recorded pause (_sleepTime at -1) dispatches
    /// nothing.
    /// </summary>
    void OnApplicationPause( bool isPause )
    {
        if( isPause == false )
        {
            if ( _sleepTime != -1f )
            {
                int nTime = ( int ) ( Time.realtimeSinceStartup - _sleepTime );
                EventManager.dispatchEvent( "SecTimer", new ZEvent( nTime ) );
                _sleepTime = -1f;
                TELSAVAN.Log( "OnApplicationAwake : " + nTime );
            }
        }
        else
        {
            _sleepTime = Time.realtimeSinceStartup;
        }
    }
}
