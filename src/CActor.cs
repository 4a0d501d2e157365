/*
 * Drives one battle or field character in Unity. Awake wires up the shadow, indicator, camera and
 * dummy child objects, and OnEnable starts a coroutine state machine (UpdateFSM) whose State_
 * methods mostly loop until executeState is replaced. A combat turn starts in TurnOnAttackStart,
 * which computes every target's per-hit damage up front. Animation event keys (On_EventKey_HIT and
 * its siblings) then deliver each hit through TurnOnHit and TurnOnHitEnd on the targets, and
 * TurnOnCompleted waits for the attack and action flags to clear. Equipment slots feed
 * CalcEquipedStat, while passive, state, leader, VIP and guild effects adjust Status around a
 * battle; other helpers project positions into UI space, flash hit colours, take face and profile
 * snapshots, and drop loot on death.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class CActor : MonoBehaviour {
    /// <summary>
    /// Named transforms under this object (head, body and the attach points named by key effects).
    /// Created once in ResetDummys, rescanned on demand, and looked up by name for effects and
    /// screen positions.
    /// </summary>
    protected DummObjects dummys;

    protected GameObject shadow;
    protected GameObject indicate;
    /// <summary>
    /// Child cameras found and disabled in Awake; ProfileShot enables pcamera for full shots, and
    /// icamera is only exposed through ICamera.
    /// </summary>
    protected GameObject pcamera;
    protected GameObject icamera;

    /// <summary>
    /// Nickname label created lazily by ShowNickname; OnDestroy destroys it explicitly together
    /// with this actor.
    /// </summary>
    protected GameObject labelObj;
    protected Label_Nickname lblNickname;

    /// <summary>
    /// Last position passed to StartSpawn, before ground snapping.
    /// </summary>
    protected Vector3 spawnPosition;
    private GameObject fcamera;
    protected OnCamera onCamera;

    // for lod
    public bool IsBecameVisible = false;

    public CStatus Status;
    public CBaseStat Stat;
    /// <summary>
    /// Cached layer of the renderer objects. -1 means it hasn't been read yet, in which case
    /// GetLayerMask takes the root GameObject's layer.
    /// </summary>
    private int layerMask = -1;
    protected bool isActive = true;
    protected bool isVisible = true;
    /// <summary>
    /// Position before the last StartSpawn, restored by PrevPos.
    /// </summary>
    private Vector3 prevPos = new Vector3();

    //
    // for color effect
    //
    private Color hitColor;
    /// <summary>
    /// Toon-shader renderers and their original _Color values, kept index-aligned by
    /// InitColorEffect. Both are null when no such renderer exists, which also makes the flash
    /// methods rebuild them on the next call.
    /// </summary>
    private List<Renderer> h_renderers;
    private List<Color> h_colors;

    //
    // Head Up Status
    //
    private GameObject headUpObj;
    /// <summary>
    /// Head-up HP bar component. It is null unless HeadUpStatus(true) was called, so every HP or
    /// slot update checks it first.
    /// </summary>
    private HeadUpStatus HUPStatus;

    //
    // TargetMark
    //
    protected GameObject arrowObj;
    protected TargetMark targetMark;

    //
    // for Profile Shot
    //
    public bool isProfile = false;
    /// <summary>
    /// Position saved when a profile shot starts and restored when it ends, because ProfilePosition
    /// moves the actor meanwhile.
    /// </summary>
    private Vector3 srcPosition;
    private GameObject tcamera;
    /// <summary>
    /// 128x128 portrait reused by FaceSnapShot and Shot. The face camera's render setup runs only
    /// while this is still null.
    /// </summary>
    private Texture2D pFaceTexture;

    /// <summary>
    /// Raised when the portrait is stale, by RemoveFace and by weapon or armor changes. Shot clears
    /// it, and GetFaceTexture re-renders only while it is set or no texture exists.
    /// </summary>
    [HideInInspector]
    public bool bNeedFaceSnapRefresh = true;
    /// <summary>
    /// Layer saved by ProfileShot on activation; -1 makes deactivation fall back to the Player
    /// layer.
    /// </summary>
    private int _saveLayerMask = -1;

    //
    // Chat Action
    //
    protected string chatAction = string.Empty;
    /// <summary>
    /// emoAction always holds the latest requested chat action, while chatAction holds the one
    /// State_JustAni is playing. A mismatch makes that state switch to the newer clip.
    /// </summary>
    protected string emoAction = string.Empty;

    //
    // for State Effect - Action
    //
    private GameObject SE_EffectObj = null;
    /// <summary>
    /// Clip that the stun or sleep state plays; Reaction_StateEffect sets it before switching
    /// state.
    /// </summary>
    private string SE_AnimClip = string.Empty;

    //
    // Battle
    //
    protected Func<bool, IEnumerator> On_DieComplete = null;
    protected Vector3 revivalPosition;
    protected Quaternion revivalRotation;

    /// <summary>
    /// Field initializers already create these collections; the constructor sets them again and
    /// registers the instance with PlayerHeros, which OnDestroy undoes.
    /// </summary>
    public CActor() {
        playAnimation = string.Empty;
        nextAnimation = string.Empty;
        endAniEvent = string.Empty;

        prev_key = String.Empty;
        _keyNum = String.Empty;

        SkillInfoList = new List<SkillInfo>();
        SkillItems = new List<SkillItem>();

        LeaderEffectList = new List<CLeaderEffect>();

        StatAmpEffectList = new List<CStatAmpEffect>();
        PassiveSkillQueue = new Queue<PassiveEffectInfo>();
        PassiveEffectList = new List<CPassiveEffect>();
        StateEffectList = new List<CStateEffect>();

        EffectItemList = new List<IconInfo>();
        effectLabelList = new Queue<EffectLabel>();

        _AttackerList = new List<CActor>();

        attackType = string.Empty;
        EquipmentItems = new Dictionary<EquipSlot, EquipItem>();
        actions = new Dictionary<string, StateDelegator>();
        actionAnim = string.Empty;
        idleAnim = string.Empty;

        PlayerHeros.AddCreated( this );
    }

    /// <summary>
    /// Camera component of the pcamera child, or null when Awake found no such child.
    /// </summary>
    public Camera PCamera {
        get {
            if ( pcamera == null ) {
                return null;
            }
            else {
                return pcamera.GetComponent<Camera>();
            }
        }
    }

    /// <summary>
    /// Resolved lazily through the virtual FindFaceCamera, which does nothing in this class, so the
    /// getter keeps returning null unless a subclass or the setter fills fcamera.
    /// </summary>
    public GameObject FaceCam {
        get {
            if ( fcamera == null ) {
                FindFaceCamera();
            }
            return fcamera;
        }
        set {
            this.fcamera = value;
        }
    }

    public Camera ICamera {
        get {
            if ( icamera == null ) {
                return null;
            }
            else {
                return icamera.GetComponent<Camera>();
            }
        }
    }

    /// <summary>
    /// Decided purely by the GameObject's name; renaming the object changes this and also whether
    /// OnEnable starts movement sync.
    /// </summary>
    public bool IsPlayer {
        get {
            if ( this.gameObject.name == "Player" ) {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Returns the Value of the attribute relation between this actor's ATTR and the target's. It
    /// reads the entry without a null check, so the pair must exist in AttrClassData;
    /// ShowTargetMark handles a missing pair by falling back to Same.
    /// </summary>
    public float GetSynastry (CActor _target) {
        AttrClassInfo info = AttrClassData.GetData( Status.ATTR, _target.Status.ATTR );

        return info.Value;
    }

    /// <summary>
    /// Hook for subclasses to locate the face camera and assign fcamera; called from Awake and from
    /// the FaceCam getter while fcamera is null.
    /// </summary>
    protected virtual void FindFaceCamera() {
	}

    /// <summary>
    /// Prepares child helpers before any state runs. The shadow and indicator follow the foot bone
    /// through Footstepfix, dummies are indexed, the snapshot cameras stay off until needed, and
    /// the six equipment slots are created empty.
    /// </summary>
    protected virtual void Awake() {
        Transform trShadow = Utils.FindTransform( transform, "Shadow" );
        Transform BipFoot = Utils.FindTransform( this.transform, "Bip01 Footsteps" );
        if ( trShadow != null ) {
            this.shadow = trShadow.gameObject;
            this.shadow.layer = LayerMask.NameToLayer( "Character" );
            Footstepfix fix = this.shadow.AddComponent<Footstepfix>();
            fix.Init( this, BipFoot );
        }
        
        Transform trIndicate = Utils.FindTransform( transform, "Indicate" );
        if ( trIndicate != null ) {
            this.indicate = trIndicate.gameObject;
            // The Indicate root only serves to find its Indicade_Ally child, which becomes the
            // toggled indicator. Its gameObject is read without a null check, so any prefab with
            // an Indicate object must contain that child.
            this.indicate = trIndicate.FindChild("Indicade_Ally").gameObject;
            this.indicate.layer = LayerMask.NameToLayer( "Character" );
            this.indicate.SetActive( false );
            Footstepfix fix = this.indicate.AddComponent<Footstepfix>();
            fix.Init( this, BipFoot );
        }
        
        ResetDummys();

        Transform trPcamera = transform.FindChild( "pcamera" );
        // The bool cast uses Unity's Object truth test, which is false for a missing or destroyed
        // transform.
        if ( ( bool )trPcamera ) {
            pcamera = trPcamera.gameObject;
            // Turned off so the camera doesn't render every frame; pcamera is enabled later only
            // by ProfileShot.
            pcamera.GetComponent<Camera>().enabled = false;
            AutoResolution.SetResolution( pcamera, false );
        }

        Transform trIcamera = transform.FindChild( "icamera" );
        if ( ( bool )trIcamera ) {
            icamera = trIcamera.gameObject;
            icamera.GetComponent<Camera>().enabled = false;
            AutoResolution.SetResolution( icamera, false );
        }

        FindFaceCamera();

        this.isActive = true;
        this.partySlot = null;
        // Adds the six slot keys with null values. Dictionary.Add throws on a repeated key, so
        // this must run only once per instance.
        InitEquipmentItems();
    }

    /// <summary>
    /// Destroys the separately instantiated nickname label and unregisters the actor from
    /// PlayerHeros, pairing with the constructor.
    /// </summary>
    void OnDestroy() {
        if ( labelObj != null ) {
            Destroy( labelObj );
        }
        PlayerHeros.RemoveCreated( this );
    }

    /// <summary>
    /// Unity stops an object's coroutines when it is deactivated, so each enable restarts the state
    /// machine from State_Start, along with the end-of-animation watcher.
    /// </summary>
    void OnEnable() {
        StartCoroutine( UpdateFSM( State_Start ) );
        StartCoroutine( CheckEndAnimation() );
        
        // Only the object named Player streams its transform, and only in state-sync mode.
        if (gameObject.name=="Player" && GameSetting.MoveSyncType == MoveSyncType.StateSync ){
            StartCoroutine( UpdateTransform() );
        }
        
    }
    
    /// <summary>
    /// Renderer visibility callbacks keep IsBecameVisible current for level-of-detail checks.
    /// </summary>
    protected void OnBecameVisible() {
        this.IsBecameVisible = true;
    }
    protected void OnBecameInvisible() {
        this.IsBecameVisible = false;
    }
    
    /// <summary>
    /// Polls at ServerValueListData.MoveSyncRate and sends a move request, with the player's
    /// controller velocity, only when position or rotation changed since the last send. Nothing is
    /// sent while a profile shot is active or before lobby entry has completed.
    /// </summary>
    IEnumerator UpdateTransform()
    {
        Vector3 velocity = Vector3.zero;
        // These locals shadow the prevPos field and track only the last pose that was transmitted.
        Vector3 prevPos = transform.position;
        Quaternion prevRot = transform.rotation;
        
        while( true )
        {
            if( PlayerHeros.Player != null && 
                PlayerHeros.Player.isProfile == false && 
                ClientNet.webSocket.LobbyIsCompleteEntry == true){
                
                velocity = PlayerHeros.Player.CControllerVelocity;
                
                if ( prevPos != transform.position ||
                        prevRot != transform.rotation){
                    ClientNet.webSocket.REQ_CharMove( PlayerHeros.Player.Status.CHARID,
                                                        transform.position,
                                                        velocity,
                                                        transform.rotation);
                         
                    prevPos = transform.position;
                    prevRot = transform.rotation;
                }
            }
            
            // The rate is read on every loop, so a changed server value takes effect at the next
            // wait.
            yield return new WaitForSeconds( ServerValueListData.MoveSyncRate );
        }
    }
    
    
    /// <summary>
    /// true keeps skinned meshes updating their bounds and the legacy Animation playing while off
    /// screen; false lets animation culling follow renderer visibility.
    /// </summary>
    public void UpdateWhenOffscreen( bool active ) {
        var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        
        for ( var i = 0; i < renderers.Length; i++ ) {
            renderers[i].updateWhenOffscreen = active;
        }
        
        if ( active ) {
            animation.cullingType = AnimationCullingType.AlwaysAnimate;
        }
        else {
            animation.cullingType = AnimationCullingType.BasedOnRenderers;
        }
    }

    /// <summary>
    /// Puts every renderer object on the Character layer, with shadow casting and light probes on
    /// and shadow receiving off.
    /// </summary>
    public void InitRenderObject() {
        var renderers = GetComponentsInChildren<Renderer>();
        for ( var i = 0; i < renderers.Length; i++ ) {
            renderers[i].gameObject.layer = LayerMask.NameToLayer( "Character" );
            renderers[i].renderer.castShadows = true;
            renderers[i].renderer.receiveShadows = false;

            renderers[i].useLightProbes = true;
        }
    }

    public void ShowRenderObject( bool active ) {
        var renderers = GetComponentsInChildren<Renderer>();
        for ( var i = 0; i < renderers.Length; i++ ) {
            renderers[i].enabled = active;
        }
    }

    /// <summary>
    /// Swaps only materials whose shader name contains Toon. Reading renderer.material gives each
    /// renderer its own material instance, so shared material assets are not modified.
    /// </summary>
    public void ChangeShader( string shaderName ) {
        var renderers = GetComponentsInChildren<Renderer>();
        for ( var i = 0; i < renderers.Length; i++ ) {
            if ( renderers[i].renderer.material.shader.name.Contains("Toon") ) {
                renderers[i].renderer.material.shader = Shader.Find(shaderName);
            }
        }
    }

    public void ChangeLayerMask( string layer ) {
        ChangeLayerMask( LayerMask.NameToLayer( layer ) );
    }

    /// <summary>
    /// Sets the layer on each object that owns a Renderer, not on the root. The layer is also
    /// cached for GetLayerMask, so Shot and ProfileShot can restore it.
    /// </summary>
    public void ChangeLayerMask( int layer ) {
            
        layerMask = layer;
        
        var renderers = this.gameObject.GetComponentsInChildren<Renderer>();
        for ( int i = 0; i < renderers.Length; i++ ) {
            renderers[i].gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Returns the cached layer, seeding it from the root object's layer on first use.
    /// </summary>
    public int GetLayerMask() {
        if ( layerMask == -1 ) {
            layerMask = this.gameObject.layer;
        }

        return layerMask;
    }
    
    /// <summary>
    /// Does nothing when the actor is already in the requested state. Otherwise, on activation it
    /// plays idle_01, then toggles the nickname and shadow before the GameObject itself.
    /// </summary>
    public virtual void SetActive( bool active ) {
        
        if ( isActive == active ) {
            return;
        }

        isActive = active;
        if ( active ) {
            if (this.animation) {
                this.animation.Play( "idle_01" );
            }
            else {
                TELSAVAN.Log("animation not found! : " + this.gameObject.name);
            }
            ShowNickname( true );
            ShowShadow( true );
        }
        else {
            ShowNickname( false );
            ShowShadow( false );
        }

        // Deactivation also halts the state machine coroutines; OnEnable restarts them from
        // State_Start when the object comes back.
        this.gameObject.SetActive( active );
    }

    /// <summary>
    /// Unlike SetActive, this keeps the object and its coroutines running and only hides or shows
    /// the renderers, nickname and shadow; isVisible records the request.
    /// </summary>
    public virtual void SetVisible( bool visible ) {
        
        isVisible = visible;
        ShowNickname( isVisible );
        ShowShadow( isVisible );
        var renderers = this.gameObject.GetComponentsInChildren<Renderer>();
        for ( int i = 0; i < renderers.Length; i++ ) {
            renderers[i].enabled = isVisible;
        }
    }

    /// <summary>
    /// Uniform scale. GetBodyPosToScreen divides the anchor height by localScale.y to compensate
    /// for it.
    /// </summary>
    public void SetSize( float s ) {
        transform.localScale = new Vector3( s, s, s );
    }

    public Vector3 CurPosition {
        get { return transform.position; }
    }

    /// <summary>
    /// Moves to pos and remembers the old position for PrevPos. It then snaps the height to the
    /// ground unless CheckGroundY is off.
    /// </summary>
    public void StartSpawn( Vector3 pos ) {
        prevPos = transform.position;
        transform.position = pos;
        spawnPosition = pos;
        transform.position = GetGroundY( this, transform.position );
    }
    
    public void PrevPos(){
        transform.position = prevPos;
    }

    /// <summary>
    /// Turns the actor toward the main camera in the horizontal plane only: the camera point's y is
    /// flattened to the actor's own height before the rotation is built.
    /// </summary>
    public void SetMyInfoPose() {
        Vector3 tarpos = PlayerControlManager.MainCamera.transform.position;
        tarpos.y = transform.position.y;
        Vector3 dis = tarpos - transform.position;
        dis = dis.normalized;
        Quaternion rot = Quaternion.LookRotation( dis, Vector3.up );
        transform.rotation = rot;
    }

    /// <summary>
    /// An empty or unknown type returns the transform position. head reads the head dummy. body
    /// uses the cameraTo child for Hero-tagged objects, or one unit above the feet for anything
    /// else.
    /// </summary>
    public Vector3 GetPosition( string type = "" ) {
        Vector3 vec = transform.position;
        switch ( type ) {
        case "foot":
            vec = transform.position;
            break;

        case "head":
            vec = dummys.GetDummy( "head" ).position;
            break;

        case "body":
            if ( gameObject.CompareTag( "Hero" ) ) {
                vec = transform.FindChild("cameraTo").position;
            }
            else {
                vec = new Vector3( transform.position.x, transform.position.y + 1.0f, transform.position.z );
            }
            
            break;
        }

        return vec;
    }

    /// <summary>
    /// With percentage true, returns HP as a truncated whole percent of MaxHP: 250 of 1000 gives
    /// 25.
    /// </summary>
    public int CurHP( bool percentage = false ) {
        int hp = 0;
        if ( percentage ) {
            hp = (int)(((float)Status.HP / (float)Status.MaxHP) * 100);
        }
        else {
            hp = Status.HP;
        }
        return hp;
    }

    /// <summary>
    /// Maps the body anchor (the cameraTo child, else the body dummy) from main-camera viewport
    /// space into the UI camera's world space, with z set to 0. Returns zero when there is no main
    /// camera or no anchor.
    /// </summary>
    public Vector3 GetBodyPosToScreen() {
        Vector3 vec = Vector3.zero;
        if ( ( bool )Camera.main ) {

            Transform trTo = transform.FindChild( "cameraTo" );
            if ( trTo == null ) {
                trTo = dummys.GetDummy( "body" );
            }

            if ( trTo == null ) {
                return Vector3.zero;
            }

            Vector3 tv = trTo.position;
            // NGUI 의 프리팹 Scaling 으로 인하여 position 이 이상해져서 원상복귀함.
            tv.y /= this.transform.localScale.y;
            // World point to main-camera viewport, then viewport to UI world space; this two-step
            // mapping places UI widgets over the 3D actor.
            vec = Camera.main.WorldToViewportPoint( tv );
            vec = NGUIScene.GetCamera().ViewportToWorldPoint( vec );
            vec.z = 0.0f;
        }

        return vec;
    }

    /// <summary>
    /// Field mode uses the main camera; other modes prefer the battle camera and fall back to the
    /// main one. offset raises the head point in world units before projection. Returns zero when
    /// the head dummy is missing.
    /// </summary>
    public Vector3 GetHeadPosToScreen( CameraMode mode, float offset = 0.0f ) {
        Vector3 vec = Vector3.zero;
        Camera cmr = null;
        if ( mode == CameraMode.Field ) {
            cmr = Camera.main;
        }
        else {
            if (PlayerControlManager.BattleCamera != null)
                cmr = PlayerControlManager.BattleCamera.GetComponent<Camera>();
            else
                cmr = Camera.main;
        }

        if ( cmr != null ) {
            Transform trHead = dummys.GetDummy( "head" );
            if ( trHead != null ) {
                Vector3 tv = trHead.position;
                tv.y += offset;
                vec = cmr.WorldToViewportPoint( tv );
                vec = NGUIScene.GetCamera().ViewportToWorldPoint( vec );
                vec.z = 0.0f;
            }
            else {
                TELSAVAN.Log( "head dummy is null!!!" );
            }
        }

        return vec;
    }

    /// <summary>
    /// Same projection as GetHeadPosToScreen, for any GetPosition anchor. Non-field modes read the
    /// battle camera with no fallback, so it must exist.
    /// </summary>
    public Vector3 GetPosToScreen( CameraMode mode, string type ) {
        Vector3 vec = Vector3.zero;
        Camera cmr = null;
        if ( mode == CameraMode.Field ) {
            cmr = Camera.main;
        }
        else {
            cmr = PlayerControlManager.BattleCamera.GetComponent<Camera>();
        }

        if ( ( bool )cmr ) {
            Vector3 tv = GetPosition( type );
            vec = cmr.WorldToViewportPoint( tv );
            vec = NGUIScene.GetCamera().ViewportToWorldPoint( vec );
            vec.z = 0.0f;
        }
        return vec;
    }

    /// <summary>
    /// Creates the dummy index once, then rescans the hierarchy on every call so that transforms
    /// added since the last scan are found.
    /// </summary>
    public void ResetDummys() {
        if ( dummys == null ) {
            this.dummys = new DummObjects();
            this.dummys.Init( transform );
        }

        this.dummys.FindDummysInObject( transform );
    }

    public void OutputDummyList() {
        if ( dummys != null ) {
            dummys.DummyList();
        }
    }

    public Transform GetDummy( string dummyName ) {
        return dummys.GetDummy( dummyName );
    }

    /// <summary>
    /// HealDec effects may lower hp first, and the label shows the reduced amount. HP is then
    /// clamped to 0..MaxHP and copied to HP_t; for example, MaxHP 1000, HP 950 and a heal of 100
    /// give 1000.
    /// </summary>
    public void HitHealEffect( int hp, bool isCri = false, bool isField = false ) {
        hp = StateEffect_OnHealDec( hp );
        HitLabelEffect( "heal", hp, isCri, isField );
        Status.HP += hp;
        Status.HP = Mathf.Clamp( Status.HP, 0, Status.MaxHP );
        Status.HP_t = Status.HP;
        if ( HUPStatus != null ) {
            HUPStatus.SetHP();
        }
    }

    /// <summary>
    /// Flashes the hit colour, shows the damage label, updates the head-up bar and rechecks HP- and
    /// crit-triggered passives. It does not subtract HP itself.
    /// </summary>
    public void HitDamageEffect( int damage, bool isCri = false, bool isField = false ) {
        StartCoroutine ( HitColorEffect() );

        CStateEffect se = null;
        // A zero hit while a Barrier is active is shown as translated text rather than the number
        // 0.
        if( damage == 0 ){
            se = StateEffectList.Find( item => item.Id == "Barrier" );
        }

        if( se != null ){
            string msg = LocalizeManager.Translate("흡수") + "!";
            HitLabelEffect( "damage", msg, isField, 1.5f );
        }else{
            HitLabelEffect( "damage", damage, isCri, isField );
        }

        if ( HUPStatus != null ) {
            HUPStatus.SetDamage( damage );
        }

        // Health passives fire once HP falls below half (see CheckPassiveCondition); crit passives
        // fire only when this hit was critical.
        CheckPassiveCondition( "Health" );
        if ( isCri ) {
            CheckPassiveCondition( "Cri_Dmg" );
        }
    }

    /// <summary>
    /// Text overload for messages. It takes the Label_HITg prefab from the pool and anchors the
    /// label at the head.
    /// </summary>
    public void HitLabelEffect( string type, string text, bool isField = false, float size = 1.5f ) {
        Label_HIT lDAMAGE;

        lDAMAGE = Label_HITPool.GetLabel( "Label_HITg" );
        if ( isField ) {
            lDAMAGE.Effect( type, text, GetHeadPosToScreen( CameraMode.Field ), size );
        }
        else {
            lDAMAGE.Effect( type, text, GetHeadPosToScreen( CameraMode.Battle ), size );
        }
    }
    /// <summary>
    /// Numeric overload. Zero damage and immune labels use the Label_HITg prefab, everything else
    /// uses Label_HIT, and the label is placed over the head through the field or battle camera.
    /// </summary>
    public void HitLabelEffect( string type, int hp = -1, bool isCri = false, bool isField = false ) {
        string prefab_name = "Label_HIT";
        if ( type == "damage" && hp == 0 ) {
            prefab_name = "Label_HITg";
        }
        else if ( type == "immune" ) {
            prefab_name = "Label_HITg";
		}

        Label_HIT lDAMAGE;
        lDAMAGE = Label_HITPool.GetLabel( prefab_name );
        if ( isField ) {
            lDAMAGE.Effect( type, hp, isCri, GetHeadPosToScreen( CameraMode.Field ), 2.0f );
        }
        else {
            lDAMAGE.Effect( type, hp, isCri, GetHeadPosToScreen( CameraMode.Battle ), 2.0f );
        }
    }

    /// <summary>
    /// Collects only Toon-shader renderers and their original _Color so a flash can be undone. With
    /// none found, both lists become null and the next flash call retries the scan.
    /// </summary>
    public void InitColorEffect() {
        h_colors = new List<Color>();
        h_renderers = new List<Renderer>();

        Renderer[] ren = GetComponentsInChildren<Renderer>();
        for ( int i=0; i<ren.Length; i++ ) {
            if ( ren[i].material.shader.name.Contains("Toon") ) {
                h_colors.Add( ren[i].material.GetColor( "_Color" ) );
                h_renderers.Add( ren[i] );
            }
        }

        if ( h_renderers.Count > 0 ) {
            if ( h_colors.Count > 0 ) {
                hitColor = Color.white;
            }
        }
        else {
            h_renderers = null;
            h_colors = null;
        }
    }
    /// <summary>
    /// Restores each tracked renderer's original colour, skipping entries whose renderer or
    /// material is gone.
    /// </summary>
    public void ResetColorEffect() {
        if ( h_renderers != null && h_renderers.Count > 0 ) {
            for ( int i=0; i<h_renderers.Count; i++ ) {
                if ( h_renderers[i] != null && h_renderers[i].material != null ) {
                    h_renderers[i].material.SetColor( "_Color", h_colors[i] );
                }
            }
            hitColor = Color.white;
        }
    }

    /// <summary>
    /// Paints every tracked renderer with color and remembers it as hitColor. It does nothing until
    /// InitColorEffect has found renderers.
    /// </summary>
    public void HitColorEffect( Color color ) {
        if ( h_renderers != null && h_renderers.Count > 0 ) {
            for ( int i=0; i<h_renderers.Count; i++ ) {
                if ( h_renderers[i] != null && h_renderers[i].material != null ) {
                    h_renderers[i].material.SetColor( "_Color", color );
                }
            }
            hitColor = color;
        }
    }

    /// <summary>
    /// Flash sequence: reset, paint red, wait 0.14 s, reset. If the final restore throws, the lists
    /// are dropped so the next flash rebuilds them.
    /// </summary>
    public IEnumerator HitColorEffect() {
        if ( h_renderers == null ) {
            InitColorEffect();
        }

        ResetColorEffect();
        HitColorEffect( Color.red );

        yield return new WaitForSeconds( 0.14f );

        try {
            ResetColorEffect();
        } catch ( Exception ex ) {
            TELSAVAN.LogError( "HitColorEffect = " + ex.Message );
            h_renderers = null;
        }
    }

    /// <summary>
    /// White restores the original colours; any other colour tints all tracked renderers until the
    /// next reset.
    /// </summary>
    public void DimmedColorEffect( Color color ) {
        if ( h_renderers == null ) {
            InitColorEffect();
        }

        if ( color == Color.white ) {
            ResetColorEffect();
        }
        else {
            HitColorEffect( color );
		}
    }

    /// <summary>
    /// Creates the nickname label on first show, tinted differently for NPC-tagged actors, and
    /// afterwards only toggles it. Hiding never destroys it.
    /// </summary>
    public virtual void ShowNickname( bool active ) {
        if ( active ) {
            if ( labelObj == null ) {
                labelObj = ( GameObject )Resources.Load( "Prefabs/Label_Nickname", typeof( GameObject ) );
                labelObj = ( GameObject )GameObject.Instantiate( labelObj );
                lblNickname = labelObj.GetComponent<Label_Nickname>();

                if ( gameObject.CompareTag( "NPC" ) ) {
                    lblNickname.Color( "2896D7" );
                    lblNickname.Text( this, Status.NAME );
                }
                else {
                    lblNickname.Color( "ffffff" );
                    lblNickname.Text( this, Status.NAME );

                }
            }

            if ( labelObj != null && labelObj.activeSelf == false ) {
                labelObj.SetActive( true );
            }
        }
        else {
            if ( labelObj != null ) {
                labelObj.SetActive( false );
            }
        }
    }

    /// <summary>
    /// Does nothing until ShowNickname has created the label.
    /// </summary>
    public virtual void ShowStatusIcon( string iconType = "" ) {
        if ( lblNickname ) {
            lblNickname.SetIcon( iconType );
        }
    }

    /// <summary>
    /// Logs a warning instead of failing when Awake found no Shadow child.
    /// </summary>
    public void ShowShadow( bool active ) {
        if ( shadow ) {
            shadow.SetActive( active );
        }
        else {
            Debug.LogWarning ("shadow is null");
        }
    }

    /// <summary>
    /// A dead actor (HP at or below 0) never shows the indicator, whatever active says. SetActive
    /// is called only when the state actually changes.
    /// </summary>
    public void ShowIndicate( bool active ) {
        if ( Status.HP <= 0 ) {
            active = false;
        }
        
        if ( indicate != null && indicate.activeSelf != active ) {
            indicate.SetActive( active );
        }
    }

    /// <summary>
    /// true instantiates a fresh HeadUpStatus bound to this actor and draws the current HP; false
    /// destroys the object and clears the reference.
    /// </summary>
    public void HeadUpStatus( bool active ) {
        if ( active ) {
            headUpObj = ( GameObject )Instantiate( Resources.Load( "Prefabs/HeadUpStatus" ) );
            HUPStatus = headUpObj.GetComponent<HeadUpStatus>();
            HUPStatus.SetTarget(this);
            HUPStatus.SetHP();
        }
        else {
            if ( headUpObj ) {
                Destroy( headUpObj );
                headUpObj = null;
            }
        }
    }
    /// <summary>
    /// Hides or shows the existing head-up object without destroying it.
    /// </summary>
    public void ShowHUStatus( bool show ) {
        if ( headUpObj ) {
            headUpObj.SetActive( show );
        }
    }

    /// <summary>
    /// Returns the target arrow only while it is visible, so callers can test whether the actor is
    /// being targeted.
    /// </summary>
    public GameObject IsTargetting() {
        if ( arrowObj != null && arrowObj.activeSelf ) {
            return arrowObj;
        }
        return null;
    }

    /// <summary>
    /// Creates the arrow once and keeps it hidden between uses. The relation is computed only when
    /// the arrow turns on: the attacker's attribute against this actor's, Same when the table has
    /// no entry, and empty when there is no attacker.
    /// </summary>
    public void ShowTargetMark( bool active, CActor _attacker ) {
        if ( active ) {
            if ( arrowObj == null ) {
                arrowObj = ( GameObject )Instantiate( Resources.Load( "Prefabs/ArrowMark" ) );
                targetMark = arrowObj.AddComponent<TargetMark>();
                arrowObj.SetActive( false );
            }

            if ( !arrowObj.activeSelf ) {
                arrowObj.SetActive( true );
                if ( targetMark != null ) {
                    string relation = string.Empty;
                    if ( _attacker != null ) {
                        AttrClassInfo info = AttrClassData.GetData( _attacker.Status.ATTR, Status.ATTR );
                        if ( info != null ) {
                            relation = info.Type;
                        }
                        else {
                            relation = "Same";
                        }
                    }
                    targetMark.SetTarget( this, relation, true );
                }
            }
        }
        else {
            if ( arrowObj ) {
                arrowObj.SetActive( false );
            }
        }
    }

    public void RemoveFace() {
        bNeedFaceSnapRefresh = true;
    }

    /// <summary>
    /// Activates the actor, and on first use sets up the face camera to render only the SnapShot
    /// layer into a 128x128 render texture. It forces idle_01 before capturing so the portrait
    /// doesn't catch another pose.
    /// </summary>
    public void FaceSnapShot( Action<Texture2D> onMake = null ) {
        SetActive( true );

        Camera camera = FaceCam.GetComponent<Camera>();
        if ( pFaceTexture == null ) {
            pFaceTexture = new Texture2D( 128, 128, TextureFormat.ARGB32, false );
            pFaceTexture.filterMode = FilterMode.Bilinear;
            pFaceTexture.wrapMode = TextureWrapMode.Clamp;
            RenderTexture texRender = new RenderTexture( 128, 128, 16);

            camera.clearFlags = CameraClearFlags.SolidColor;

            texRender.filterMode = FilterMode.Bilinear;
            texRender.wrapMode = TextureWrapMode.Clamp;
            camera.cullingMask = 1 << LayerMask.NameToLayer( "SnapShot" );
            camera.nearClipPlane = 0.01f;
            camera.farClipPlane = 20f;
            camera.targetTexture = texRender;
        }

        if ( playAnimation == string.Empty ) {
            playAnimation = "idle_01";
            animation.Play( playAnimation );
            Shot( onMake );
        }
        else if ( playAnimation != "idle_01" ) {
            string currentAnim = playAnimation;
            playAnimation = "idle_01";
            animation.Play( playAnimation );
            animation.Rewind();
            DelayedCall.delayCall( this.gameObject, 0.1f, () => {
                Shot( onMake );
                if ( !string.IsNullOrEmpty( currentAnim ) ) {
                    animation.Play( currentAnim );
                }
            } );
        }
        else {
            Shot( onMake );
        }
    }

    /// <summary>
    /// Temporarily moves the renderers to the SnapShot layer and activates the object, then renders
    /// the face camera once and copies its render texture into pFaceTexture. Afterwards it restores
    /// activity and layer and passes the texture to onMake.
    /// </summary>
    public void Shot( Action<Texture2D> onMake = null ) {
        bool prev = isActive;

        Camera camera = FaceCam.GetComponent<Camera>();
        // Read before the layer change so the original layer can be restored afterwards.
        int origLayerMask = GetLayerMask();
        this.gameObject.SetActive( true );
        ChangeLayerMask( "SnapShot" );
        camera.enabled = true;
        camera.Render();
        // ReadPixels copies from the active render texture, so the camera's target is made active
        // just around the read and cleared again.
        RenderTexture.active = camera.targetTexture;
        pFaceTexture.ReadPixels( new Rect( 0.0f, 0.0f, 128, 128 ), 0, 0 );
        pFaceTexture.Apply();

        RenderTexture.active = null;
        camera.enabled = false;
        bNeedFaceSnapRefresh = false;

        // prev is the isActive flag rather than the GameObject's activeSelf, so the object ends up
        // matching SetActive's last request.
        this.gameObject.SetActive( prev );

        if ( origLayerMask == -1 ) {
            ChangeLayerMask( "Player" );
        }
        else {
            ChangeLayerMask( origLayerMask );
        }

        if ( onMake != null ) {
            onMake( pFaceTexture );
        }
    }

    /// <summary>
    /// Reuses the cached portrait unless it is flagged stale or missing. onMake may run later when
    /// FaceSnapShot delays the capture.
    /// </summary>
    public void GetFaceTexture( Action<Texture2D> onMake = null ) {
        if ( bNeedFaceSnapRefresh || pFaceTexture == null ) {
            FaceSnapShot( onMake );
        }
        else if ( onMake != null ) {
            onMake( pFaceTexture );
        }
    }

    public enum ShotType {
        FullShot,
        NearShot,
        FaceShot,

    }

    /// <summary>
    /// Toggles a profile render. FullShot uses pcamera and FaceShot the face camera; with no
    /// camera, or when already in the requested state, nothing happens. Turning on points the
    /// camera at the SnapShot layer, assigns a render target (a fresh copy of the MemberShot asset
    /// when none is given) and saves position and layer. Turning off restores both and releases the
    /// target.
    /// </summary>
    public void ProfileShot( bool active, RenderTexture ptexture, ShotType shotType = ShotType.FullShot ) {

        switch( shotType ){
            case ShotType.FullShot:
                tcamera = this.pcamera;
                break;
            case ShotType.FaceShot:
                tcamera = this.fcamera;
                break;
        }

        if ( tcamera == null ) {
            return;
        }

        if ( isProfile == active ) {
            return;
        }

        isProfile = active;

        Camera camera = tcamera.GetComponent<Camera>();

        if ( isProfile ) {
            camera.clearFlags = CameraClearFlags.SolidColor;

            camera.cullingMask = 1 << LayerMask.NameToLayer( "SnapShot" );
            camera.nearClipPlane = 0.01f;
            camera.farClipPlane = 20f;
            if ( ptexture == null ) {
                ptexture = ( RenderTexture )Resources.Load( "ProfileShot/MemberShot", typeof( RenderTexture ) );
                ptexture = ( RenderTexture )GameObject.Instantiate( ptexture );
            }
            
            // Releases the camera's previous target before switching, unless it is the same
            // texture.
            if (camera.targetTexture != ptexture && camera.targetTexture != null) {
                camera.targetTexture.Release();
            }
            
            camera.targetTexture = ptexture;

            camera.enabled = isProfile;
            srcPosition = transform.position;
            _saveLayerMask = GetLayerMask();
            ChangeLayerMask( "SnapShot" );
        }
        else {
            // -1 means the layer was never captured, so the actor goes back to the Player layer.
            if ( _saveLayerMask == -1 ) {
                ChangeLayerMask( "Player" );
            }
            else {
                ChangeLayerMask( _saveLayerMask );
            }
            transform.position = srcPosition;

            camera.enabled = isProfile;
            if ( camera.targetTexture != null ) {
                camera.targetTexture.Release();
            }
                
            camera.targetTexture = null;
            tcamera = null;
        }
    }

    /// <summary>
    /// While profiling, places actors 30 units apart on x by index; index 2 goes to (60, 0, 0).
    /// </summary>
    public void ProfilePosition( int index ) {
        if ( isProfile ) {
            transform.position = new Vector3( index * 30f, 0.0f, 0.0f );
        }
    }
    /// <summary>
    /// A zero vector counts as no position and is replaced with (0, -20, 0).
    /// </summary>
    public void ProfilePosition( Vector3 pos ) {
        if ( isProfile ) {
            if ( pos == Vector3.zero ) {
                pos = new Vector3( 0.0f, -20.0f, 0.0f );
            }
            transform.position = pos;
        }
    }

    /// <summary>
    /// Plays a chat emote only in Lobby, Worldmap or scenes whose name contains Dungeon, and
    /// ignores empty actions. The new action always updates emoAction, but chatAction only when no
    /// action is running, so State_JustAni can switch to the newer emote. noWeaponHide chooses
    /// State_JustAni over State_ChatAction.
    /// </summary>
    public void ChatAction( string action, bool noWeaponHide = false ) {
        if ( string.IsNullOrEmpty( action ) ) {
            return;
        }

        if ( Application.loadedLevelName != "Lobby" && Application.loadedLevelName != "Worldmap" && !Application.loadedLevelName.Contains( "Dungeon" ) ) {
            return;
        }

        TELSAVAN.LogWarning( action );

        switch ( action ) {
        case "!":
            break;

        case "?":
            break;
        }

        emoAction = action;
        TELSAVAN.Log( "CHAT ACTION : " + action );
        if ( chatAction == string.Empty ) {
            chatAction = action;
        }

        if ( noWeaponHide ) {
            executeState = State_JustAni;
        }
        else {
            executeState = State_ChatAction;
        }
    }

    public void BattleStand() {
        executeState = State_BattleStand;
    }

    public void FieldStand() {
        executeState = State_StandIdle;
    }

    /// <summary>
    /// Only stun and sleep effect types, matched by substring, change the state; any other type
    /// returns null without spawning anything. The optional effect object is placed at the head
    /// dummy and parented to this actor so it follows it.
    /// </summary>
    public GameObject Reaction_StateEffect( string se_type, string anim_clip, string effect_obj ) {
        SE_AnimClip = anim_clip;

        GameObject eobj = null;
        if ( se_type.Contains( "Stun" ) ) {
            executeState = State_StateEffect_Stun;
        }
        else if ( se_type.Contains( "Sleep" ) ) {
            executeState = State_StateEffect_Sleep;
        }
        else {
            return eobj;
        }

        if ( !StringExtension.IsNullOrEmpty( effect_obj ) ) {
            eobj = ResourceDB.GetInstance( effect_obj );
            if ( eobj != null ) {
                Transform dummy = GetDummy( "head" );
                eobj.transform.position = dummy.position;
                eobj.transform.parent = this.transform;
            }
            else {
                TELSAVAN.LogError( "se_effect is null!!!" );
            }
        }

        return eobj;
    }

    /// <summary>
    /// Attack hits interrupt only a standing, sleeping or stunned actor. An actor in any other
    /// state, such as mid-attack or dying, keeps that state.
    /// </summary>
    public virtual void Reaction_Hit( string reaction ) {
        switch ( reaction ) {
            case "BasicAttack":
            case "SkillAttack":
                if (executeState == State_BattleStand
                    || executeState == State_StateEffect_Sleep
                    || executeState == State_StateEffect_Stun)
                {
                    executeState = State_HitDamage01;
                }
                break;

            default:
                TELSAVAN.Log( "Not Define Reaction!!! = " + reaction );
                break;
        }
    }

    /// <summary>
    /// Stores the completion callback for State_BattleToDie, which passes it on to DieEffect.
    /// </summary>
    public virtual void BattleDie( Func<bool, IEnumerator> On_DieComplete = null ) {
        this.On_DieComplete = On_DieComplete;

        executeState = State_BattleToDie;
    }

    /// <summary>
    /// Reactivates the actor, returns it to idle and restores HP. Full refills; Retain gives an
    /// actor that was out 10% of MaxHP and otherwise adds 30% with clamping (MaxHP 1000 and HP 500
    /// give 800). Other values keep HP, and effect shows the party slot's heal effect.
    /// </summary>
    public virtual void Revival( RefuelHP refuel_hp, bool effect = true ) {
        SetActive( true );
        executeState = State_StandIdle;
        if ( refuel_hp == RefuelHP.Full ) {
            Status.HP = Status.MaxHP;
            Status.HP_t = Status.HP;
        }
        else if ( refuel_hp == RefuelHP.Retain ) {
            if ( IsOut ) {
                Status.HP = ( int )(Status.MaxHP * 0.1f);
                Status.HP_t = Status.HP;
            }
            else {
                Status.HP += ( int )(Status.MaxHP * 0.3f);
                Status.HP = Mathf.Clamp( Status.HP, 0, Status.MaxHP );
                Status.HP_t = Status.HP;
            }
        }

        ShowShadow( true );
        if ( effect && partySlot != null ) {
            partySlot.ShowHealEffect();
        }

        if ( HUPStatus != null ) {
            HUPStatus.SetHP();
        }
    }

    /// <summary>
    /// A negative argument refills to MaxHP; anything else is clamped to 0..MaxHP. HP_t mirrors the
    /// result in both cases.
    /// </summary>
    public void ResetHP( int hp = -1 ) {
        if (hp < 0) {
            Status.HP = Status.MaxHP;
            Status.HP_t = Status.HP;
        }
        else {
            Status.HP = Mathf.Clamp (hp, 0, Status.MaxHP);
            Status.HP_t = Status.HP;
        }
        if ( HUPStatus != null ) {
            HUPStatus.SetHP();
        }
    } 

    /// <summary>
    /// hp_r is a percentage of MaxHP added to HP, truncated and then clamped: 25 on a MaxHP of 1000
    /// adds 250.
    /// </summary>
    public void ResetHP_r( float hp_r ) {
        Status.HP += ( int )(Status.MaxHP * (hp_r / 100f));
        Status.HP = Mathf.Clamp (Status.HP, 0, Status.MaxHP);
        Status.HP_t = Status.HP;

        if ( partySlot != null ) {
            partySlot.ShowHealEffect();
        }

        if ( HUPStatus != null ) {
            HUPStatus.SetHP();
        }
    }

    /// <summary>
    /// Plays the clip with no follow-up and stays in State_ScenarioAnim until another state is set.
    /// </summary>
    public void ScenarioAnimation( string anim ) {
        if ( string.IsNullOrEmpty( anim ) ) {
            return;
        }

        AnimationPlay( anim, string.Empty, 0.2f );
        executeState = State_ScenarioAnim;
    }

    /// <summary>
    /// Sums the battle points of the six slots and the base Status value, then scales the sum by
    /// the item-level bonus. The int cast truncates the product before CeilToInt, so 1005 × 1.1 =
    /// 1105.5 yields 1105.
    /// </summary>
    public int GetBattlePoint() {

        EquipItem[] equipList = new EquipItem[6];
        int totBP = 0;

        equipList[0] = GetEquipedItem( EquipSlot.Armor );
        equipList[1] = GetEquipedItem( EquipSlot.Weapon );
        equipList[2] = GetEquipedItem( EquipSlot.Earring );
        equipList[3] = GetEquipedItem( EquipSlot.Necklace );
        equipList[4] = GetEquipedItem( EquipSlot.Bracelet );
        equipList[5] = GetEquipedItem( EquipSlot.Ring );

        for ( int i = 0 ; i < 6 ; i++ ) {
            if ( equipList[i] != null ) {
                totBP += equipList[i].BattlePoint;
            }
        }
        totBP += Status.BattlePoint;

        float iRatio = (int)(totBP * GetItemLevelAddRatio());
        totBP = Mathf.CeilToInt(iRatio);

        return totBP;
    }

    /// <summary>
    /// Casts a ray from y = 100 through cpos against the C_Ground layer and returns cpos placed
    /// 0.02 above the hit. Without a hit, or when the actor opts out through CheckGroundY, cpos is
    /// returned unchanged.
    /// </summary>
    public static Vector3 GetGroundY( CActor pActor, Vector3 cpos ) {
        if ( pActor != null ) {
            if ( !pActor.CheckGroundY ) {
                return cpos;
            }
        }

        // The static opos and dir fields are scratch values shared with IsGround.
        opos = new Vector3( cpos.x, 100.0f, cpos.z );
        dir = cpos - opos;
        Ray ray = new Ray( opos, dir );
        RaycastHit hit;
        int layer_ground = 1 << LayerMask.NameToLayer( "C_Ground" );
        // The ray starts at y = 100 and has unlimited length, so the first C_Ground surface below
        // that height counts, whether it lies above or below cpos.
        if ( Physics.Raycast( ray, out hit, Mathf.Infinity, layer_ground ) ) {
            return new Vector3( cpos.x, hit.point.y + 0.02f, cpos.z );
        }

        return cpos;
    }

    private static Vector3 dir;
    private static Vector3 opos;

    /// <summary>
    /// Same downward ray as GetGroundY, used only to test whether any C_Ground surface lies under
    /// the point.
    /// </summary>
    public static bool IsGround( Vector3 cpos ) {
        opos = new Vector3( cpos.x, 100.0f, cpos.z );
        dir = cpos - opos;
        Ray ray = new Ray( opos, dir );
        RaycastHit hit;
        int layer_ground = 1 << LayerMask.NameToLayer( "C_Ground" );
        if ( Physics.Raycast( ray, out hit, Mathf.Infinity, layer_ground ) ) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Forgets the gathering target, so On_EventKey_HIT stops spawning mining effects.
    /// </summary>
    public void ClearCollectItem() {
        CollectItemType = string.Empty;
        CollectItemObj = null;
    }
    /// <summary>
    /// When false, StartSpawn and GetGroundY leave the height untouched.
    /// </summary>
    public bool CheckGroundY = true;
    protected string CollectItemType = string.Empty;
    protected GameObject CollectItemObj = null;



    /// <summary>
    /// Crusade progress: HP missing from MaxHP and turns taken off the action skill's countdown.
    /// </summary>
    private int _cru_delta_hp = 0;
    private int _cru_delta_turn = 0;

    /// <summary>
    /// A loss of MaxHP or more is stored as -1, a marker that Cru_HP_Prgs reports as 0 and
    /// SetCrusadeStat skips. For example, MaxHP 1000 with HP 400 stores 600.
    /// </summary>
    public int Cru_HP {
        get { return _cru_delta_hp; }
        set {
            _cru_delta_hp = value;
            if ( _cru_delta_hp >= Status.MaxHP ) {
                _cru_delta_hp = -1;
            }
        }
    }
    /// <summary>
    /// Clamped to the action skill's MaxTurn; without an action skill the value is forced to 0.
    /// </summary>
    public int Cru_Turn {
        get { return _cru_delta_turn; }
        set {
            _cru_delta_turn = value;
            SkillItem actItem = GetActionSkill();
            if ( actItem != null ) {
                if ( _cru_delta_turn >= actItem.MaxTurn ) {
                    _cru_delta_turn = actItem.MaxTurn;
                }
            }
            else {
                TELSAVAN.LogError( "action skill is null" );
                _cru_delta_turn = 0;
            }
        }
    }

    /// <summary>
    /// reset refills HP and the action skill's turn counter and zeroes both deltas. Otherwise the
    /// deltas are recomputed from the current HP and CurTurn.
    /// </summary>
    public void CalcCrusadeStat( bool reset = false ) {
        SkillItem actItem = GetActionSkill();
        if ( actItem == null ) {
            Cru_HP = 0;
            Cru_Turn = 0;

            TELSAVAN.LogError( "action skill is null" );
            return;
        }

        if ( reset ) {
            Cru_HP = 0;
            Cru_Turn = 0;
            Status.HP = Status.MaxHP;
            actItem.CurTurn = actItem.MaxTurn;
        }
        else {
            Cru_HP = Status.MaxHP - Status.HP;
            Cru_Turn = actItem.MaxTurn - actItem.CurTurn;
        }
    }

    /// <summary>
    /// Backs up the current deltas for Rollback_CruStat, then rebuilds CurTurn and HP from them;
    /// MaxTurn 4 with Cru_Turn 1 gives CurTurn 3.
    /// </summary>
    public void SetCrusadeStat() {
        bkCru_HP = Cru_HP;
        bkCru_Turn = Cru_Turn;

        SkillItem actItem = GetActionSkill();
        // Without an action skill only HP is restored; GetActionSkill logs that case.
        if ( actItem != null ) {
            actItem.CurTurn = actItem.MaxTurn - Cru_Turn;
        }
        // -1 marks a fully spent HP delta, and HP is left as it is.
        if ( Cru_HP >= 0 ) {
            Status.HP = Status.MaxHP - Cru_HP;
        }

        if ( HUPStatus != null ) {
            HUPStatus.SetHP();
        }
    }


    public int bkCru_HP;
    public int bkCru_Turn;
    /// <summary>
    /// Restores the deltas saved by the last SetCrusadeStat; Status and CurTurn are not touched.
    /// </summary>
    public void Rollback_CruStat() {
        Cru_HP = bkCru_HP;
        Cru_Turn = bkCru_Turn;
    }

    /// <summary>
    /// Fraction of HP remaining: Cru_HP 600 of MaxHP 1000 gives 0.4.
    /// </summary>
    public float Cru_HP_Prgs {
        get {
            if ( Cru_HP == -1 ) {
                return 0.0f;
            }
            else {
                return ( float )( Status.MaxHP - Cru_HP ) / ( float )Status.MaxHP;
            }
        }
    }

    /// <summary>
    /// Fraction of the action skill's turn counter still remaining; 0 without an action skill.
    /// </summary>
    public float Cru_Turn_Prgs {
        get {
            SkillItem actItem = GetActionSkill();
            if ( actItem != null ) {
                return ( float )( actItem.MaxTurn - Cru_Turn ) / ( float )actItem.MaxTurn;
            }
            else {
                return 0.0f;
            }
        }
    }

    /// <summary>
    /// Lowest item level across the six slots; any empty slot makes the result 0. The large start
    /// value only seeds the comparison.
    /// </summary>
    public int GetEquipItemMinLevel() {
        int minEquipItemLV = 0x00FFFFFF;
        
        EquipItem[] equipList = new EquipItem[6];
        
        equipList[0] = GetEquipedItem( EquipSlot.Armor );
        equipList[1] = GetEquipedItem( EquipSlot.Weapon );
        equipList[2] = GetEquipedItem( EquipSlot.Earring );
        equipList[3] = GetEquipedItem( EquipSlot.Necklace );
        equipList[4] = GetEquipedItem( EquipSlot.Bracelet );
        equipList[5] = GetEquipedItem( EquipSlot.Ring );
        
        for ( int i = 0 ; i < equipList.Length ; i++ ) 
        {
            if( equipList[i] == null )   // 장착 안한 슬롯 유무
            {
                return 0;
            }
            
            if( equipList[ i ].ItemLv < minEquipItemLV ) 
            {
                minEquipItemLV = equipList[ i ].ItemLv;
            }
        }
       
        return minEquipItemLV;
    }

    /// <summary>
    /// Tiered bonus from the lowest item level: below 3 gives 1, 3–5 gives 1.1, 6–8 gives 1.2, 9–11
    /// gives 1.3, and 12 or more gives 1.4. One empty slot (level 0) therefore removes the bonus.
    /// </summary>
    public float GetItemLevelAddRatio() {
        int itemLV = GetEquipItemMinLevel();
        
        if ( itemLV < 3 ) 
        {
            return 1;
        }

        if ( itemLV < 6 ) 
        {
            return 1.1F;
        }

        if ( itemLV < 9 ) 
        {
            return 1.2F;
        }
        
        if ( itemLV < 12 )
        {
            return 1.3F;
        }
        
        if ( itemLV >= 12 )
        {
            return 1.4F;
        }
        
        return 1;
    }   
    
    #region Animations
    /// <summary>
    /// playAnimation is the clip last started by AnimationPlay, nextAnimation its queued follow-up,
    /// and endAniEvent the clip CheckEndAnimation saw finish.
    /// </summary>
    protected string playAnimation = string.Empty;
    protected string nextAnimation = string.Empty;
    protected string endAniEvent = string.Empty;

	/// <summary>
	/// An empty playAnim is ignored. The clip cross-fades in, stopping others on its layer, and a
	/// non-empty nextAnim is queued to start once it completes. endAniEvent is cleared so a stale
	/// finish isn't taken for this clip's.
	/// </summary>
	protected void AnimationPlay( string playAnim, string nextAnim, float fadeLength ) {
		if ( playAnim == string.Empty ) {
			return;
		}

		this.playAnimation = playAnim;
        this.nextAnimation = nextAnim;
		this.endAniEvent = string.Empty;
        this.animation.CrossFade( playAnim, fadeLength, PlayMode.StopSameLayer );
        if ( nextAnim != string.Empty ) {
            this.animation.CrossFadeQueued( nextAnim, fadeLength, QueueMode.CompleteOthers );
        }
    }
    
    /// <summary>
    /// Every frame, once playAnimation stops playing, its name moves to endAniEvent and
    /// playAnimation is emptied. On the next frame the empty name isn't playing either, so
    /// endAniEvent is overwritten with empty. A finished clip's name is therefore visible for about
    /// one frame, and states must poll it every frame.
    /// </summary>
    protected IEnumerator CheckEndAnimation() {
        while ( true ) {
            if ( this.animation != null ) {
                if ( !this.animation.IsPlaying( playAnimation ) ) {
                    endAniEvent = playAnimation;
                    playAnimation = string.Empty;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Loads the &lt;animType&gt;_Animation prefab and copies each of its clips into this
    /// Animation, replacing same-named clips and setting wrap modes by name. Hero actors also
    /// receive the Emo_Animation clips. It ends by playing idle_01.
    /// </summary>
    protected void SetAnimationClips ( string atype, string animType )
    {
        if ( this.animation == null ) {
			return;
		}
		
		animType = animType + "_Animation";
		GameObject animObj = ( GameObject )ResourceDB.GetPrefab( animType );
		
		if ( !animObj ) {
			TELSAVAN.Log( "anim object not found!" );
			return;
		}

        Animation animClips = animObj.GetComponent<Animation>();
		if ( !animClips ) {
			TELSAVAN.Log( "anim clips not found!" );
			return;
		}
		
        foreach ( AnimationState state in animClips ) {
            if ( this.animation.GetClip(state.name) != null) {
                this.animation.RemoveClip( state.name );
            }
            state.clip.wrapMode = GetAnimWrapMode( state.name );
            this.animation.AddClip( state.clip, state.name );
		}

        if ( atype == "Hero" )
        {
            animObj = ( GameObject )ResourceDB.GetPrefab( "Emo_Animation" );
            if ( animObj != null ) {
                animClips = animObj.GetComponent< Animation >();

                if ( animClips != null ) {
                    foreach ( AnimationState state in animClips ) {
                        if ( this.animation.GetClip( state.name ) != null ) {
                            this.animation.RemoveClip( state.name );
                        }
                        state.clip.wrapMode = GetAnimWrapMode( state.name );
                        this.animation.AddClip( state.clip, state.name );
                    }
                }
            }
        }

        this.animation.Play( "idle_01" );
    }
    
    /// <summary>
    /// Picks the wrap mode from the name prefix before the first underscore. attack_02 plays once,
    /// run_01 loops, die_01 holds its last frame, idle_01 and idle_03 loop while other idles play
    /// once, and emo_failed_loop loops. Unknown prefixes such as casting play once.
    /// </summary>
    public WrapMode GetAnimWrapMode( string animName ) {
        string[] splitted = animName.Split('_');
        WrapMode wmode = WrapMode.Default;
        
        switch (splitted[0])
        {
            case "skill":
            case "attack":
            case "damage":
                wmode = WrapMode.Once;
                break;
            case "run":
            case "walk":
            case "stun":
                wmode = WrapMode.Loop;
                break;
            case "die":
                wmode = WrapMode.ClampForever;
                break;
            case "idle":
                if ( animName == "idle_01" || animName == "idle_03" ) {
                    wmode = WrapMode.Loop;
                }
                else {
                    wmode = WrapMode.Once;
                }
                break;

            case "emo":
                if ( animName == "emo_die" ) {
                    wmode = WrapMode.ClampForever;
                }
                else if ( animName == "emo_failed_loop" ) {
                    wmode = WrapMode.Loop;
                }
                else {
                    wmode = WrapMode.Once;
                }

                break;
            default:
                wmode = WrapMode.Once;
                break;
        }
        return wmode;
    }
    #endregion

    /// <summary>
    /// Sequence key hook for subclasses; the base version ignores the key.
    /// </summary>
    public virtual void On_EventKey_SEQ( string key ) {
        if ( string.IsNullOrEmpty( key ) ) {
            return;
        }
    }
    /// <summary>
    /// Plays the run footstep clip on either foot key, but only for the actor whose name matches
    /// the player's.
    /// </summary>
    public virtual void On_EventKey_RUN( string key ) {
        if ( PlayerHeros.Player == null || PlayerHeros.Player.Status == null ) {
            return;
        }

        if ( Status.NAME == PlayerHeros.Player.Status.NAME ) {
            if ( key == "left" ) {
                AudioLive.PlayClip( "pc_run04", true );
            }

            if ( key == "right" ) {
                AudioLive.PlayClip( "pc_run04", true );
            }
        }
    }

    /// <summary>
    /// Last animation event key handled by the ATK and HIT handlers; a repeated key is rejected,
    /// and State_UseSkill clears this when a new skill animation starts.
    /// </summary>
    private string prev_key = String.Empty;
    /// <summary>
    /// Skipped in the Create scene. A key equal to the previous one is refused and prev_key is
    /// cleared, so a third identical key would pass. Otherwise the key's effects from the current
    /// skill are attached.
    /// </summary>
    public virtual void On_EventKey_ATK( string key ) {

        if ( Application.loadedLevelName == "Create" ) {
            return;
        }

        if ( string.IsNullOrEmpty( key ) ) {
            TELSAVAN.Log( "[ EventKey_ATK ] Key is NullOrEmpty = " + pUseSkill.ActiveInfo.Id );
            return;
        }

        if ( prev_key == key ) {
            TELSAVAN.LogError( "[ EventKey_ATK ] same event key = " + prev_key + " - " + key );
            prev_key = string.Empty;
            return;
        }
        prev_key = key;

        if ( pUseSkill != null ) {
            AttachEffect( pUseSkill.ActiveInfo.GetKey( key ) );
        }
    }

    /// <summary>
    /// Only Shot-type skills spawn a Projectile object, initialised with the key and the current
    /// attacker and targets.
    /// </summary>
    public virtual void On_EventKey_SHOT( string key ) {
        if ( pUseSkill == null ) {
            return;
        }
        if ( string.IsNullOrEmpty( key ) ) {
            TELSAVAN.LogError( "[ EventKey_SHOT ] Key is NullOrEmpty = " + pUseSkill.ActiveInfo.Id );
            return;
        }

        if ( pUseSkill.UseType == "Shot" ) {
            GameObject projectObj = new GameObject( "Projectile" );
            Projectile pj = projectObj.AddComponent<Projectile>();
            pj.Init( key, pAttacker, pTargets );
        }
        else {
            TELSAVAN.LogWarning( "[ EventKey_SHOT ] Wrong Use Type!!!" );
        }

	}

    /// <summary>
    /// Provoking actor returned by ProvokeTarget.
    /// </summary>
    protected CActor _provoke;
    protected int _rdamage;
    
    /// <summary>
    /// While gathering mining_01, a hit key only plays a scaled mining effect at the gathered
    /// object for one second. Otherwise a key such as hit2 is parsed to its number: with HitCount 3
    /// it becomes KeyHit.Hit with _hitNum 1, while hit3 becomes KeyHit.End with _hitNum 2. Numbers
    /// outside 1..HitCount are rejected as Outof.
    /// </summary>
    public virtual void On_EventKey_HIT( string key ) {

        if ( CollectItemType == "mining_01" && CollectItemObj != null ) {
            TELSAVAN.LogWarning( "[ EventKey_HIT ] Mining_Effect_01" );
            GameObject effObj = Resources.Load<GameObject>( "Prefabs/_Effects/Mining_Effect_01" );
            effObj = ( GameObject )Instantiate( effObj, CollectItemObj.transform.position, CollectItemObj.transform.rotation );
            effObj.transform.localScale *= 1.8f;
            Destroy( effObj, 1.0f );
            return;
        }

        if ( pTarget != null && pUseSkill != null ) {
            if ( string.IsNullOrEmpty( key ) ) {
                TELSAVAN.LogError( "[ EventKey_HIT ] Key is NullOrEmpty = " + pUseSkill.ActiveInfo.Id );
                return;
            }

            if ( prev_key == key ) {
                TELSAVAN.LogError( "[ EventKey_HIT ] same event key = " + pUseSkill.ActiveInfo.Id + " - " + prev_key + " - " + key );
                prev_key = string.Empty;
                return;
            }
            prev_key = key;

            _keyHit = KeyHit.None;
            _hitNum = 0;

            // Keys have the form hit<n> or shot<n>. What remains after removing the prefix must
            // parse as an int, or int.Parse throws.
            if ( key.Contains( "hit" ) ) {
                _keyNum = key.Replace( "hit", string.Empty );
            }
            else {
                _keyNum = key.Replace( "shot", string.Empty );
            }

            ActiveSkillInfo activeSkillInfo = pUseSkill.ActiveInfo;

            int cnt = int.Parse( _keyNum );
            if ( cnt <= 0 || cnt > activeSkillInfo.HitCount ) {
                _keyHit = KeyHit.Outof;
                TELSAVAN.LogError( "[ EventKey_HIT ] hitCount out of range = " + activeSkillInfo.Id + " - " + key + " - " + cnt + " - " + activeSkillInfo.HitCount );
                return;
            }

            if ( cnt == activeSkillInfo.HitCount ) {
                _keyHit = KeyHit.End;
            }
            else {
                _keyHit = KeyHit.Hit;
            }

            _hitNum = cnt - 1;

            // Attack skills run the state and passive attack hooks (final key only) and then
            // deliver damage. Buff and debuff skills apply their state effects on the final key.
            switch ( activeSkillInfo.UseClass ) {
            case "BasicAttack":
            case "SkillAttack":
                StateEffect_OnAtkEffect( _keyHit );
                PassiveEffect_OnAtkEffect( _keyHit );
                Event_HitAttackSkill( activeSkillInfo, key, _keyHit, _hitNum );
                break;

            case "Buff":
            case "Debuff":
                Event_HitStateEffect( _keyHit, key );
                break;

            default:
                TELSAVAN.LogError( "Error UseSkill!!! = " + activeSkillInfo.UseClass );
                break;
            }
        }
        else {
            if ( Application.loadedLevelName != "Create" && Status != null ) {
                if ( pTarget == null ) {
                    TELSAVAN.LogWarning( "pTargets is null" + Status.NAME );
                }

                if ( pUseSkill == null ) {
                    TELSAVAN.LogWarning( "pUseSkill is null" + Status.NAME );
                }
            }
        }
    }

    /// <summary>
    /// Delivers one hit to each target using the precomputed damage for that target and hit index.
    /// Middle hits go through TurnOnAttackHit; the final hit shakes the camera on a crit, ends the
    /// hit, and lands debuffs unless evaded. Splash skills also spawn the key's effects at the
    /// enemy dummy with index 5.
    /// </summary>
    private void Event_HitAttackSkill( ActiveSkillInfo skillInfo, string key, KeyHit keyHit, int hitNum ) {
        KeyInfo keyInfo = pUseSkill.ActiveInfo.GetKey( key );
        bool splash = false;

        if ( skillInfo.UseType.Contains( "Splash" ) ) {
            TELSAVAN.LogWarning( "Attack Splash" );
            splash = true;
        }

        for ( int i = 0; i < pTargets.Count; i++ ) {
            switch ( keyHit ) {
            case KeyHit.Hit:
                // pHitDamages uses the same indices as pTargets, because UseAttackSkill fills it
                // in that order.
                TurnOnAttackHit( pTargets[i], pHitDamages[i][hitNum], key, splash );
                break;

            case KeyHit.End:
                if ( pHitDamages[i][hitNum].IsCRI ) {
                    ShakeEffectNormal();
                }

                TurnOnAttackEnd( pTargets[i], pHitDamages[i][hitNum], key, GetAtkDamage( pHitDamages[i] ), splash );
                Event_HitDebuffEffect( keyHit, key, i, pHitDamages[i][hitNum].IsEVD );

                break;
            }

            if ( splash ) {
                AttachEffect_Splash( _EnDummys[5], skillInfo.GetKey( key ) );
            }
        }

        // Buffs go out after all targets have been hit, again only on the final key.
        ActiveEventEffect( keyHit );
        Event_HitBuffEffect( keyHit, key );
    }

    /// <summary>
    /// On the final key, applies each Buff-type state effect of the skill to every buff target,
    /// creating a new CStateEffect for each.
    /// </summary>
    private void Event_HitBuffEffect( KeyHit _keyHit, string key ) {
        if ( _keyHit != KeyHit.End ) {
            return;
        }

        if ( pUseSkill.ActiveInfo.StateEffectList.Count == 0 ) {
            return;
        }

        KeyInfo keyInfo = pUseSkill.ActiveInfo.GetKey( key );
        foreach ( ActiveStateEffectInfo seInfo in pUseSkill.ActiveInfo.StateEffectList ) {
            StateEffectInfo stateInfo = StateEffectData.GetData( seInfo.Id );
            if ( stateInfo != null ) {
                if ( stateInfo.Type == "Buff" ) {
                    for ( int i = 0; i < pBuffs.Count; i++ ) {
                        TurnOnAttackEnd_SE( pBuffs[i], CStateEffect.Create( seInfo.Id, pAttacker, pBuffs[i], seInfo ) );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Evaded hits and non-final keys apply nothing. An idx beyond the debuff list is clamped to
    /// its last entry, so hits on later targets land the debuff on the last debuff target.
    /// </summary>
    private void Event_HitDebuffEffect( KeyHit _keyHit, string key, int idx, bool isEvd ) {
        if ( isEvd ) {
            return;
        }

        if ( _keyHit != KeyHit.End ) {
            return;
        }

        if ( pUseSkill.ActiveInfo.StateEffectList.Count == 0 ) {
            return;
        }

        if ( idx >= pDebuffs.Count ) {
            idx = pDebuffs.Count - 1;
        }
        foreach ( ActiveStateEffectInfo seInfo in pUseSkill.ActiveInfo.StateEffectList ) {
            StateEffectInfo stateInfo = StateEffectData.GetData( seInfo.Id );
            if ( stateInfo != null ) {
                if ( stateInfo.Type == "Debuff" ) {
                    TurnOnAttackEnd_SE( pDebuffs[idx], CStateEffect.Create( seInfo.Id, pAttacker, pDebuffs[idx], seInfo ) );
                }
            }
        }
    }

    /// <summary>
    /// Buff and debuff skill path: on the final key, Buff-type effects go to every buff target and
    /// all others to every debuff target, each target getting its own CStateEffect.
    /// </summary>
    private void Event_HitStateEffect( KeyHit _keyHit, string key ) {
        if ( _keyHit != KeyHit.End ) {
            return;
        }

        if ( pUseSkill.ActiveInfo.StateEffectList.Count == 0 ) {
            TELSAVAN.LogError( "StateEffectList is 0" );
            return;
        }

        KeyInfo keyInfo = pUseSkill.ActiveInfo.GetKey( key );
        foreach ( ActiveStateEffectInfo seInfo in pUseSkill.ActiveInfo.StateEffectList ) {
            StateEffectInfo stateInfo = StateEffectData.GetData( seInfo.Id );

            if ( stateInfo != null ) {
                if ( stateInfo.Type == "Buff" ) {
                    for ( int i = 0; i < pBuffs.Count; i++ ) {
                        TurnOnAttackEnd_SE( pBuffs[i], CStateEffect.Create( seInfo.Id, pAttacker, pBuffs[i], seInfo ) );
                    }
                }
                else {
                    for ( int i = 0; i < pDebuffs.Count; i++ ) {
                        TurnOnAttackEnd_SE( pDebuffs[i], CStateEffect.Create( seInfo.Id, pAttacker, pDebuffs[i], seInfo ) );
                    }
                }
            }
            else {
                TELSAVAN.Log( "StateEffectInfo is null" );
            }
        }
    }

    private void ActiveEventEffect( KeyHit _keyHit ) {
        if ( _keyHit != KeyHit.End ) {
            return;
        }
    }

    /// <summary>
    /// Total of one target's per-hit damages; a null list gives 0.
    /// </summary>
    private int GetAtkDamage( List<_HitDamage> hitDamages ) {
        int total = 0;
        if ( hitDamages != null ) {
            for ( int i = 0; i < hitDamages.Count; i++ ) {
                total += hitDamages[i].Damage;
            }
        }
        return total;
    }

    /// <summary>
    /// Plays each key effect's sound and spawns the effect at the given splash dummy with a 5 s
    /// auto-destroy.
    /// </summary>
    public void AttachEffect_Splash( Transform splashDummy, KeyInfo keyInfo ) {
        if ( keyInfo == null ) {
            return;
        }

        for ( int i = 0; i < keyInfo.KeyEffectList.Count; i++ ) {
            KeyEffectInfo effectInfo = keyInfo.KeyEffectList[i];
            if ( !string.IsNullOrEmpty( effectInfo.Sound ) ) {
                AudioLive.PlayClip( effectInfo.Sound, true );
            }
            CreateEffect_Splash( splashDummy, effectInfo, true );
        }
    }

    private GameObject CreateEffect_Splash( Transform splashDummy, KeyEffectInfo eInfo, bool forceDestroy = false ) {
        if ( string.IsNullOrEmpty( eInfo.Effect ) || splashDummy == null ) {
            return null;
        }

        return SpawnKeyEffect( eInfo, splashDummy, forceDestroy );
    }

    /// <summary>
    /// Plays each key effect's sound and spawns the effect at its named dummy on this actor, with a
    /// 5 s auto-destroy.
    /// </summary>
    public void AttachEffect( KeyInfo keyInfo ) {
        if ( keyInfo == null ) {
            return;
        }

        for ( int i = 0; i < keyInfo.KeyEffectList.Count; i++ ) {
            KeyEffectInfo effectInfo = keyInfo.KeyEffectList[i];
            if ( !string.IsNullOrEmpty( effectInfo.Sound ) ) {
                AudioLive.PlayClip( effectInfo.Sound, true );
            }
            CreateEffect( effectInfo, true );
        }
    }

    /// <summary>
    /// Like AttachEffect, but lets the caller keep the effects. forceDestroy decides the
    /// auto-destroy, boss actors get effects scaled by 1.5, and spawned objects are added to
    /// goList.
    /// </summary>
    public void AttachEffect_SE( KeyInfo keyInfo, List<GameObject> goList = null, bool forceDestroy = false ) {
        if ( keyInfo == null ) {
            return;
        }

        for ( int i = 0; i < keyInfo.KeyEffectList.Count; i++ ) {
            KeyEffectInfo effectInfo = keyInfo.KeyEffectList[i];
            if ( !string.IsNullOrEmpty( effectInfo.Sound ) ) {
                AudioLive.PlayClip( effectInfo.Sound, true );
            }

            GameObject effObj = CreateEffect( effectInfo, forceDestroy );
            if ( effObj != null && Status.IsBOSS ) {
                effObj.transform.localScale *= 1.5f;
            }

            if ( effObj != null && goList != null ) {
                goList.Add( effObj );
            }
        }
    }

    /// <summary>
    /// Returns null when the effect names no resource. A missing dummy triggers one rescan of the
    /// hierarchy before the method gives up and logs the known dummies.
    /// </summary>
    private GameObject CreateEffect( KeyEffectInfo eInfo, bool forceDestroy = false ) {
        if ( string.IsNullOrEmpty( eInfo.Effect ) ) {
            return null;
        }

        Transform dummy = dummys.GetDummy( eInfo.Dummy );
        if ( dummy == null ) {
            TELSAVAN.Log( "dummy is null(1) : " + Status.NAME );
            dummys.FindDummysInObject( transform );
            dummy = dummys.GetDummy( eInfo.Dummy );
            if ( dummy == null ) {
                TELSAVAN.Log( "dummy is null(2) : " + Status.NAME );
                dummys.DummyList();
                return null;
            }
        }

        return SpawnKeyEffect( eInfo, dummy, forceDestroy );
    }

    /// <summary>
    /// Rot effects spawn with the dummy's rotation, others only at its position. Attach parents the
    /// effect to the dummy so it follows the animation. forceDestroy takes precedence over the
    /// effect's own DestroyTime; with neither, the effect isn't scheduled for destruction here.
    /// </summary>
    private GameObject SpawnKeyEffect( KeyEffectInfo eInfo, Transform dummy, bool forceDestroy ) {
        GameObject effObj;
        if ( eInfo.Rot ) {
            effObj = ResourceDB.GetInstance( eInfo.Effect, dummy.position, dummy.rotation );
        }
        else {
            effObj = ResourceDB.GetInstance( eInfo.Effect );
            if ( effObj != null ) {
                effObj.transform.position = dummy.position;
            }
        }

        if ( effObj == null ) {
            return null;
        }

        if ( eInfo.Attach ) {
            effObj.transform.parent = dummy;
        }

        if ( forceDestroy ) {
            effObj.AddComponent<DelayDestroy>().delayTime = 5f;
        }
        else if ( eInfo.DestroyTime > 0f ) {
            effObj.AddComponent<DelayDestroy>().delayTime = eInfo.DestroyTime;
        }

        return effObj;
    }

    /// <summary>
    /// Shake strength depends on the current skill's class, and other classes don't shake.
    /// pUseSkill must be set.
    /// </summary>
    public void ShakeEffectNormal() {
        if ( CameraShake.instance == null ) {
            return;
        }

        switch ( pUseSkill.UseClass ) {
        case "BasicAttack":
            CameraShake.instance.numberOfShakes = 1;
            CameraShake.instance.shakeAmount = Vector3.one;
            CameraShake.instance.rotationAmount = Vector3.zero;
            CameraShake.Shake();
            break;

        case "SkillAttack":
            CameraShake.instance.numberOfShakes = 1;
            CameraShake.instance.shakeAmount = new Vector3( 1.3f, 1.3f, 1.3f );
            CameraShake.instance.rotationAmount = Vector3.one;
            CameraShake.Shake();
            break;
        }
    }

    /// <summary>
    /// Stronger variant, with larger offsets and rotation.
    /// </summary>
    public void ShakeEffectStrong() {
        if ( CameraShake.instance == null ) {
            return;
        }

        switch ( pUseSkill.UseClass ) {
        case "BasicAttack":
            CameraShake.instance.numberOfShakes = 1;
            CameraShake.instance.shakeAmount = new Vector3( 1.1f, 1.1f, 1.1f );
            CameraShake.instance.rotationAmount = Vector3.one;
            CameraShake.Shake();
            break;

        case "SkillAttack":
            CameraShake.instance.numberOfShakes = 1;
            CameraShake.instance.shakeAmount = new Vector3( 1.25f, 1.25f, 1.25f );
            CameraShake.instance.rotationAmount = new Vector3( 1.4f, 1.4f, 1.4f );
            CameraShake.Shake();
            break;
        }
    }

    /// <summary>
    /// Order matters. VIP and guild bonuses accumulate into the add* fields from the current stats,
    /// ApplyAdditiveEffect backs up the stats and adds them, and HP is then refilled against the
    /// raised MaxHP. Dropping h_renderers forces the colour lists to be rebuilt at BattleReady.
    /// </summary>
    public void DungeonPrepare() {
        CalcVIPBuffEffect();
        CalcGuildBuffEffect();
        ApplyAdditiveEffect();
        Revival( RefuelHP.Full, false );
        IsOut = false;
        Status.IsDie = false;
        h_renderers = null;
    }

    /// <summary>
    /// Undoes ApplyAdditiveEffect, which also clears leader effects and the add* values. It then
    /// resets colour and outline and leaves the actor alive at full HP.
    /// </summary>
    public void DungeonFinish() {
        CancelAdditiveEffect();
        ResetColorEffect();
        ActivateSkillEffect( false );
        IsOut = false;
        Status.IsDie = false;
        Status.HP = Status.HP_t = Status.MaxHP;
    }

    /// <summary>
    /// Hit bookkeeping from the last parsed event key.
    /// </summary>
    private KeyHit _keyHit = KeyHit.None;
    private string _keyNum = string.Empty;
    private int _hitNum = 0;

    /// <summary>
    /// AtkDamage is the last target's confirmed damage and TotalAtkDamage the sum over all targets,
    /// both set by UseAttackSkill.
    /// </summary>
    public int AtkDamage { get; set; }
    public int TotalAtkDamage { get; set; }
    public int DrainHP { get; set; }             

    /// <summary>
    /// Returns the provoker only while it is alive; a dead provoker reads as null, but the field
    /// isn't cleared.
    /// </summary>
    public CActor ProvokeTarget {
        get {
            if ( _provoke != null ) {
                if ( !_provoke.Status.IsDie ) {
                    return _provoke;
                }
            }
            return null;
        }
        set {
            _provoke = value;
        }
    }

    /// <summary>
    /// Damage applied when the turn completes in TurnOnCompleted, after which it is reset to 0.
    /// </summary>
    public int HitRDamage { get; set; }

    /// <summary>
    /// Crit and evade rolls from the last GetAtkDamage call. _EVD is 0 when the hit was evaded and
    /// 1 when it lands, so the formula can use it as a multiplier.
    /// </summary>
    private int _CRI = 0;
    private int _EVD = 0;

    /// <summary>
    /// The current action: pAttacker is this actor, pTarget the main target, and the lists are
    /// copies made in TurnOnAttackStart.
    /// </summary>
    protected CActor pAttacker;
    protected CActor pTarget;
    protected List<CActor> pTargets;
    protected List<CActor> pBuffs;
    protected List<CActor> pDebuffs;

    public int TargetCount = 0;
    private int seqCnt = 0;

    /// <summary>
    /// BattleId of the attacker whose damage took HP_t to 0. TurnOnHitEnd starts death handling
    /// only when that attacker's final hit lands; -1 means none.
    /// </summary>
    private int DieFrom = -1;

    /// <summary>
    /// Attackers whose hits are still in flight: TurnOnHitStart adds them and TurnOnHitEnd removes
    /// them. A dying actor waits for this list to empty.
    /// </summary>
    private List<CActor> _AttackerList;
    private string attackType = string.Empty;

    #region Drop Item
    private GetItemDlg m_kGetItemDlg = null;
    /// <summary>
    /// Loot that GainDropItem hands out when this enemy dies in a dungeon or tutorial.
    /// </summary>
    public RandomeTile.BattleDropItemBase DropData;
    public int DropGold = 0;

	#endregion

    #region Action Sequence
    /// <summary>
    /// Damage reserved by the last TurnOnHitStart.
    /// </summary>
    public int HitDamage { get; set; }

    /// <summary>
    /// Called when the attack is computed, before any animation plays. Passives may alter the
    /// damage, with -1 becoming 0, and the result is subtracted from HP_t, the projected HP.
    /// Reaching 0 marks death early and records the attacker in DieFrom, so later hits know who
    /// finishes the actor.
    /// </summary>
    public int TurnOnHitStart( CActor attacker, int atkDamage ) {
        _AttackerList.Add( attacker );
        attackType = string.Empty;
        if ( attacker.pUseSkill.ActiveLvInfo != null ) {
            attackType = attacker.pUseSkill.ActiveLvInfo.Attack_Type;
        }
        atkDamage = PassiveEffect_OnEffect( attackType, atkDamage );
        if ( atkDamage == -1 ) {
            atkDamage = 0;
        }

        HitDamage = atkDamage;

        Status.HP_t -= HitDamage;
        if ( Status.HP_t <= 0 ) {
            Status.IsDie = true;
            Status.HP_t = 0;
            DieFrom = attacker.BattleId;
            TELSAVAN.LogWarning( "HitStart = " + Status.NAME + " - " + Status.IsDie + " - " + Status.HP_t + "  Dmg: " + atkDamage );
        }
        return HitDamage;
    }

    /// <summary>
    /// Middle hit. Passives may change it, and -1 means immune, which skips everything else.
    /// Otherwise state effects react, the hit is shown and a hit reaction may start; non-splash
    /// hits also attach the key's effects to this actor.
    /// </summary>
    public void TurnOnHit( CActor attacker, _HitDamage hitDamage, string key, bool splash ) {

        attackType = string.Empty;
        if ( attacker.pUseSkill.ActiveLvInfo != null ) {
            attackType = attacker.pUseSkill.ActiveLvInfo.Attack_Type;
        }


        hitDamage.Damage = PassiveEffect_OnEffect( attackType, hitDamage.Damage );
        if ( hitDamage.Damage == -1 ) {
            return;
        }


        StateEffect_OnHitEffect( pAttacker, hitDamage, "Hit" );
        HitDamageEffect( hitDamage.Damage, hitDamage.IsCRI );
        Reaction_Hit( attacker.pUseSkill.UseClass );

        if ( !splash ) {
            AttachEffect( attacker.pUseSkill.ActiveInfo.GetKey( key ) );
        }
    }

    /// <summary>
    /// Final hit from one attacker; an immune hit shows the immune label instead of damage. In
    /// either case the attacker is removed from the pending list. If that attacker is the one
    /// recorded in DieFrom and the actor is dead or at 0 HP, the death sequence starts.
    /// </summary>
    public void TurnOnHitEnd( CActor attacker, _HitDamage hitDamage, string key, bool splash ) {
        attackType = string.Empty;
        if ( attacker.pUseSkill.ActiveLvInfo != null ) {
            attackType = attacker.pUseSkill.ActiveLvInfo.Attack_Type;
        }

        hitDamage.Damage = PassiveEffect_OnEffect( attackType, hitDamage.Damage );

        // 면역 처리
        if ( hitDamage.Damage == -1 ) {
            HitLabelEffect( "immune", -1, false );
        }
        else {

            StateEffect_OnHitEffect( pAttacker, hitDamage, "HitEnd" );
            HitDamageEffect( hitDamage.Damage, hitDamage.IsCRI );
            Reaction_Hit( attacker.pUseSkill.UseClass );

            if ( !splash ) {
                AttachEffect( attacker.pUseSkill.ActiveInfo.GetKey( key ) );
            }
        }

        _AttackerList.Remove( attacker );

        if ( DieFrom == attacker.BattleId ) {
            if ( Status.IsDie || Status.HP <= 0 ) {
                // Only logs the inconsistent cases where IsDie and HP disagree; death proceeds
                // either way.
                if ( !Status.IsDie || Status.HP > 0 ) {
                    if ( !Status.IsDie && Status.HP <= 0 ) {
                        TELSAVAN.LogError( "@@@@ DAMAGE BY HP 0" );
                    }
                    if ( Status.IsDie && Status.HP > 0 ) {
                        TELSAVAN.Log( "@@@@ DAMAGE BY IsDIE = " + Status.HP_t + " - " + Status.HP );
                    }
                }

                StartCoroutine( TurnOnHitCompleted( attacker ) );
            }
        }
    }

    /// <summary>
    /// A passive SE immunity blocks incoming state effects and shows the immune label instead.
    /// </summary>
    public void TurnOnHitEnd_SE( CActor attacker, CStateEffect se ) {
        if ( se == null ) {
            return;
        }

        if ( PassiveEffect_IsImmune( CPassiveEffect.EffectType.SeImmune ) ) {
            HitLabelEffect( "immune", -1, false );
            return;
        }

        AttachStateEffect( se );
    }

    /// <summary>
    /// Waits one second, then waits until the actor is standing, stunned or sleeping before it
    /// dies. It stops without acting if a death state is already running.
    /// </summary>
    public IEnumerator TurnOnHitCompleted( CActor attacker ) {
        yield return new WaitForSeconds( 1.0f );
        while ( true ) {
            if ( executeState == State_DamageToDie || executeState == State_DieTo ) {
                break;
            }
            else if ( executeState == State_BattleStand || executeState == State_StateEffect_Stun || executeState == State_StateEffect_Sleep ) {
                TurnOnHitDie();
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Does nothing once a death state is running. Otherwise it clears effects, marks the slot and
    /// status dead, hides the UI, counts the death in the group and drops loot.
    /// </summary>
    public void TurnOnHitDie() {

        if ( executeState != State_DamageToDie && executeState != State_DieTo ) {
            ClearStateEffects();

            if ( partySlot != null ) {
                partySlot.SetDie( true );
            }

            Status.IsDie = true;
            Status.HP = 0;
            Status.HP_t = 0;

            HeadUpStatus( false );
            ShowTargetMark( false, null );
            ShowIndicate( false );
            IsHitReaction = false;
            executeState = State_DamageToDie;

            if ( _MyGroup != null ) {
                _MyGroup.DieCount++;
            }

            GainDropItem();
        }
    }

    /// <summary>
    /// Only enemies in Dungeon or Tutorial battles drop loot. With DropData, a box spawns half a
    /// unit ahead, its opening shows the item dialog, and DropGold is added to the gain list.
    /// Without DropData, gold alone plays a coin effect that is destroyed after 5 s.
    /// </summary>
    private void GainDropItem() {
        if ( BattleManager.CurBattleType == "Dungeon" || BattleManager.CurBattleType == "Tutorial" ) {
            if ( Status.IFF == IFFType.Enemy ) {
                if ( DropData != null ) {
                    GameObject DropBox_Prefab = ( GameObject )Instantiate( Resources.Load<GameObject>( "Prefabs/Dungeon/Dropbox" ) );
                    if ( DropBox_Prefab ) {
                        Vector3 pos = transform.position;
                        DropBox_Prefab.transform.position = pos + ( transform.forward * 0.5f );
                        DropBox_Prefab.transform.localScale = new Vector3( 0.6f, 0.6f, 0.6f );

                        Dropbox DropBox_Obj = DropBox_Prefab.GetComponent<Dropbox>();
                        DropBox_Obj.DropOpen( () => {

                            ShowGetItemDlg( DropBox_Prefab, DropData.type, DropData.id, DropData.Count, DropData.grade );
                            StartCoroutine( PlayItemGainEffct( 1f, transform.position, DropData.type, DropData.Count ) );

							AudioLive.PlayClip ("UI_ItemGet", true);
                        } );
                    }

                    if ( DropGold > 0 ) {
                        GainItemList.AddItem( GainItemType.Gold, DropGold );
                    }
                }
                else if ( DropGold > 0 ) {
                    StartCoroutine( PlayItemGainEffct( 1f, transform.position, "Gold", DropGold ) );

                    GameObject goldObj = ResourceDB.GetInstance( "Item_GoldCoin" );
                    goldObj.transform.position = transform.position;
                    Destroy( goldObj, 5 );

					AudioLive.PlayClip ("UI_Gold", true);
                }
            }
        }
    }

    private void ShowGetItemDlg( GameObject go, string _type, string _id, int _count, string grade ) {
        m_kGetItemDlg = NGUIScene.AddChild( "Prefabs/Dungeon/GetItemDlg", true ).GetComponent<GetItemDlg>();
        m_kGetItemDlg.SetData( _type, _id, _count, grade );
        m_kGetItemDlg.ShowGetItemDlg( go.transform.position, CameraMode.Battle );
    }

    /// <summary>
    /// Sets BattleManager.WaitForEndComplete to true for the delay and the effect, and clears it
    /// only in the effect's completion callback.
    /// </summary>
    private IEnumerator PlayItemGainEffct( float delayTime, Vector3 monPos, string type, int nCount ) {
        BattleManager.WaitForEndComplete = true;
        yield return new WaitForSeconds( delayTime );
        ItemGainEffect.PlayEffect( monPos, type, nCount, () => {
            BattleManager.WaitForEndComplete = false;
        } );
    }

    public void ZombiDie() {
        TurnOnHitDie();
    }

    /// <summary>
    /// Delayed death: after 2 s the actor dies unless it is already out, then 3 s later it is
    /// marked out and moved 5 units below its position.
    /// </summary>
    public IEnumerator ZombiDie2() {
        yield return new WaitForSeconds( 2.0f );
        if ( !IsOut && this.gameObject != null ) {
            TurnOnHitDie();

            yield return new WaitForSeconds( 3.0f );

            IsOut = true;
            Vector3 pos = this.gameObject.transform.position;
            this.gameObject.transform.position = new Vector3( pos.x, pos.y - 5.0f, pos.z );
        }
    }

    /// <summary>
    /// True only during State_DamageToDie.
    /// </summary>
    public bool IsDieroad() {
        if ( executeState == State_DamageToDie ) {
            return true;
        }

        return false;
    }
    #endregion

    #region EquipItems
    /// <summary>
    /// Holds exactly the six keys added by InitEquipmentItems; the indexer throws
    /// KeyNotFoundException for any other slot.
    /// </summary>
    protected Dictionary<EquipSlot, EquipItem> EquipmentItems;

    protected void InitEquipmentItems() {
        EquipmentItems.Add( EquipSlot.Armor, null );
        EquipmentItems.Add( EquipSlot.Weapon, null );
        EquipmentItems.Add( EquipSlot.Earring, null );
        EquipmentItems.Add( EquipSlot.Necklace, null );
        EquipmentItems.Add( EquipSlot.Bracelet, null );
        EquipmentItems.Add( EquipSlot.Ring, null );
    }

    /// <summary>
    /// Checks if a givin item is already equiped.
    /// </summary>
    /// <returns><c>true</c> if this instance is equiped the specified enItem; otherwise, <c>false</c>.</returns>
    /// <param name="enItem">EquipItem/Enhanceable item instance.</param>
    public bool IsEquiped( InvenItem enItem ) {
        if ( enItem == null ) {
            return false;
        }

        EquipSlot slot = ItemInfo.GetEquipSlot( enItem.Type );

        if ( slot == EquipSlot.None ) {
            return false;
        }

        InvenItem foundItem = EquipmentItems[ slot ];

        if ( foundItem == null ) {
            return false;
        }

        // Matches by UID, so a different item of the same type in the slot returns false.
        if ( foundItem.UID == enItem.UID ) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if an item is equipable.
    /// </summary>
    /// <returns><c>true</c> if this instance is equipable the specified enItem; otherwise, <c>false</c>.</returns>
    /// <param name="enItem">EquipItem/Enhanceable item instance.</param>
    public bool IsEquipable( InvenItem enItem ) {
        if ( enItem == null ) {
            return false;
        }

        EquipSlot slot = ItemInfo.GetEquipSlot( enItem.Type );

        if ( slot == EquipSlot.None ) {
            return false;
        }

        InvenItem foundItem = EquipmentItems[ slot ];

        // An item can be equipped only when its slot is currently empty.
        if ( foundItem != null ) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Calculates the status of Character with the current set of equipment items.
    /// </summary>
    public virtual void CalcEquipedStat() {
        // Rebuilds Status from the base Stat plus each equipped item's stats, and weapon or armor
        // items also add their EXP_ bonuses. HP becomes the new maximum, so recalculating also
        // refills HP.
        Status.ATK = Stat.ATK;
        Status.DEF = Stat.DEF;
        Status.EVADE = Stat.EVADE;
        Status.CRI = Stat.CRI;
        Status.CRIDG = Stat.CRIDG;
        Status.HP = Stat.HP;

        string _TypeString;

        foreach ( KeyValuePair<EquipSlot, EquipItem> item in EquipmentItems ) {
            _TypeString = string.Empty;

            if ( item.Value != null ) {
                _TypeString = item.Value.Id;

                if ( item.Value is EquipItem ) {
                    EquipItem equipItem = (EquipItem)item.Value;
                    Status.ATK += equipItem.ATK;
                    Status.DEF += equipItem.DEF;
                    Status.CRI += equipItem.CRI;
                    Status.HP += equipItem.HP;
                    Status.EVADE += equipItem.EVADE;
                    Status.CRIDG += equipItem.CRIDG;

                    if ( equipItem is WeaponItem ) {
                        WeaponItem item_weapon = equipItem as WeaponItem;
                        Status.ATK += item_weapon.EXP_ATK;
                        Status.DEF += item_weapon.EXP_DEF;
                        Status.CRI += item_weapon.EXP_CRI;
                        Status.HP += item_weapon.EXP_HP;
                        Status.EVADE += item_weapon.EXP_EVADE;
                        Status.CRIDG += item_weapon.EXP_CRI_DMG;
                    }
                    else if ( equipItem is ArmorItem ) {
                        ArmorItem item_armor = equipItem as ArmorItem;
                        Status.ATK += item_armor.EXP_ATK;
                        Status.DEF += item_armor.EXP_DEF;
                        Status.CRI += item_armor.EXP_CRI;
                        Status.HP += item_armor.EXP_HP;
                        Status.EVADE += item_armor.EXP_EVADE;
                        Status.CRIDG += item_armor.EXP_CRI_DMG;
                    }
                }
            }
        }

        Status.MaxHP = Status.HP;
        Status.HP_t = Status.HP;
    }

    /// <summary>
    /// Equips up to six items without recalculating after each one, then recalculates once;
    /// EquipItem skips null arguments.
    /// </summary>
    public void PresetEquipment( EquipItem armorItem, EquipItem weaponItem, EquipItem Item1, EquipItem Item2, EquipItem Item3, EquipItem Item4 ) {
        this.EquipItem( armorItem, false );
        this.EquipItem( weaponItem, false );
        this.EquipItem( Item1, false );
        this.EquipItem( Item2, false );
        this.EquipItem( Item3, false );
        this.EquipItem( Item4, false );

        CalcEquipedStat();
    }

    public EquipItem GetEquipedItem( EquipSlot slot ) {
        return EquipmentItems[ slot ];
    }
    public EquipItem GetEquipedItem( string slot ) {
        return EquipmentItems[ ItemInfo.GetEquipSlot( slot ) ];
    }

    /// <summary>
    /// Returns the item in enItem's slot, which may be a different item than enItem; null when the
    /// type has no slot.
    /// </summary>
    public InvenItem GetEquipedItem( InvenItem enItem ) {
        EquipSlot slot = ItemInfo.GetEquipSlot( enItem.Type );

        if ( slot == EquipSlot.None ) {
            return null;
        }

        return EquipmentItems[ slot ];
    }

    /// <summary>
    /// Heroes can't unequip weapons or armor. Otherwise the method empties the item's slot,
    /// recalculates stats, and returns whatever the slot held.
    /// </summary>
    public InvenItem UnEquipItem( EquipItem enItem ) {
        if ( enItem == null ) {
            return null;
        }

        if ( this is CHero ) {
            if ( enItem is WeaponItem || enItem is ArmorItem ) {
                TELSAVAN.LogError( "Weapon or Armor can`t unequip!!" );
                return null;
            }
        }

        EquipSlot slot = ItemInfo.GetEquipSlot( enItem.Type );

        if ( slot == EquipSlot.None ) {
            return null;
        }

        InvenItem tmpEquipItem = EquipmentItems[ slot ];
        EquipmentItems[ slot ] = null;

        CalcEquipedStat();

        return tmpEquipItem;
    }
    /// <summary>
    /// Equips the item to the character.
    /// </summary>
    /// <returns>Previous equiped item. Null if there isnt.</returns>
    /// <param name="enItem">Enhanceable item.</param>
    public InvenItem EquipItem( EquipItem enItem, bool isRefreshStat = true ) {
        // Refuses items the class can't use or that have no slot, and returns the replaced item.
        // Armor and weapon changes also call the virtual ChangeArmor or ChangeWeapon hook.
        if ( enItem == null ) {
            return null;
        }

        if ( !PlayerInventory.isEquip_AbleClass( enItem.GetStaticInfo(), Status.CLASS ) ) {
            return null;
        }

        EquipSlot slot = ItemInfo.GetEquipSlot( enItem.Type );
        if ( slot == EquipSlot.None ) {
            return null;
        }

        InvenItem tmpEquipItem = EquipmentItems[ slot ];
        EquipmentItems[ slot ] = enItem;

        if ( slot == EquipSlot.Armor ) {
            ChangeArmor( enItem );
        }
        if ( slot == EquipSlot.Weapon ) {
            ChangeWeapon( enItem );
        }

        // Only weapon or armor changes alter the face portrait; other slots leave the refresh
        // flag as it is.
        bNeedFaceSnapRefresh = bNeedFaceSnapRefresh || slot == EquipSlot.Weapon || slot == EquipSlot.Armor;

        if ( isRefreshStat ) {
            CalcEquipedStat();
        }

        return tmpEquipItem;
    }

    public virtual void ChangeArmor( InvenItem enItem ) {
        return;
    }

    public virtual void ChangeWeapon( InvenItem enItem ) {
        return;
    }
    #endregion

    /// <summary>
    /// Runs the current state coroutine to completion, then whichever state executeState names
    /// next; setting executeState to null ends the machine. The first yield delays the first state
    /// by one frame.
    /// </summary>
    protected IEnumerator UpdateFSM( StateDelegator state ) {
        executeState = state;

        yield return null;

        while ( true ) {
            if ( executeState == null ) {
                break;
            }

            // State comparisons elsewhere rely on delegate equality: the same method on this
            // instance compares equal.
            yield return StartCoroutine( executeState() );
        }
    }

    #region Action State
    protected StateDelegator executeState;
    private bool check = false;
    protected Dictionary<string, StateDelegator> actions;

    protected string actionAnim = string.Empty;
    protected string idleAnim = string.Empty;

    /// <summary>
    /// Maps an action name to a state; unknown names fall back to State_StandIdle.
    /// </summary>
    public void DoAction( string action ) {
        switch ( action ) {
        case "FieldStand":
            executeState = State_StandIdle;
            break;

        case "BattleStand":
            executeState = State_BattleStand;
            break;

        case "CompFailed":
            executeState = State_CompFailed;
            break;

        case "UI_Idle2":
            executeState = State_Idle02forUI;
            break;

        default:
            executeState = State_StandIdle;
            break;

        }
    }

    /// <summary>
    /// Starts ChangeAction. Empty anim1 and anim2 mean idle_02 followed by idle_01.
    /// </summary>
    public void DoAction( string action, string anim1, string anim2 ) {
        StartCoroutine( ChangeAction( action, anim1, anim2 ) );
    }

    /// <summary>
    /// Stops the current clip only from the start or idle state, sets State_CreateIdle and records
    /// the two clips. After 0.05 s it switches to the create state named by action; any other name
    /// leaves the earlier state in place.
    /// </summary>
    IEnumerator ChangeAction( string action, string anim1 = "", string anim2 = "" ) {
        if ( executeState == State_Start || executeState == State_StandIdle ) {
            animation.Stop();
        }

        executeState = State_CreateIdle;

        if ( anim1 == string.Empty && anim2 == string.Empty ) {
            actionAnim = "idle_02";
            idleAnim = "idle_01";
        }
        else {
            actionAnim = anim1;
            idleAnim = anim2;
        }

        yield return new WaitForSeconds( 0.05f );

        switch ( action ) {
        case "CreateIdle":
            executeState = State_CreateIdle;
            break;

        case "CreateAction":
            executeState = State_CreateAction;
            break;

        }
    }

    /// <summary>
    /// Name of the method behind the current state; executeState must not be null.
    /// </summary>
    public string CurExecuteState () {
        System.Reflection.MethodInfo exeState = executeState.Method;
        return exeState.Name;
    }
    
    #endregion
    #region State_Method
    /// <summary>
    /// The base start state hands straight over to standing idle.
    /// </summary>
    protected virtual IEnumerator State_Start() {
        executeState = State_StandIdle;
        yield return null;
    }

    /// <summary>
    /// Plays idle_01 once on entry and waits until another state is chosen; most looping states
    /// follow this pattern.
    /// </summary>
    protected virtual IEnumerator State_StandIdle() {
		AnimationPlay( "idle_01", string.Empty, 0.2f );
        while ( true ) {
			if ( executeState != State_StandIdle ) {
                break;
            }

            yield return null;
        }
    }

    protected virtual IEnumerator State_BattleReadyIdle() {
        AnimationPlay( "idle_02", string.Empty, 0.2f );
        while ( true ) {
            if ( executeState != State_BattleReadyIdle ) {
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// The base social, create, chat and failure states only hand over to standing idle; they are
    /// virtual so subclasses can replace them.
    /// </summary>
    protected virtual IEnumerator State_SocialIdle() {
        executeState = State_StandIdle;
        yield return null;
    }

    protected virtual IEnumerator State_CreateIdle() {
        executeState = State_StandIdle;
        yield return null;
    }

    protected virtual IEnumerator State_CreateAction() {
        executeState = State_StandIdle;
        yield return null;
    }

    protected virtual IEnumerator State_ChatAction() {
        executeState = State_StandIdle;
        yield return null;
    }

    /// <summary>
    /// Plays chatAction with idle_01 queued, and replaces it if ChatAction stores a newer emoAction
    /// meanwhile. The state returns to standing idle when the emote's finish appears in
    /// endAniEvent, or exits quietly when another state takes over.
    /// </summary>
    protected virtual IEnumerator State_JustAni() {
        AnimationPlay( chatAction, "idle_01", 0.2f );
        while ( true ) {
            if ( executeState != State_JustAni ) {
                chatAction = string.Empty;
                break;
            }
            if ( chatAction != emoAction ) {
                chatAction = emoAction;
                AnimationPlay( emoAction, "idle_01", 0.2f );
            }
            if ( this.endAniEvent == chatAction ) {
                chatAction = string.Empty;
                this.endAniEvent = string.Empty;
                executeState = State_StandIdle;
                break;
            }
            yield return null;
        }
    }

    protected virtual IEnumerator State_CompFailed() {
        executeState = State_StandIdle;
        yield return null;
    }

    /// <summary>
    /// Plays run_01 while turning toward turnTarget at a slerp rate of 12 per second, checked after
    /// each fixed update. Within 5 degrees it snaps to face the target, goes idle and calls
    /// On_TurnAfterEvent with turnAfterArg. turnTarget and the callback are cleared only when a
    /// callback was set.
    /// </summary>
    protected virtual IEnumerator State_TurnToTarget() {
        AnimationPlay( "run_01", string.Empty, 0.2f );
        while ( true ) {
            Vector3 targetDir = turnTarget.transform.position - transform.position;
            targetDir = targetDir.normalized;
            Vector3 forward = transform.forward;
            Quaternion targetRotation = Quaternion.LookRotation( turnTarget.transform.position - transform.position, Vector3.up );
            transform.rotation = Quaternion.Slerp( transform.rotation, targetRotation, Time.deltaTime * 12.0f );

            float angle = Vector3.Angle( targetDir, forward );
            if ( angle < 5.0f ) {
                transform.LookAt( turnTarget.transform.position );

                executeState = State_StandIdle;
                if ( On_TurnAfterEvent != null ) {
                    On_TurnAfterEvent( this.turnAfterArg );

                    turnTarget = null;
                    On_TurnAfterEvent = null;
                    turnAfterArg = string.Empty;
                }
                break;
            }
            yield return new WaitForFixedUpdate();

        }
    }
    protected Action<string> On_TurnAfterEvent = null;
    protected string turnAfterArg = string.Empty;
    protected GameObject turnTarget = null;

    /// <summary>
    /// Plays idle_02 once and returns to standing idle when it finishes.
    /// </summary>
    private IEnumerator State_Idle02forUI() {
        AnimationPlay( "idle_02", string.Empty, 0.2f );

        while ( true ) {
            if ( executeState != State_Idle02forUI ) {
                break;
            }

            if ( endAniEvent == "idle_02" ) {
                endAniEvent = string.Empty;
                executeState = State_StandIdle;
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// After 0.6 s, plays die_01 and hides the nickname. Any state change during the loop is
    /// overwritten, so this death can't be interrupted. Once the timer passes the clip length, it
    /// hands off to DieEffect with the stored callback and marks the actor out.
    /// </summary>
    protected virtual IEnumerator State_BattleToDie() {

        yield return new WaitForSeconds( 0.6f );

        AnimationPlay( "die_01", string.Empty, 0.2f );
        ShowNickname( false );

        float timer = 0.0f;
        float tt = this.animation[ "die_01" ].length;
        while ( true ) {
            if ( executeState != State_BattleToDie ) {
                executeState = State_BattleToDie;
            }

            timer += Time.fixedDeltaTime;
            if ( tt < timer ) {
                DieEffect dieEffect = GetComponent<DieEffect>();
                if ( dieEffect == null ) {
                    dieEffect = this.gameObject.AddComponent<DieEffect>();
                }
                dieEffect.ToDie( this, On_DieComplete );
                executeState = State_DieTo;

                ResetColorEffect();
                IsOut = true;

                break;
            }
            yield return null;
        }
    }
    
    /// <summary>
    /// Runs to MyDummy at 10 units per second; MoveTowards lands exactly on the target, so the
    /// equality check ends the move.
    /// </summary>
    protected virtual IEnumerator State_GoToBattlePos() {
        AnimationPlay( "run_01", string.Empty, 0.2f );
        while ( true ) {
            transform.position = Vector3.MoveTowards( transform.position, MyDummy.position, 10.0f * Time.deltaTime );
            if ( transform.position == MyDummy.position ) {
                executeState = State_BattleStand;
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Clears the hit-reaction flag and loops idle_01 until another state is set.
    /// </summary>
    protected virtual IEnumerator State_BattleStand() {
        IsHitReaction = false;

        AnimationPlay( "idle_01", string.Empty, 0.2f );
        while ( true ) {
            if ( executeState != State_BattleStand ) {
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Splash skills face the same way as the actor's own dummy, and other skills look at the main
    /// target; then the skill animation starts.
    /// </summary>
    private void RunForTarget_ExecAction() {
        if ( pUseSkill.UseType.Contains( "Splash" ) ) {
            transform.rotation = MyDummy.rotation;
        }
        else {
            transform.LookAt( pTarget.transform.position );
        }

        executeState = State_UseSkill;
    }

    /// <summary>
    /// Runs toward the spot from GetAttackPosForTarget at 21 units per second, turning toward it,
    /// until within 0.2 units. When the attack is made from the current spot, the skill starts at
    /// once.
    /// </summary>
    protected virtual IEnumerator State_RunForTarget() {

        Vector3 targetPos = GetAttackPosForTarget();
        float seqTime = 1.0f;
        if ( targetPos == transform.position ) {
            RunForTarget_ExecAction();
            yield break;
        }

        AnimationPlay( "run_01", string.Empty, 0.2f );
        while ( true ) {
            if ( executeState != State_RunForTarget ) {
                break;
            }

            if ( Vector3.Distance( transform.position, targetPos ) > 0.2f ) {

                Vector3 targetDir = targetPos - transform.position;
                targetDir = targetDir.normalized;
                Quaternion targetRotation = Quaternion.LookRotation( targetDir, Vector3.up );
                transform.rotation = Quaternion.Slerp( transform.rotation, targetRotation, Time.fixedDeltaTime * 8.0f * seqTime );

                transform.position = Vector3.MoveTowards( transform.position, targetPos, Time.deltaTime * 21.0f * seqTime );
            }
            else {
                RunForTarget_ExecAction();
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Snaps onto the dummy and ends the action, which clears IsTurnAction for TurnOnCompleted.
    /// </summary>
    private void BackToPos_ActionEnd() {
        transform.position = MyDummy.position;
        transform.rotation = MyDummy.rotation;
        executeState = State_BattleStand;
        TurnOnActionEnd();
    }

    /// <summary>
    /// Mirror of State_RunForTarget heading back to MyDummy, finishing with BackToPos_ActionEnd.
    /// </summary>
    protected virtual IEnumerator State_BackToPos() {
        float seqTime = 1.0f;
        if ( transform.position == MyDummy.position ){
            BackToPos_ActionEnd();
            yield break;
        }

        AnimationPlay( "run_01", string.Empty, 0.2f );
        while ( true ) {
            if ( executeState != State_BackToPos ) {
                break;
            }

            if ( Vector3.Distance( transform.position, MyDummy.position ) > 0.2f ) {

                Vector3 targetDir = MyDummy.position - transform.position;
                targetDir = targetDir.normalized;
                Quaternion targetRotation = Quaternion.LookRotation( targetDir, Vector3.up );
                transform.rotation = Quaternion.Slerp( transform.rotation, targetRotation, Time.fixedDeltaTime * 8.0f * seqTime );

                transform.position = Vector3.MoveTowards( transform.position, MyDummy.position, Time.deltaTime * 21.0f * seqTime );
            }
            else {
                BackToPos_ActionEnd();
                break;
            }

            yield return null;
        }

    }

    /// <summary>
    /// Plays casting_01 and moves to State_RunForTarget when its finish appears in endAniEvent,
    /// updating SkillStep at the start and the end.
    /// </summary>
    protected virtual IEnumerator State_SkillCasting() {
        SkillStep = SkillSequence.StartCasting;
        AnimationPlay( "casting_01", string.Empty, 0.2f );
        while ( true ) {
            if ( this.endAniEvent == "casting_01" ) {
                this.endAniEvent = string.Empty;
                this.executeState = State_RunForTarget;
                SkillStep = SkillSequence.EndCasting;
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Plays the skill's clip with run_01 queued, or idle_01 when the actor is already on its dummy
    /// and won't run back. The state waits for a finished clip name containing attack or skill, so
    /// skill clips must be named that way. SkillStep marks start and end only for critical action
    /// skills, and prev_key is cleared so this animation's first event key is accepted.
    /// </summary>
    protected virtual IEnumerator State_UseSkill() {

        string nextAnim = "run_01";
        if ( transform.position == MyDummy.position ) {
            nextAnim = "idle_01";
        }
        if ( pUseSkill.IsAction && IsCritical ) {
            SkillStep = SkillSequence.StartUseSkill;
        }

        prev_key = string.Empty;

        AnimationPlay( pUseSkill.ActiveInfo.AnimClip, nextAnim, 0.1f );

        while ( true ) {
            if ( endAniEvent.Contains( "attack" ) || endAniEvent.Contains( "skill" ) ) {
                if ( pUseSkill.IsAction && IsCritical ) {
                    SkillStep = SkillSequence.EndUseSkill;
                }
                endAniEvent = string.Empty;

                executeState = State_BackToPos;
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Restarts into damage_01 and waits for its length. Afterwards a dead actor with no pending
    /// attackers dies, a stunned actor returns to the stun state, and any other goes back to
    /// standing. A missing damage_01 is logged, but its length is read right after, so the clip
    /// must exist.
    /// </summary>
    protected virtual IEnumerator State_HitDamage01() {

        float te = 0.0f;
        if ( this.animation[ "damage_01" ] == null ) {
            TELSAVAN.LogWarning( Status.ID + " - " + Status.NAME );
        }
        float le = this.animation[ "damage_01" ].length;
        
        IsHitReaction = true;

        this.animation.Stop();
        AnimationPlay( "damage_01", string.Empty, 0.2f );

        while ( true ) {

            if ( executeState != State_HitDamage01 ) {
                break;
            }

            te += Time.deltaTime;
            if ( te > le ) {
                endAniEvent = string.Empty;

                IsHitReaction = false;

                if ( _AttackerList.Count == 0 && Status.IsDie ) {
                    TurnOnHitDie();
                }
                else if ( FindStateEffect( "Stun" ) != null ) {
                    executeState = State_StateEffect_Stun;
                }
                else {
                    executeState = State_BattleStand;
                }

                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Plays the clip set by Reaction_StateEffect until another state is set, or until death once
    /// no attackers are pending.
    /// </summary>
    protected virtual IEnumerator State_StateEffect_Stun() {
        IsHitReaction = false;

        this.animation.Stop();
        AnimationPlay( SE_AnimClip, string.Empty, 0.2f );

        while ( true ) {

            if ( executeState != State_StateEffect_Stun ) {
                break;
            }

            if ( _AttackerList.Count == 0 && Status.IsDie ) {
                TurnOnHitDie();
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Same as the stun state, for sleep.
    /// </summary>
    protected virtual IEnumerator State_StateEffect_Sleep() {
        IsHitReaction = false;

        this.animation.Stop();
        AnimationPlay( SE_AnimClip, string.Empty, 0.2f );

        while ( true ) {

            if ( executeState != State_StateEffect_Sleep ) {
                break;
            }

            if ( _AttackerList.Count == 0 && Status.IsDie ) {
                TurnOnHitDie();
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// After 0.2 s, plays die_01, clears colour, effects, shadow and nickname, and lets both groups
    /// re-check their passives. Clips longer than 1.8 s are cut to 80%, so 2.5 s waits 2.0 s. Then
    /// DieEffect runs with no callback, HP is pinned to 0 and the actor is marked out.
    /// </summary>
    protected virtual IEnumerator State_DamageToDie() {
        yield return new WaitForSeconds( 0.2f );

        AnimationPlay( "die_01", string.Empty, 0.2f );
        ResetColorEffect();
        ClearStateEffects();
        ShowShadow( false );
        ShowNickname( false );
        On_DieComplete = null;

        float t = 0.0f;
        float l = this.animation[ "die_01" ].length;
        if ( l > 1.8f ) {
            l *= 0.8f;
        }
        // Both groups must be set, as they are during a battle.
        _MyGroup.CheckPassiveEffect();
        _EnGroup.CheckPassiveEffect();
        
        
        while ( true ) {
            
            t += Time.fixedDeltaTime;
            if ( t > l ) {
            
                DieEffect dieEffect = GetComponent<DieEffect>();
                if ( dieEffect == null ) {
                    dieEffect = this.gameObject.AddComponent<DieEffect>();
                }
                dieEffect.ToDie( this, On_DieComplete );
                ResetHP( 0 );

                IsOut = true;
                IsHitReaction = false;
                TELSAVAN.Log( "[ DAMAGE_TO_DIE B ] = " + Status.ID + " " + Status.NAME + " - IsOut!!!!!" );
                break;
            }
            yield return null;
        }

        executeState = State_DieTo;
        if ( executeState != State_DieTo ) {
            TELSAVAN.LogWarning( "executeState != State_DieTo : " + Status.NAME );
        }
    }

    /// <summary>
    /// Stays dead until a standing state is set, for example by Revival.
    /// </summary>
    protected virtual IEnumerator State_DieTo() {
        while ( true ) {
            if ( executeState == State_BattleStand
                  || executeState == State_StandIdle ) {
                break;
            }

            yield return null;
        }
    }

    protected virtual IEnumerator State_DieDisappear() {
        yield return null;
    }

    /// <summary>
    /// Waits while a scenario clip plays; leaving requires an explicit state change.
    /// </summary>
    protected virtual IEnumerator State_ScenarioAnim() {
        while ( true ) {
            if ( executeState != State_ScenarioAnim ) {
                break;
            }
            yield return null;
        }
    }
    #endregion

    #region status effect
    /// <summary>
    /// Turns counted by StatAmp_OnEffect since the last SetStatAmpEffect.
    /// </summary>
    protected int StatAmpTurnCount = 0;

    private List<CLeaderEffect> LeaderEffectList;
    protected List<CStatAmpEffect> StatAmpEffectList;
    protected Queue<PassiveEffectInfo> PassiveSkillQueue;
    protected List<CPassiveEffect> PassiveEffectList;

    public List<CStateEffect> StateEffectList;

    /// <summary>
    /// bk* hold the stats from before ApplyAdditiveEffect, for CancelAdditiveEffect to restore.
    /// </summary>
    public int bkATK;
    public int bkDEF;
    public int bkMaXHP;
    public float bkEVADE;
    public float bkCRI;
    public int bkCRIDG;

    /// <summary>
    /// add* accumulate leader, VIP and guild bonuses until ApplyAdditiveEffect adds them;
    /// ClearLeaderEffect zeroes them.
    /// </summary>
    [HideInInspector]
    public float addATK = 0;
    [HideInInspector]
    public float addDEF = 0;
    [HideInInspector]
    public float addMaXHP = 0;
    [HideInInspector]
    public float addCRIDG = 0;
    [HideInInspector]
    public float addEVADE = 0;
    [HideInInspector]
    public float addCRI = 0;

    /// <summary>
    /// Backs up the stats, then adds the accumulated bonuses; integer stats receive the bonus
    /// truncated, so addATK 100.7 adds 100. Pair each call with one CancelAdditiveEffect, because a
    /// second apply would back up values that are already raised.
    /// </summary>
    public void ApplyAdditiveEffect() {
        bkATK = Status.ATK;
        bkDEF = Status.DEF;
        bkMaXHP = Status.MaxHP;
        bkCRIDG = Status.CRIDG;
        bkEVADE = Status.EVADE;
        bkCRI = Status.CRI;

        Status.ATK += ( int )addATK;
        Status.DEF += ( int )addDEF;
        Status.MaxHP += ( int )addMaXHP;
        Status.CRIDG += ( int )addCRIDG;
        Status.EVADE += addEVADE;
        Status.CRI += addCRI;

        TELSAVAN.LogWarning( "Apply AdditiveEffect = " + Status.NAME + " :  " + Status.ATK + "(" + addATK + ")  " + Status.DEF + "(" + addDEF + ")  " + Status.MaxHP + "(" + addMaXHP + ")  " + Status.CRIDG + "(" + addCRIDG + ")  " + Status.EVADE + "(" + addEVADE + ")  " + Status.CRI + "(" + addCRI + ")  " );
    }

    /// <summary>
    /// Restores the backed-up stats and clears leader effects and all add* values, so the bonuses
    /// must be recalculated before the next apply.
    /// </summary>
    public void CancelAdditiveEffect() {
        Status.ATK = bkATK;
        Status.DEF = bkDEF;
        Status.MaxHP = bkMaXHP;
        Status.CRIDG = bkCRIDG;
        Status.EVADE = bkEVADE;
        Status.CRI = bkCRI;

        TELSAVAN.LogWarning("Cancel AdditiveEffect = " + Status.NAME + " :  " + Status.ATK + "(" + addATK + ")  " + Status.DEF + "(" + addDEF + ")  " + Status.MaxHP + "(" + addMaXHP + ")  " + Status.CRIDG + "(" + addCRIDG + ")  " + Status.EVADE + "(" + addEVADE + ")  " + Status.CRI + "(" + addCRI + ")  " );

        ClearLeaderEffect();
    }

    /// <summary>
    /// Stored leader effect, summed into the add* totals by CalcLeaderEffect.
    /// </summary>
    public void AddLeaderEffect( CLeaderEffect pEffect ) {
        LeaderEffectList.Add( pEffect );
    }

    public void ClearLeaderEffect() {
        bkATK = bkDEF = bkMaXHP = bkCRIDG = 0;
        bkEVADE = bkCRI = 0f;

        addATK = addDEF = addMaXHP = addCRIDG = 0;
        addEVADE = addCRI = 0f;

        LeaderEffectList.Clear();
    }

    /// <summary>
    /// Skill info of the first leader effect, or null when there is none.
    /// </summary>
    public LeaderSkillInfo GetLeaderSkillInfo() {
        if ( LeaderEffectList.Count >= 1 ) {
            return LeaderEffectList[0].SkillInfo;
        }
        return null;
    }

    /// <summary>
    /// Adds each leader effect to the add* totals; calling this twice without clearing doubles
    /// them.
    /// </summary>
    public void CalcLeaderEffect() {
        for ( int i = 0 ; i < LeaderEffectList.Count ; i++ ) {
            addATK += LeaderEffectList[i].ATK;
            addDEF += LeaderEffectList[i].DEF;
            addMaXHP += LeaderEffectList[i].MaXHP;
            addCRIDG += LeaderEffectList[i].CRIDG;
            addEVADE += LeaderEffectList[i].EVADE;
            addCRI += LeaderEffectList[i].CRI;
        }
    }

    /// <summary>
    /// VIP bonuses are percentages of the current stats: an Attack value of 10 on ATK 1000 adds 100
    /// to addATK. Unknown types are only logged.
    /// </summary>
    public void CalcVIPBuffEffect() {
        List<VipBuff> buffedEffect = PlayerHeros.GetVipBuffs( Status.IFF );

        if ( buffedEffect == null ) {
            return;
        }
       
        for ( int i = 0; i < buffedEffect.Count; i++ ) {
            switch (buffedEffect[i].Type) {
            case "Attack":
                    addATK += (Status.ATK * (buffedEffect[i].Value / 100f));
                    break;
            case "Defence":
                    addDEF += (Status.DEF * (buffedEffect[i].Value / 100f));
                    break;
            case "Hp":
                    addMaXHP += (Status.MaxHP * (buffedEffect[i].Value / 100f));
                    break;
            case "Evade":
                    addEVADE += (Status.EVADE * (buffedEffect[i].Value / 100f));
                    break;
            case "Critical":
                    addCRI += (Status.CRI * (buffedEffect[i].Value / 100f));
                    break;
            default :
                    TELSAVAN.LogError("wrong vipbuff type = " + buffedEffect[i].Type);
                    break;
            }
        }
    }

    /// <summary>
    /// Guild Attack and Hp buffs add a percentage of the current ATK and MaxHP, only when guild
    /// info exists.
    /// </summary>
    public void CalcGuildBuffEffect() {
        if ( GuildManager._myGuildInfo != null ) {
            GuildOwnBuffInfo buffInfo = GuildManager._myGuildInfo.GetBuff( "Attack" );
            if ( buffInfo != null ) {
                addATK += ( Status.ATK * buffInfo.value / 100f );
            }

            buffInfo = GuildManager._myGuildInfo.GetBuff( "Hp" );
            if ( buffInfo != null ) {
                addMaXHP += ( Status.MaxHP * buffInfo.value / 100f );
            }
        }
    }
    #region StatAmpEffect
    /// <summary>
    /// Appends one amp effect per entry and restarts the turn count; existing entries stay in the
    /// list.
    /// </summary>
    public void SetStatAmpEffect( List<StatAmp> ampInfo ) {
        if ( ampInfo == null ) {
            TELSAVAN.LogError( "ampInfo is null" );
            return;
        }

        StatAmpTurnCount = 0;
        for ( int i = 0 ; i < ampInfo.Count ; i++ ) {
            StatAmpEffectList.Add( new CStatAmpEffect( this, ampInfo[i].Effect_Type, ampInfo[i].Effect_Value, ampInfo[i].Turn ) );
        }
    }

    /// <summary>
    /// Advances the shared turn count and lets every amp effect react to the new count.
    /// </summary>
    public void StatAmp_OnEffect() {
        StatAmpTurnCount++;
        for ( int i = 0 ; i < StatAmpEffectList.Count ; i++ ) {
            StatAmpEffectList[i].OnEffect( StatAmpTurnCount );
        }
    }

    #endregion

    #region PassiveEffect
    /// <summary>
    /// Refills the trigger queue from the passive effects of every active passive skill, tagging
    /// each one with its skill. It also empties the list of applied passive effects without calling
    /// DropOnEffect on them.
    /// </summary>
    public void ApplyPassiveSkillData() {
        PassiveSkillQueue.Clear();
        PassiveEffectList.Clear();

        for ( int i = 0 ; i < SkillItems.Count ; i++ ) {
            if ( SkillItems[i].SkillType == "Passive" && SkillItems[i].IsActive ) {
                for ( int j = 0 ; j < SkillItems[i].PassiveInfo.PassiveEffectList.Count ; j++ ) {
                    PassiveEffectInfo pInfo = SkillItems[i].PassiveInfo.PassiveEffectList[j];
                    pInfo.pSkill = SkillItems[i];
                    PassiveSkillQueue.Enqueue( pInfo );
                    TELSAVAN.LogWarning( Status.NAME + " - " + pInfo.Effect_Type + " - " + pInfo.Event_Type );
                }
            }
        }
    }

    /// <summary>
    /// Empties the trigger queue, and calls DropOnEffect on every applied passive effect before
    /// clearing the list.
    /// </summary>
    public void ClearPassiveSkillData() {
        PassiveSkillQueue.Clear();
        for ( int i = 0 ; i < PassiveEffectList.Count ; i++ ) {
            PassiveEffectList[i].DropOnEffect();
        }
        PassiveEffectList.Clear();
    }

    /// <summary>
    /// Rotates the queue once through. Entries whose event matches check_type are cast and leave
    /// the queue for good; all others go back. Battle_Start and Cri_Dmg fire on a match, Health
    /// fires when HP is below half, and Ally_Die and Enemy_Die fire once the own or enemy group has
    /// a death. Nothing happens in tutorials or after death.
    /// </summary>
    public void CheckPassiveCondition( string check_type ) {
        if ( BattleManager.CurBattleType == "Tutorial" ) {
            return;
        }
        if ( Status.IsDie ) {
            return;
        }

        // The count is captured first because entries are re-enqueued during the loop.
        int queueCount = PassiveSkillQueue.Count;
        string event_type = string.Empty;
        float event_value = 0.0f;

        for ( int i = 0 ; i < queueCount ; i++ ) {
            PassiveEffectInfo pInfo = PassiveSkillQueue.Dequeue();
            event_type = pInfo.Event_Type;
            event_value = pInfo.Event_Value;

            if ( check_type == "Battle_Start" && event_type == check_type ) {
                TELSAVAN.LogWarning( "Start = " + Status.NAME + " - " + pInfo.Effect_Type + " - " + pInfo.Event_Type );
                CastPassiveEffect( pInfo );
            }
            else if ( check_type == "Cri_Dmg" && event_type == check_type ) {
                TELSAVAN.LogWarning( "Start = " + Status.NAME + " - " + pInfo.Effect_Type + " - " + pInfo.Event_Type );
                CastPassiveEffect( pInfo );
            }
            else if ( check_type == "Health" && event_type == check_type ) {
                TELSAVAN.LogWarning( "Check Health = " + Status.PrgsHP + " - " + event_value );
                if ( Status.PrgsHP < 0.5f ) {
                    TELSAVAN.LogWarning( "Start = " + Status.NAME + " - " + pInfo.Effect_Type + " - " + pInfo.Event_Type );
                    CastPassiveEffect( pInfo );
                }
                else {
                    PassiveSkillQueue.Enqueue( pInfo );
                }
            }
            else if ( check_type == "Ally_Die" && event_type == check_type ) {
                TELSAVAN.LogWarning( "Check Ally_Die = " + _MyGroup.DieCount + " - " + event_value );
                if ( _MyGroup.DieCount >= 1 ) {
                    TELSAVAN.LogWarning( "Start = " + Status.NAME + " - " + pInfo.Effect_Type + " - " + pInfo.Event_Type );
                    CastPassiveEffect( pInfo );
                }
                else {
                    PassiveSkillQueue.Enqueue( pInfo );
                }
            }
            else if ( check_type == "Enemy_Die" && event_type == check_type ) {
                TELSAVAN.LogWarning( "Check Enemy_Die = " + _EnGroup.DieCount + " - " + event_value );
                if ( _EnGroup.DieCount >= 1 ) {
                    TELSAVAN.LogWarning( "Start = " + Status.NAME + " - " + pInfo.Effect_Type + " - " + pInfo.Event_Type );
                    CastPassiveEffect( pInfo );
                }
                else {
                    PassiveSkillQueue.Enqueue( pInfo );
                }
            }
            else {
                PassiveSkillQueue.Enqueue( pInfo );
            }
        }
    }

    /// <summary>
    /// Self passives attach to this actor. Ally and Enemy passives attach to every living member of
    /// that group, with this actor as caster. The call is skipped when an applied passive's effect
    /// type equals the event type.
    /// </summary>
    public void CastPassiveEffect( PassiveEffectInfo peInfo ) {
        if ( IsPassiveEffect( peInfo.Event_Type ) ) {
            return;
        }

        if ( peInfo.TargetType == "Self" ) {
            AttachPassiveEffect( this, peInfo );
        }
        else {
            List<CActor> temp = null;
            if ( peInfo.TargetType == "Ally" ) {
                temp = _MyGroup.entryMembers;
            }
            else if ( peInfo.TargetType == "Enemy" ) {
                temp = _EnGroup.entryMembers;
            }
            else {
                TELSAVAN.LogError( "wrong peInfo.TargetType = " + peInfo.TargetType );
            }

            if ( temp != null ) {
                for ( int i = 0 ; i < temp.Count ; i++ ) {
                    if ( !temp[i].Status.IsDie ) {
                        temp[i].AttachPassiveEffect( this, peInfo );
                    }
                }
            }
            else {
                TELSAVAN.LogError( "entryMembers is null = " + peInfo.TargetType );
            }
        }
    }

    /// <summary>
    /// Parses a comma-separated list of immune types and attaches each as a self passive with a
    /// 99-turn event. If a Start-type passive already exists, the rest of the list is skipped.
    /// </summary>
    public void CastPassiveImmune( string option ) {
        if ( StringExtension.IsNullOrEmpty( option ) ) {
            return;
        }
        if ( !option.Contains( "Immune" ) ) {
            TELSAVAN.LogError( "wrong option = " + option );
            return;
        }

        string[] immunes = option.Split(',');
        for ( int i = 0 ; i < immunes.Length ; i++ ) {
            immunes[i] = immunes[i].Trim();

            PassiveEffectInfo peInfo = new PassiveEffectInfo();
            peInfo.Event_Type = "Start";
            peInfo.Event_Turn = 99;
            peInfo.Event_Value = 0;

            peInfo.TargetType = "Self";
            peInfo.Effect_Type = immunes[i];
            peInfo.Effect_Value = 0;

            peInfo.pSkill = null;

            if ( IsPassiveEffect( peInfo.Event_Type ) ) {
                return;
            }

            AttachPassiveEffect( this, peInfo );
        }
    }

    /// <summary>
    /// One passive per effect type. A new one replaces the old only with a higher value, or an
    /// equal value and a longer Event_Turn; for example, 15 replaces 10. Otherwise the call is
    /// ignored.
    /// </summary>
    public void AttachPassiveEffect( CActor cast, PassiveEffectInfo peInfo ) {
        CPassiveEffect pEffect = FindPassiveEffect( peInfo.Effect_Type );
        if ( pEffect != null ) {
            PassiveEffectInfo oldpInfo = pEffect.EffectInfo;
            if ( oldpInfo.Effect_Value < peInfo.Effect_Value ||
                    ( oldpInfo.Effect_Value == peInfo.Effect_Value && oldpInfo.Event_Turn < peInfo.Event_Turn ) ) {
                DetachPassiveEffect( pEffect, false );
            }
            else {
                return;
            }
        }

        TELSAVAN.LogWarning( "AttachPassiveEffect = " + peInfo.Effect_Type + " -  " + peInfo.Effect_Value + "  (" + cast.Status.NAME + " => " + Status.NAME + ")" );

        pEffect = CPassiveEffect.Create( cast, this, peInfo );
        pEffect.ApplyOnEffect();
        PassiveEffectList.Add( pEffect );

        if ( HUPStatus != null ) {
            HUPStatus.UpdateSlots();
        }
    }

    /// <summary>
    /// slotUpdate false skips the head-up refresh when a replacement follows immediately.
    /// </summary>
    public void DetachPassiveEffect( CPassiveEffect pEffect, bool slotUpdate = true ) {
        if ( pEffect == null ) {
            return;
        }

        pEffect.DropOnEffect();
        PassiveEffectList.Remove( pEffect );
        if ( slotUpdate ) {
            if ( HUPStatus != null ) {
                HUPStatus.UpdateSlots();
            }
        }
    }

    /// <summary>
    /// First applied passive with that effect type, or null.
    /// </summary>
    public CPassiveEffect FindPassiveEffect( string type ) {
        for ( int i = 0 ; i < PassiveEffectList.Count ; i++ ) {
            if ( PassiveEffectList[i].EffType == type ) {
                return PassiveEffectList[i];
            }
        }
        return null;
    }

    public bool IsPassiveEffect( string type ) {
        for ( int i = 0 ; i < PassiveEffectList.Count ; i++ ) {
            if ( PassiveEffectList[i].EffType == type ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Iterates backward because detaching removes entries from the list.
    /// </summary>
    public void ClearPassiveEffect( string type ) {
        int i = PassiveEffectList.Count - 1;
        for ( ; i >= 0 ; i-- ) {
            if ( PassiveEffectList[i].EffType == type ) {
                DetachPassiveEffect( PassiveEffectList[i] );
            }
        }
    }

    /// <summary>
    /// Ticks every passive and detaches those whose count reaches 0 or less, iterating backward so
    /// removal is safe.
    /// </summary>
    public void PassiveEffect_OnTurnCount() {
        int i = PassiveEffectList.Count - 1;
        for ( ; i >= 0 ; i-- ) {
            if ( PassiveEffectList[i].TurnCount() <= 0 ) {
                DetachPassiveEffect( PassiveEffectList[i] );
            }
        }
    }

    /// <summary>
    /// Runs the damage through each passive in order; -1 from any of them means immune and stops
    /// the chain.
    /// </summary>
    public int PassiveEffect_OnEffect( string attackType, int atkDamage ) {
        for ( int i = 0 ; i < PassiveEffectList.Count ; i++ ) {
            atkDamage = PassiveEffectList[i].ExecOnEffect( attackType, atkDamage );
            if ( atkDamage == -1 ) {
                return atkDamage;
            }
        }
        return atkDamage;
    }

    /// <summary>
    /// Attack-side passive hook, run only on the final hit key.
    /// </summary>
    public void PassiveEffect_OnAtkEffect( KeyHit _keyHit ) {
        if ( _keyHit != KeyHit.End ) {
            return;
        }

        for ( int i = 0 ; i < PassiveEffectList.Count ; i++ ) {
            PassiveEffectList[i].ExecOnAtkEffect();
        }
    }

    public void PassiveEffect_OnDrain() {
        for ( int i = 0 ; i < PassiveEffectList.Count ; i++ ) {
            PassiveEffectList[i].OnDrainHP();
        }
    }

    /// <summary>
    /// True when any applied passive reports the given effect type.
    /// </summary>
    public bool PassiveEffect_IsImmune( CPassiveEffect.EffectType etype ) {
        for ( int i = 0; i < PassiveEffectList.Count; i++ ) {
            if ( PassiveEffectList[ i ].CurEffectType( etype ) ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Queues a label for ShowAttachedEffectLabel to show.
    /// </summary>
    public void PassiveEffect_ShowLabel( string text ) {
        AddEffectLabel( "passive", text );
    }
    #endregion

    #region StateEffect
    /// <summary>
    /// Accepts only Buff or Debuff effects and plays their sound. Instant effects apply once and
    /// aren't stored. Lasting effects first pass StateEffect_XORCheck, which may remove conflicting
    /// effects or refuse this one; a stored can't-skill debuff blocks the party slot.
    /// </summary>
    public void AttachStateEffect( CStateEffect stateEffect ) {
        if ( stateEffect == null ) {
            return;
        }

        if ( stateEffect.Type != "Buff" && stateEffect.Type != "Debuff" ) {
            TELSAVAN.LogError( "@@@@ wrong StateEffect = " + stateEffect.Type + " - " + stateEffect.Id );
            return;
        }

        stateEffect.Sound();

        if ( !stateEffect.IsInstantly ) {
            if ( StateEffect_XORCheck( stateEffect ) ) {
                stateEffect.ApplyOnEffect( this );
                StateEffectList.Add( stateEffect );

                if ( stateEffect.Type == "Debuff" && stateEffect.IsCantSkill ) {
                    if ( partySlot != null ) {
                        partySlot.CantSkill( true );
                    }
                }

                // HUPStatus is checked for null here and in DetachStateEffect.
                if ( HUPStatus != null ) {
                    HUPStatus.UpdateSlots();
                }
            }
        }
        else {
            stateEffect.ApplyOnEffect( this );
        }
    }

    /// <summary>
    /// Releases the party slot block for can't-skill debuffs, drops the effect and removes it. null
    /// is a no-op, so FindStateEffect results can be passed in directly.
    /// </summary>
    public void DetachStateEffect( CStateEffect stateEffect ) {
        if ( stateEffect == null ) {
            return;
        }

        if ( stateEffect.Type == "Debuff" && stateEffect.IsCantSkill ) {
            if ( partySlot != null ) {
                partySlot.CantSkill( false );
            }
        }

        stateEffect.DropOnEffect();
        StateEffectList.Remove( stateEffect );
        if ( HUPStatus != null ) {
            HUPStatus.UpdateSlots();
        }
    }

    public CStateEffect FindStateEffect( string id ) {
        for ( int i = 0 ; i < StateEffectList.Count ; i++ ) {
            if ( StateEffectList[i].Id == id ) {
                return StateEffectList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// An empty id matches by type only; otherwise both type and id must match.
    /// </summary>
    public bool IsStateEffect( string type, string id = "" ) {
        if ( StringExtension.IsNullOrEmpty( id ) ) {
            for ( int i = 0 ; i < StateEffectList.Count ; i++ ) {
                if ( StateEffectList[i].Type == type ) {
                    return true;
                }
            }
        }
        else {
            for ( int i = 0 ; i < StateEffectList.Count ; i++ ) {
                if ( StateEffectList[i].Type == type && StateEffectList[i].Id == id ) {
                    return true;
                }
            }
        }
        return false;
    }

    public void ClearStateEffects( string type ) {
        int i = StateEffectList.Count - 1;
        for ( ; i >= 0 ; i-- ) {
            if ( StateEffectList[i].Type == type ) {
                DetachStateEffect( StateEffectList[i] );
            }
        }
    }

    /// <summary>
    /// Drops every effect and releases skill blocks, then clears the list in one step.
    /// </summary>
    public void ClearStateEffects() {
        for ( int i = 0 ; i < StateEffectList.Count ; i++ ) {
            if ( StateEffectList[ i ].Type == "Debuff" && StateEffectList[ i ].IsCantSkill && partySlot ) {
                partySlot.CantSkill( false );
            }

            StateEffectList[i].DropOnEffect();
        }
        StateEffectList.Clear();

        if ( HUPStatus != null ) {
            HUPStatus.UpdateSlots();
        }
    }

    /// <summary>
    /// Decides whether a new effect may be stored. The same id is replaced, and stat Up/Down pairs
    /// cancel each other, so AttackUp removes AttackDown. Sleep and Stun exclude each other by
    /// refusing the newcomer, and DrainHp and DrainHpParty replace each other. Unknown ids are
    /// refused.
    /// </summary>
    public bool StateEffect_XORCheck( CStateEffect stateEffect ) {
        switch ( stateEffect.Id ) {
        case "AttackUp":
            DetachStateEffect( FindStateEffect( "AttackUp" ) );
            DetachStateEffect( FindStateEffect( "AttackDown" ) );
            break;

        case "DefenceUp":
            DetachStateEffect( FindStateEffect( "DefenceUp" ) );
            DetachStateEffect( FindStateEffect( "DefenceDown" ) );
            break;

        case "EvadeUp":
            DetachStateEffect( FindStateEffect( "EvadeUp" ) );
            DetachStateEffect( FindStateEffect( "EvadeDown" ) );
            break;

        case "CriUp":
            DetachStateEffect( FindStateEffect( "CriUp" ) );
            DetachStateEffect( FindStateEffect( "CriDown" ) );
            break;

        case "AttackDown":
            DetachStateEffect( FindStateEffect( "AttackDown" ) );
            DetachStateEffect( FindStateEffect( "AttackUp" ) );
            break;

        case "DefenceDown":
            DetachStateEffect( FindStateEffect( "DefenceDown" ) );
            DetachStateEffect( FindStateEffect( "DefenceUp" ) );
            break;

        case "EvadeDown":
            DetachStateEffect( FindStateEffect( "EvadeDown" ) );
            DetachStateEffect( FindStateEffect( "EvadeUp" ) );
            break;

        case "CriDown":
            DetachStateEffect( FindStateEffect( "CriDown" ) );
            DetachStateEffect( FindStateEffect( "CriUp" ) );
            break;

        case "Sleep":
            if ( FindStateEffect( "Stun" ) != null ) {
                return false;
            }
            break;

        case "Stun":
            if ( FindStateEffect( "Sleep" ) != null ) {
                return false;
            }
            break;

        case "DrainHp":
            DetachStateEffect( FindStateEffect( "DrainHp" ) );
            DetachStateEffect( FindStateEffect( "DrainHpParty" ) );
            break;

        case "DrainHpParty":
            DetachStateEffect( FindStateEffect( "DrainHp" ) );
            DetachStateEffect( FindStateEffect( "DrainHpParty" ) );
            break;
        case "Protect":
            DetachStateEffect( FindStateEffect( "Protect" ) );
            break;

        case "Provoke":
            DetachStateEffect( FindStateEffect( "Provoke" ) );
            break;
            
        case "Bleeding":
            DetachStateEffect( FindStateEffect( "Bleeding" ) );
            break;
            
        case "Poison":
            DetachStateEffect( FindStateEffect( "Poison" ) );
            break;    
            
        case "Silence":
            DetachStateEffect( FindStateEffect( "Silence" ) );
            break;

        case "Vampire":
            DetachStateEffect( FindStateEffect( "Vampire" ) );
            break;

		case "PurityDebuff":
                DetachStateEffect( FindStateEffect( "PurityDebuff" ) );
                break;

        case "Barrier":
                DetachStateEffect( FindStateEffect( "Barrier" ) );
                break;

        case "PurifyBuff":
            DetachStateEffect( FindStateEffect( "PurifyBuff" ) );
            break;

            case "HealDec":
                DetachStateEffect( FindStateEffect( "HealDec" ) );
                break;

        default:
            TELSAVAN.LogWarning( "wrong StateEffect Id = " + stateEffect.Id );
            return false;
        }

        return true;
    }

    public void StateEffect_ShowLabel( string se_name ) {
        AddEffectLabel( "stateeffect", se_name );
    }

    /// <summary>
    /// True while any effect makes the actor skip its turn.
    /// </summary>
    public bool StateEffect_TurnPass() {
        for ( int i = 0; i < StateEffectList.Count; i++ ) {
            if ( StateEffectList[ i ].IsTurnPass ) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Ticks each effect and detaches expired ones, iterating backward.
    /// </summary>
    public void StateEffect_OnTurnCount() {
        int i = StateEffectList.Count - 1;
        for ( ; i >= 0 ; i-- ) {
            if ( StateEffectList[i].TurnCount() <= 0 ) {
                DetachStateEffect( StateEffectList[i] );
            }
        }
    }

    /// <summary>
    /// Lets each effect act once per turn on this actor.
    /// </summary>
    public void StateEffect_OnTurnEffect() {
        for ( int i = 0 ; i < StateEffectList.Count ; i++ ) {
            StateEffectList[i].EventOnTurn( this );
        }
    }

    /// <summary>
    /// Attacker-side effects react on the final hit key, with the current targets.
    /// </summary>
    public void StateEffect_OnAtkEffect( KeyHit _keyHit ) {
        if ( _keyHit != KeyHit.End ) {
            return;
        }

        for ( int i = 0 ; i < StateEffectList.Count ; i++ ) {
            StateEffectList[i].EventOnAtk( this, pTargets );
        }
    }

    /// <summary>
    /// Middle hits reach only Barrier effects. The final hit reaches every effect and removes
    /// Sleep, so being hit wakes a sleeper; iterating backward keeps indices valid while detaching.
    /// </summary>
    public void StateEffect_OnHitEffect( CActor attacker, _HitDamage hitDamage, string _state ) {
        if ( _state == "Hit" ) {
            for ( int i = 0 ; i < StateEffectList.Count ; i++ ) {
                if ( StateEffectList[ i ].Id == "Barrier" ) {
                    StateEffectList[i].EventOnHit( attacker, hitDamage );
                }
            }
        }
        else {
            int i = StateEffectList.Count - 1;
            for ( ; i >= 0 ; i-- ) {
                StateEffectList[i].EventOnHit( attacker, hitDamage );

                if ( StateEffectList[ i ].Id == "Sleep" ) {
                    DetachStateEffect( StateEffectList[ i ] );                    
                }
            }
        }
    }

    /// <summary>
    /// Sets each Drain effect's DrainHP from ATK: ATK 800 with EffectValue1 25 gives 200.
    /// </summary>
    public void StateEffect_OnDrain() {
        for ( int i = 0 ; i < StateEffectList.Count ; i++ ) {
            if ( StateEffectList[i].Id.Contains( "Drain" ) ) {
                StateEffectList[i].DrainHP = ( int )(Status.ATK * ( StateEffectList[i].EffectValue1 / 100f ));
            }
        }
    }

    /// <summary>
    /// Returns the damage that a Protect effect takes over; with several, the last one's result
    /// counts.
    /// </summary>
    public int StateEffect_OnProtect( CActor attacker, int damage, bool isCri ) {
        int p_damage = 0;
        for ( int i = 0 ; i < StateEffectList.Count ; i++ ) {
            if ( StateEffectList[i].Id.Contains( "Protect" ) ) {
                p_damage = StateEffectList[i].HitOnStart( attacker, damage, isCri );
            }
        }
        return p_damage;
    }

    /// <summary>
    /// Each HealDec effect gets the original amount, so the last one decides the result.
    /// </summary>
    public int StateEffect_OnHealDec( int _hp ) {
        int result_hp = _hp;
        for ( int i = 0; i < StateEffectList.Count; i++ )
        {
            if ( StateEffectList[ i ].Id.Contains( "HealDec" ) ) {
                result_hp = StateEffectList[ i ].EventOnEffect( "HealDec", _hp.ToString(), string.Empty );
            }
        }

        return result_hp;
    }

    /// <summary>
    /// Barrier effects are chained, each one reducing what the previous one left.
    /// </summary>
    public int StateEffect_OnBarrier( int _damage ) {
        int result_damage = _damage;
        for ( int i = 0; i < StateEffectList.Count; i++ ) {
            if ( StateEffectList[ i ].Id.Contains( "Barrier" ) ) {
                result_damage = StateEffectList[ i ].EventOnEffect( "Barrier", result_damage.ToString(), string.Empty );
            }
        }

        return result_damage;
    }
    #endregion
    #endregion

    #region SkillInfo
    public void Print_SkillList() {
        Debug.LogError( "(" + Status.NAME + ")  Skills = " + SkillInfoList.Count );
        for ( int i = 0 ; i < SkillInfoList.Count ; i++ ) {
            Debug.LogError( "    Skill = " + SkillInfoList[i].Id + " - " + SkillInfoList[i].SkillType + " - " + SkillInfoList[i].WeaponType );
        }
    }

    public void Print_SkillInfo() {
        Debug.LogError( "(" + Status.NAME + ")  Skills = " + SkillItems.Count );
        for ( int i = 0 ; i < SkillItems.Count ; i++ ) {
            Debug.LogError( SkillItems[ i ].SkillType + " = " + SkillItems[ i ].Id + " - " + SkillItems[ i ].CurTurn + " (" + SkillItems[ i ].MaxTurn + ")" );
        }
    }

    /// <summary>
    /// Active passive skills only.
    /// </summary>
    public List<SkillItem> UseablePassiveSkills() {
        return SkillItems.Where( m => m.SkillType == "Passive" && m.IsActive == true ).ToList();
    }
    public List<SkillInfo> SkillInfoList = new List<SkillInfo>();
    public List<SkillItem> SkillItems = new List<SkillItem>();

    /// <summary>
    /// Caches for the base attack and the action skill, filled by SkillItem_AddAttack or
    /// SetSkillItem.
    /// </summary>
    SkillItem _BaseAttack = null;
    SkillItem _ActionSkill = null;

    public void SetSkillInfo( List<SkillInfo> _skillInfoList ) {
        SkillInfoList = _skillInfoList;
    }

    /// <summary>
    /// Keeps the base attack across clears.
    /// </summary>
    public void SkillItem_Clear() {
        SkillItems.Clear();
        if ( _BaseAttack != null ) {
            SkillItems.Add( _BaseAttack );
        }
    }

    /// <summary>
    /// Replaces the existing Attack item with a new level-1 attack and caches it.
    /// </summary>
    public void SkillItem_AddAttack( string attackId ) {
        SkillItem attackItem = IsExistAttack();
        if ( attackItem != null ) {
            SkillItems.Remove( attackItem );
        }

        attackItem = new SkillItem( this, attackId, "Attack", 1, false );
        SkillItems.Add( attackItem );
        _BaseAttack = attackItem;
    }

    /// <summary>
    /// Keeps SkillItems ordered by OpenLv after each addition.
    /// </summary>
    public void SkillItem_AddSkill( SkillInfo _Info ) {
        SkillItems.Add( new SkillItem( this, _Info.Id, _Info.SkillType, _Info.Level, _Info.Action ) );
        SkillItems.Sort( ( x, y ) => x.OpenLv.CompareTo( y.OpenLv ) );
    }

    /// <summary>
    /// Rebuilds the list from skill infos, keeping the base attack.
    /// </summary>
    public void SkillItem_AddSkill( List<SkillInfo> skillList ) {
        SkillItem_Clear();
        for ( int i = 0 ; i < skillList.Count ; i++ ) {
            SkillItem_AddSkill( skillList[i] );
        }
        SkillItems.Sort( ( x, y ) => x.OpenLv.CompareTo( y.OpenLv ) );
    }

    /// <summary>
    /// Rebuilds the list from another actor's items, creating new SkillItem copies owned by this
    /// actor.
    /// </summary>
    public void SkillItem_AddSkill( List<SkillItem> skillList ) {
        SkillItem_Clear();
        for ( int i = 0 ; i < skillList.Count ; i++ ) {
            SkillItem src = skillList[i];
            SkillItems.Add( new SkillItem( this, src.Id, src.SkillType, src.SkillLv, src.IsAction ) );
        }
        SkillItems.Sort( ( x, y ) => x.OpenLv.CompareTo( y.OpenLv ) );
    }

    private SkillItem IsExistAttack() {
        for ( int i = 0 ; i < SkillItems.Count ; i++ ) {
            if ( SkillItems[i].SkillType == "Attack" ) {
                return SkillItems[i];
            }
        }
        return null;
    }

    private bool IsExistSkill( string skill_id ) {
        for ( int i = 0 ; i < SkillItems.Count ; i++ ) {
            if ( SkillItems[i].Id == skill_id ) {
                return true;
            }
        }
        return false;
    }

    public void Print_SkillItem() {
        for ( int i = 0 ; i < SkillItems.Count ; i++ ) {
            TELSAVAN.LogError( Status.NAME + " = " + SkillItems[i].Id + " - " + SkillItems[i].IsActive + " - " + SkillItems[i].IsAction + " - " + SkillItems[i].SkillLv + " - " + SkillItems[i].OpenLv );
        }
    }

    /// <summary>
    /// _ActionSkill must already be set, for example by SetSkillItem.
    /// </summary>
    public void UpdateSkillTurn() {
        _ActionSkill.TurnCount();
    }

    /// <summary>
    /// Skill chosen for the current turn; set in TurnOnAttackStart and cleared in TurnOnStart.
    /// </summary>
    public SkillItem pUseSkill = null;

    public SkillSequence SkillStep;

    /// <summary>
    /// The last Attack item becomes the base attack, and the last active action skill becomes the
    /// action skill.
    /// </summary>
    public void SetSkillItem() {
        for ( int i = 0 ; i < SkillItems.Count ; i++ ) {
            if ( SkillItems[i].SkillType == "Attack" ) {
                _BaseAttack = SkillItems[i];
            }
            if ( SkillItems[i].IsActive && SkillItems[i].IsAction ) {
                _ActionSkill = SkillItems[i];
            }
        }
    }

    /// <summary>
    /// Fills the cache on demand; a null result means the actor has no active action skill.
    /// </summary>
    public SkillItem GetActionSkill() {
        if ( _ActionSkill == null ) {
            SetSkillItem();
            if ( _ActionSkill == null ) {
                TELSAVAN.LogError( "AcitonSkill is null = " + Status.NAME );
            }
        }
        return _ActionSkill;
    }

    public SkillItem GetBaseAttack() {
        if ( _BaseAttack != null ) {
            return _BaseAttack;
        }

        TELSAVAN.LogError( "BaseAttack is null = " + Status.NAME );
        return null;
    }

    public SkillItem CurUseSkill() {
        if ( pUseSkill == null ) {
            TELSAVAN.LogError( "CurUseSkill is null = " + Status.NAME );
        }
        return pUseSkill;
    }

    private OutlineEffect outlineEffect = null;
    /// <summary>
    /// Adds the outline component once, then only enables it or ends it.
    /// </summary>
    public void ActivateSkillEffect( bool active ) {
        
        if ( active ) {
            if ( outlineEffect == null ) {
                outlineEffect = this.gameObject.AddComponent< OutlineEffect >();
                outlineEffect.StartEffect( 0.6f, Utils.ColorInt( 100, 180, 255 ) );   // target in
            }
           
            outlineEffect.enabled = true;
        }
        else {
            if ( outlineEffect != null ) {
                outlineEffect.EndEffect();
                outlineEffect.enabled = false;
            }
        }
    }

    /// <summary>
    /// Allies count down through their party slot and mark the skill ready at 0 unless blocked;
    /// other actors count down the action skill directly.
    /// </summary>
    public void SkillTurnCount() {
        if ( Status.IFF == IFFType.Ally ) {
            if ( partySlot != null ) {
                int turnCount = partySlot.TurnCount();
                if ( turnCount <= 0 && !partySlot.IsCantSkill ) {
                    partySlot.ReadySkill( true, true );
                }
            }
        }
        else {
            SkillItem useSkill = GetActionSkill();
            if ( useSkill != null ) {
                useSkill.TurnCount();
            }
        }
    }

    public bool IsSlotClicked = false;
    public void On_SlotActionSkill() {
        TELSAVAN.Log( "On_SlotActionSkill = true" );
        IsSlotClicked = true;
        partySlot.ShowWaitedEffect( true );
    }

    /// <summary>
    /// Silence forces the base attack. Allies use the slot's skill when it is ready; other actors
    /// use the action skill once its CurTurn reaches 0.
    /// </summary>
    public SkillItem AutoUseSkill() {
        TELSAVAN.Log( "AutoUseSkill" );

        if ( FindStateEffect( "Silence" ) != null ) {
            return GetBaseAttack();
        }

        SkillItem foundItem = null;

        if ( Status.IFF == IFFType.Ally ) {
            if ( partySlot == null ) {
                TELSAVAN.LogError( "partySlot is null = " + Status.NAME );
                return GetBaseAttack();
            }

            if ( partySlot.IsSkill ) {
                foundItem = partySlot.GetSkill();
            }
            else {
                foundItem = GetBaseAttack();
            }
        }
        else {
            foundItem = GetActionSkill();
            if ( foundItem == null || foundItem.CurTurn > 0 ) {
                foundItem = GetBaseAttack();
            }
        }

        return foundItem;
    }

    /// <summary>
    /// After an action skill, allies reset and flash their slot, while other actors reset the
    /// skill's turns; IsActionSkill is set in both cases.
    /// </summary>
    public void ResetSlot() {
        if ( pUseSkill != null && pUseSkill.IsAction ) {
            IsActionSkill = true;
            if ( Status.IFF == IFFType.Ally ) {
                IsSlotClicked = false;
                if ( partySlot != null ) {
                    partySlot.ResetTurn();
                    partySlot.ShowUseEffect();
                }
            }
            else {
                SkillItem useSkill = GetActionSkill();
                useSkill.ResetTurn();
            }
        }
    }

    /// <summary>
    /// Undimming also clears a pending slot click.
    /// </summary>
    public void DimmedSlot( bool dimmed ) {
        if ( !dimmed ) {
            IsSlotClicked = false;
        }

        if ( partySlot != null ) {
            partySlot.DimmedSkill( dimmed );
        }
    }
    #endregion

    #region EffectInfo

    List<IconInfo> EffectItemList = new List<IconInfo>();
    /// <summary>
    /// Reuses one list, so a reference a caller holds is cleared by the next call. Sleep and Stun
    /// get no icon.
    /// </summary>
    public List<IconInfo> GetEffectItems() {
        EffectItemList.Clear();
        for ( int i = 0 ; i < PassiveEffectList.Count ; i++ ) {
            EffectItemList.Add( new IconInfo( "iconStateEffect", PassiveEffectList[i].Icon ) );
        }
        for ( int i = 0 ; i < StateEffectList.Count ; i++ ) {
            CStateEffect item = StateEffectList[i];
            if ( item.Id == "Sleep" || item.Id == "Stun" ) {
            }
            else {
                EffectItemList.Add( new IconInfo( "iconStateEffect", item.Icon ) );
            }
        }
        return EffectItemList;
    }
    #endregion
    #region Add Effect on Character

    /// <summary>
    /// Pending floating text shown over the head.
    /// </summary>
    private class EffectLabel {
        public string type;
        public string text;

        public EffectLabel( string _type, string _text ) {
            type = _type;
            text = _text;
        }
    }
    private Queue<EffectLabel> effectLabelList = new Queue<EffectLabel>();
    /// <summary>
    /// Removes queued labels with the same text and enqueues the new one at the back.
    /// </summary>
    private void AddEffectLabel( string type, string text ) {
        for ( int i = 0 ; i < effectLabelList.Count ; i++ ) {
            EffectLabel tt = effectLabelList.Dequeue();
            if ( tt.text != text ) {
                effectLabelList.Enqueue( tt );
            }
        }
        effectLabelList.Enqueue( new EffectLabel( type, text ) );
    }

    /// <summary>
    /// Shows one queued label every 0.28 s while the actor is alive. BattleStart and BattleEnd
    /// start and stop this coroutine by name, which is why the string form is used.
    /// </summary>
    IEnumerator ShowAttachedEffectLabel() {
        yield return new WaitForSeconds( 0.1f );

        while ( true ) {
            if ( !Status.IsDie ) {
                if ( effectLabelList.Count > 0 ) {
                    EffectLabel pLabel = effectLabelList.Dequeue();
                    Label_HIT lblHit = Label_HITPool.GetLabel( "Label_HITg" );
                    lblHit.Effect( pLabel.text, GetHeadPosToScreen( CameraMode.Battle ), 0.0f );
                }
            }

            yield return new WaitForSeconds( 0.28f );
        }
    }
    #endregion
    #region BattleStatus - Member Variables
    /// <summary>
    /// Own and opposing battle groups, set by SetBattleData and cleared by BattleEnd.
    /// </summary>
    protected BattleGroup _MyGroup;
    protected BattleGroup _EnGroup;

    /// <summary>
    /// Allies use their slot index and enemies index + 5, so enemy slot 2 becomes 7; DieFrom stores
    /// this id.
    /// </summary>
    public int BattleId;
    /// <summary>
    /// Formation dummies; MyDummy is this actor's home spot.
    /// </summary>
    protected Transform[] _MyDummys;
    protected Transform[] _EnDummys;
    protected Transform MyDummy;

    public BattleGroup MyGroup {
        get {
            return _MyGroup;
        }
    }
    public bool IsAutoBattle {
        get {
            return PlayerGroup._autoBattle;
        }
    }
    /// <summary>
    /// True without a group; otherwise the group reports whether all its match members are dead.
    /// </summary>
    public bool IsNotMatch {
        get {
            if ( _MyGroup != null ) {
                return _MyGroup.IsDieOfAllMatchMembers();
            }
            return true;
        }
    }

    /// <summary>
    /// Turn flags: IsTurnAttack lasts until the final hit, IsTurnAction until the return run ends,
    /// and IsTurnPrgs until TurnOnCompleted sees both clear.
    /// </summary>
    public bool IsActionSkill = false;
    public bool IsCritical = false;
    public bool IsTurnAttack = false;
    public bool IsTurnAction = false;
    public bool IsTurnPrgs = false;
    public bool IsHitReaction = false;
    /// <summary>
    /// Set when the death sequence finishes; UseAttackSkill skips targets that are out.
    /// </summary>
    public bool IsOut = false;

    public PartySlot partySlot = null;
    #endregion

    public void SetBattleData( BattleGroup myGroup, BattleGroup enGroup ) {
        this._MyGroup = myGroup;
        this._EnGroup = enGroup;
    }

    /// <summary>
    /// Resolves the skill caches and clears leftover effects. It fires Battle_Start passives for
    /// allies only, except in Arena and Crusade where both sides fire them and in Tutorial where
    /// none do, then starts the label loop.
    /// </summary>
    public void BattleStart() {
        SetSkillItem();
        ClearStateEffects();

        if ( BattleManager.CurBattleType != "Tutorial" ) {
            if ( BattleManager.CurBattleType != "Arena" && BattleManager.CurBattleType != "Crusade" ) {
                if ( Status.IFF == IFFType.Ally ) {
                    CheckPassiveCondition( "Battle_Start" );

                }
            }
            else {
                CheckPassiveCondition( "Battle_Start" );
            }
        }

        StartCoroutine( "ShowAttachedEffectLabel" );
    }

    /// <summary>
    /// Clears effects and passives, stops the label loop, shows the shadow again and drops the
    /// group references.
    /// </summary>
    public void BattleEnd() {
        ClearStateEffects();
        ClearPassiveSkillData();

        StopCoroutine( "ShowAttachedEffectLabel" );
        
        ShowShadow( true );

        _MyGroup = null;
        _EnGroup = null;
    }

    public void GoToBattlePos() {
        executeState = State_GoToBattlePos;
    }

    /// <summary>
    /// Prepares a battle slot: hooks up the party slot, resets colours and HP_t, and picks sides by
    /// IFF, with enemies mirroring the dummy arrays. The actor is placed 5 units behind its dummy
    /// so GoToBattlePos can run it in, except GuildRaid enemies, which start on the dummy. Passive
    /// data loads under the same rules as in BattleStart.
    /// </summary>
    public void BattleReady( int index, Transform[] lDummy, Transform[] rDummy ) {
        IsSlotClicked = false;
        if ( partySlot != null ) {
            partySlot.On_UseSkill = On_SlotActionSkill;
        }

        if ( h_renderers == null ) {
            InitColorEffect();
        }
        ResetColorEffect();
        Status.HP_t = Status.HP;

        DieFrom = -1;
        if ( Status.IFF == IFFType.Ally ) {
            BattleId = index;
            _MyDummys = lDummy;
            _EnDummys = rDummy;
            MyDummy = _MyDummys[index];
        }
        else {
            BattleId = index + 5;
            _MyDummys = rDummy;
            _EnDummys = lDummy;
            MyDummy = _MyDummys[index];
        }

        if ( BattleManager.CurBattleType == "GuildRaid" && Status.IFF == IFFType.Enemy ) {
            transform.position = MyDummy.position;
            transform.rotation = MyDummy.rotation;
        }
        else {
            Vector3 bpos = MyDummy.position - (MyDummy.forward * 5.0f);
            transform.position = bpos;
            transform.rotation = MyDummy.rotation;
        }

        // The ground height for the shadow and indicator comes from the dummy; Awake must have
        // found both objects.
        shadow.GetComponent<Footstepfix>().BattlePosY( MyDummy.position );
        indicate.GetComponent<Footstepfix>().BattlePosY( MyDummy.position );

        // Five damage lists, one per target index, created once and reused.
        if ( pHitDamages == null ) {
            pHitDamages = new List<_HitDamage>[5];
            for ( int i = 0; i < pHitDamages.Length; i++ ) {
                pHitDamages[i] = new List<_HitDamage>();
            }
        }

        IsActionSkill = false;
        IsCritical = false;
        IsTurnAttack = false;
        IsTurnAction = false;
        IsTurnPrgs = false;
        IsHitReaction = false;
        IsOut = false;

        if ( BattleManager.CurBattleType != "Tutorial" ) {
            if ( BattleManager.CurBattleType != "Arena" && BattleManager.CurBattleType != "Crusade" ) {
                if ( Status.IFF == IFFType.Ally ) {
                    ApplyPassiveSkillData();
                }
            }
            else {
                ApplyPassiveSkillData();
            }
        }
    }

    public CActor[] GetAllyMembers() {
        if ( _MyGroup != null ) {
            return _MyGroup.battleMembers;
        }
        return null;
    }

    public CActor[] GetEnemyMembers() {
        if ( _EnGroup != null ) {
            return _EnGroup.battleMembers;
        }
        return null;
    }

    /// <summary>
    /// Melee stops 2 units in front of the target and Center halfway to it; ranged and unknown
    /// types stay in place.
    /// </summary>
    protected Vector3 GetAttackPosForTarget() {
        Vector3 targetPos = transform.position;
        if ( pUseSkill == null ) {
            TELSAVAN.LogError( "B pUseSkill is null = " + Status.NAME );
            return targetPos;
        }
        switch ( pUseSkill.UseType ) {
        case "Melee":
        case "Melee_Splash":
            targetPos = pTarget.transform.position + ( pTarget.transform.forward * 2.0f );
            break;
        case "Center":
        case "Center_Splash":
            targetPos = this.transform.position + ( pTarget.transform.position - this.transform.position ) / 2.0f;
            break;
        case "Magic":
        case "Magic_Splash":
        case "Splash":
        case "Shot":
            targetPos = this.transform.position;
            break;
        }

        return targetPos;
    }

    /// <summary>
    /// Returns the skill attack value; enemies outside Arena that aren't heroes just use ATK.
    /// Otherwise a level step of (skillLv + openLv − 2) × (damage_rate − damage) / 69 percent is
    /// added to the damage percent. For example, levels 3 and 1, damage 120, rate 189 and ATK 1000
    /// give a step of 2, and 1000 × 1.2 + 1000 × 0.02 = 1220.
    /// </summary>
    public float GetSkillLvAtk( CActor attacker, int skillLv, int openLv, int damage, int damage_rate ) {
        int atk_category = skillLv + openLv - 1;
        int grade = attacker.Status.GRADE;
        float value_a = 8.5f; // 스킬 레벨 증가율 
        float value = 70.0f;
        float statvalue = 0;
        float lvratio = 0f;
        string skillClass = string.Empty;
        // 캐릭터 클랙스 구분(기사,마법사,어벤져)
        if ( attacker is CHero ) {
            statvalue = 1f;
            skillClass = attacker.Status.ClsType + "_1";
        }
        else {
            if ( BattleManager.CurBattleType != "Arena" ) {
                if ( attacker.Status.IFF == IFFType.Ally ) {
                    MonsterAllyInfo monsterAllyInfo = MonsterAllyData.GetData( attacker.Status.ID );
                    statvalue = monsterAllyInfo.StatValue;
                    skillClass = monsterAllyInfo.Stat;
                }
                else {
                    return attacker.Status.ATK;
                }
            }
            else {
                MonsterAllyInfo monsterAllyInfo = MonsterAllyData.GetData( attacker.Status.ID );
                statvalue = monsterAllyInfo.StatValue;
                skillClass = monsterAllyInfo.Stat;
            }
        }

        // 스킬레벨과 오픈레벨로 증가량 계산
        lvratio = ( atk_category - 1 ) * ( ( damage_rate - damage ) / ( value - 1 ) );

        // 스킬 최종 공격수치
        float atkSkill = attacker.Status.ATK * ( damage / 100.0f ) + attacker.Status.ATK * ( lvratio / 100.0f );

        return atkSkill;
    }

    /// <summary>
    /// Active skills use GetSkillLvAtk shared among targets: divided by the target count when
    /// Count_Check is set, else by Use_Range, so 1220 over 2 gives 610. Other skills use ATK, and a
    /// missing level info leaves the value at 1.
    /// </summary>
    private float GetMyAtk( CActor attacker, SkillItem pSkill ) {
        float myAtk = 1.0f;
        if ( pSkill.SkillType == "Active" ) {
            ActiveSkillLvInfo pActiveInfo = pUseSkill.ActiveLvInfo;
            if ( pActiveInfo != null ) {
                int useRange = 1;
                float atk = GetSkillLvAtk( attacker, pSkill.SkillLv, pSkill.OpenLv, pActiveInfo.Damage, pActiveInfo.Damage_Rate );
                if (pActiveInfo.Count_Check) {
                    useRange = pTargets.Count;
                }
                else {
                    useRange = pActiveInfo.Use_Range;
                }
                myAtk = atk / useRange;

            }else{
                TELSAVAN.Log("ActiveSkillLvInfo is null = " + pSkill.Id + " - " + pSkill.SkillLv);  
            } 
        } 
        else {
            myAtk = attacker.Status.ATK;
        }

        return myAtk;
    }

    /// <summary>
    /// Rolls crit and evade and computes the damage. Defence scales it by v/(v+DEF), a crit adds
    /// 50% of the base attack plus CRIDG, and the level difference shifts both rolls and the
    /// damage. With myATK 100, equal levels, v equal to DEF, a crit and CRIDG 20: (100 + 50) × 0.5
    /// + 20 = 95. An evade zeroes everything.
    /// </summary>
    private float GetAtkDamage( CActor attacker, CActor target, float myATK ) {
        float value_v = ServerValueListData.CorrectionValue;
        float value_x = ServerValueListData.CorrectionDmg;
        float value_c = ServerValueListData.CorrectionCri;
        float value_e = ServerValueListData.CorrectionEvade;

        float cri = attacker.Status.CRI / 100.0f;
        float cridg = attacker.Status.CRIDG;
        int tilev = attacker.Status.LV;

        float df = target.Status.DEF;
        float ev = target.Status.EVADE / 100.0f;
        int level = target.Status.LV;

        float value_d = value_v / (value_v + df);             // 방어율
        float value_cri = cri + ((tilev - level) * value_c);    // 치명타 발동율
        float value_evd = ev + ((level - tilev) * value_e);     // 수비 발동율

        float value_pow = 150f;

        int randomRate1 = Utils.RandomRange(1, 100);
        int randomRate2 = Utils.RandomRange(1, 100);

        _CRI = (value_cri >=  randomRate1) ? 1 : 0;
        // 1 lets damage through, while 0 (evaded) multiplies every term to zero.
        _EVD = (value_evd >=  randomRate2) ? 0 : 1;
        float atkDamage = ((myATK + (myATK * (((value_pow / 100.0f) - 1.0f) * _CRI)) + (myATK * ((tilev - level) * value_x))) * value_d * _EVD) + (cridg * _CRI * _EVD);
        if ( atkDamage <= 0 ) {
            TELSAVAN.LogWarning( "AtkDamage>>  " + atkDamage + "=(((" + myATK + " + ((" + myATK + " * (" + value_pow + " / 100 - 1)) * " + _CRI + ") + (" + myATK + " * ((" + tilev + " - " + level + ") * " + value_x + "))) * " + value_d + ") * " + _EVD + ") + (" + cridg + " * " + _CRI + " * " + _EVD + ")" );
        }

        return atkDamage;
    }

    /// <summary>
    /// Full damage pipeline for one target: the base roll, then the attribute modifier (Forward
    /// ×1.2, Reverse ×0.8), DamageUp against debuffed targets, and the Protect reduction. The
    /// result is split evenly into HitCount parts, each passed through the target's Barrier, so 95
    /// over 3 hits gives 31 each. Returns the total before the split.
    /// </summary>
    private int CalcAttackStat( CActor attacker, CActor target, List<_HitDamage> hitdamages ) {
        if ( pUseSkill.SkillType == "Passive" ) {
            TELSAVAN.LogError( "wrong skill type = " + pUseSkill.Id );
            return 0;
        }

        float atkDamage = GetAtkDamage( attacker, target, GetMyAtk( attacker, pUseSkill ) );
        if ( _CRI == 1 ) {
            IsCritical = true;
        }
        // Missing attributes are written back to Status as Earth, so the change persists.
        if ( attacker.Status.ATTR == string.Empty || attacker.Status.ATTR == "None" ) {
            attacker.Status.ATTR = "Earth";
        }
        if ( target.Status.ATTR == string.Empty || target.Status.ATTR == "None" ) {
            target.Status.ATTR = "Earth";
        }
        AttrClassInfo attrInfo = AttrClassData.GetData( attacker.Status.ATTR, target.Status.ATTR );
        if ( attrInfo == null ) {
            TELSAVAN.LogError( "attrInfo is null = " + attacker.Status.ATTR + " - " + target.Status.ATTR );
        }
        else {
            switch ( attrInfo.Type ) {
            case "Forward":
                atkDamage *= 1.2f;
                break;
            case "Reverse":
                atkDamage *= 0.8f;
                break;
            }
        }

        // DamageUp multiplies by AdditiveEffectValue percent, so 150 gives ×1.5. A value of 0 is
        // overwritten with 100 in the shared skill info.
        if ( !string.IsNullOrEmpty( pUseSkill.ActiveInfo.AdditiveEffectType ) ) {
            ActiveSkillInfo useActiveInfo = pUseSkill.ActiveInfo;
            if ( useActiveInfo.AdditiveEffectType == "DamageUp" && target.IsStateEffect( "Debuff" ) ) {
                if ( useActiveInfo.AdditiveEffectValue == 0 ) {
                    useActiveInfo.AdditiveEffectValue = 100;
                    TELSAVAN.LogError( "activeSkillInfo AdditiveEffectValue == 0" );
                }
                atkDamage *= ( useActiveInfo.AdditiveEffectValue / 100f );
            }
        }

        // Protect Check
        // 보호 막
        atkDamage -= target.StateEffect_OnProtect( attacker, ( int )atkDamage, IsCritical );

        // Drain Check
        StateEffect_OnDrain();
        // Drain values are refreshed from the current ATK before the hits are split.
        PassiveEffect_OnDrain();

        // With PlayerGroup.DamageCheat set, every attack deals a fixed 10.
        if ( PlayerGroup.DamageCheat ) {
            if ( Status.IFF == IFFType.Ally ) {
                atkDamage = 10.0f;
            }
            else {
                atkDamage = 10.0f;
            }
        }

        float hitDamage = 0.0f;
        ActiveSkillInfo activeInfo = pUseSkill.ActiveInfo;

        for ( int i = 0 ; i < activeInfo.HitCount ; i++ ) {
            hitDamage = atkDamage / ( activeInfo.HitCount );

            hitDamage = target.StateEffect_OnBarrier( ( int )hitDamage  );

            hitdamages.Add( new _HitDamage( ( int )hitDamage, _CRI, _EVD ) );
        }

        return ( int )atkDamage;
    }

    /// <summary>
    /// For each target that isn't out, computes its hit list, reserves the total on the target
    /// through TurnOnHitStart (which may adjust it), and adds the result to TotalAtkDamage. Ally
    /// damage also adds to the guild raid counter.
    /// </summary>
    private void UseAttackSkill() {
        AtkDamage = 0;
        TotalAtkDamage = 0;

        for ( int i = 0 ; i < pTargets.Count ; i++ ) {
            if ( !pTargets[i].IsOut ) {
                pHitDamages[i].Clear();
                CalcAttackStat( pAttacker, pTargets[i], pHitDamages[i] );

                AtkDamage = 0;
                for ( int j = 0; j < pHitDamages[i].Count; j++ ) {
                    AtkDamage += pHitDamages[i][j].Damage;
                }
                AtkDamage = pTargets[i].TurnOnHitStart( pAttacker, AtkDamage );
                TotalAtkDamage += AtkDamage;
            }
        }
        if ( Status.IFF == IFFType.Ally ) {
            GuildRaidManager.BattleDamage += TotalAtkDamage;
        }
    }

    /// <summary>
    /// Buff and debuff skills deal no damage; their effects land later from the event keys.
    /// </summary>
    private void UseStateEffect() {
        AtkDamage = 0;
        TotalAtkDamage = 0;
    }

    private void ExecuteTurnSkill() {
        switch ( pUseSkill.UseClass ) {
        case "BasicAttack":
        case "SkillAttack":
            UseAttackSkill();
            break;

        case "Buff":
        case "Debuff":
            UseStateEffect();
            break;

        default:
            TELSAVAN.LogError( "Wrong UseClass!!! = " + pUseSkill.UseClass );
            break;
        }
    }
    private List<_HitDamage>[] pHitDamages;

    /// <summary>
    /// Ready only when standing and with no turn in progress.
    /// </summary>
    public bool IsAttackReady() {
        if ( executeState == State_StandIdle || executeState == State_BattleStand ) {
            if ( !IsTurnPrgs ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the per-turn flags and the pending attacker list, and syncs the projected HP with HP.
    /// </summary>
    public void TurnOnStart() {
        pUseSkill = null;
        IsActionSkill = false;
        IsCritical = false;
        IsTurnAttack = false;
        IsTurnAction = false;
        IsTurnPrgs = false;
        IsHitReaction = false;

        Status.HP_t = Status.HP;
        _AttackerList.Clear();
    }

    public void TurnOnEnd() {
    }

    /// <summary>
    /// Begins this actor's turn: copies the target lists, sets TargetCount by skill class and
    /// computes all damage up front. It then updates the skill slot, raises the three turn flags
    /// and starts TurnOnCompleted. The animation itself starts separately through
    /// TurnOnActionStart.
    /// </summary>
    public void TurnOnAttackStart( SkillItem useSkill, CActor target, 
                                    List<CActor> targets, List<CActor> buffs, List<CActor> debuffs ) {
        this.pUseSkill = useSkill;
        if ( this.pUseSkill == null ) {
            TELSAVAN.LogError( "A pUseSkill is null = " + Status.NAME );
            return;
        }

        pAttacker = this;
        pTarget = target;
        // Copies, so later changes to the caller's lists don't affect this action.
        pTargets = new List<CActor>( targets );
        pBuffs = new List<CActor>( buffs );
        pDebuffs = new List<CActor>( debuffs );

        if ( pUseSkill.UseClass.Contains( "Attack" ) ) {
            TargetCount = pTargets.Count;
        }
        else if ( pUseSkill.UseClass == "Buff" ) {
            TargetCount = pBuffs.Count;
        }
        else if ( pUseSkill.UseClass == "Debuff" ) {
            TargetCount = pDebuffs.Count;
        }

        ExecuteTurnSkill();

        if ( pUseSkill.IsAction ) {
            ResetSlot();
        }
        else {
            DimmedSlot( true );
        }

        IsTurnAttack = true;
        IsTurnAction = true;
        IsTurnPrgs = true;
        StartCoroutine( TurnOnCompleted() );
    }

    /// <summary>
    /// Forwards a middle hit to the target, with this actor as the attacker.
    /// </summary>
    public void TurnOnAttackHit( CActor target, _HitDamage hitDamage, string key, bool splash ) {
        target.TurnOnHit( pAttacker, hitDamage, key, splash );
    }

    /// <summary>
    /// Resolves the final hit on one target and clears IsTurnAttack.
    /// </summary>
    public void TurnOnAttackEnd( CActor target, _HitDamage hitDamage, string key, int hitAtkDamage, bool splash ) {
        target.TurnOnHitEnd( pAttacker, hitDamage, key, splash );
        IsTurnAttack = false;
    }

    public void TurnOnAttackEnd_SE( CActor target, CStateEffect se ) {
        target.TurnOnHitEnd_SE( pAttacker, se );
        IsTurnAttack = false;
    }

    /// <summary>
    /// Starts the run that leads into the skill animation.
    /// </summary>
    public void TurnOnActionStart() {
        executeState = State_RunForTarget;
    }

    public void TurnOnActionEnd() {
        IsTurnAction = false;
        SkillStep = SkillSequence.SkillEnd;
    }

    /// <summary>
    /// Waits until IsTurnAttack and IsTurnAction are both clear, then ends the turn and applies any
    /// deferred HitRDamage, dying at 0 HP. Two safety timers force the flags off and snap the actor
    /// back to its dummy: 1.6 s standing with no skill set, or 4.5 s overall. Tutorial targeting
    /// steps advance here.
    /// </summary>
    public IEnumerator TurnOnCompleted() {
        float nt = 0.0f;
        float st = 0.0f;
        float ctime = 1.6f;
        float stime = 4.5f;
        yield return new WaitForSeconds( 0.1f );

        while ( true ) {
            if ( !IsTurnAttack && !IsTurnAction ) {
                IsTurnPrgs = false;
                IsActionSkill = false;
                if ( HitRDamage > 0 ) {
                    HitDamageEffect( HitRDamage, false );
                    HitRDamage = 0;

                    if ( Status.HP <= 0 ) {
                        TurnOnHitDie();
                    }
                }

                // tutorial check
                if ( TutorialManager.PrgsEvent == "EnemyTargetting1" || TutorialManager.PrgsEvent == "EnemyTargetting2" ) {
                    TutorialManager.OnNextStep( true );
                }
                break;
            }
            yield return null;

            // nt grows only while standing without a skill, and being on the dummy clears the
            // flags at once.
            if ( executeState == State_StandIdle || executeState == State_BattleStand ) {
                if ( pUseSkill == null ) {
                    float distance = Vector3.Distance( this.transform.position, MyDummy.position );
                    if ( distance <= 0.25f ) {
                        ResetTurnFlag();
                    }

                    nt += Time.deltaTime;
                    if ( nt > ctime ) {
                        TELSAVAN.LogWarning( "B Turn Timeout!!! = " + IsTurnAttack + " - " + IsTurnAction + " -- " + Status.ID );
                        ResetTurnFlag();
                    }
                }
            }

            st += Time.deltaTime;
            if ( st > stime ) {
                TELSAVAN.LogWarning( "C Turn Timeout!!! = " + IsTurnAttack + " - " + IsTurnAction + " -- " + Status.ID );
                ResetTurnFlag();
            }
        }
    }

    /// <summary>
    /// Snaps to the home dummy and clears both flags so TurnOnCompleted can finish.
    /// </summary>
    private void ResetTurnFlag() {
        this.transform.position = MyDummy.position;
        this.transform.rotation = MyDummy.rotation;
        IsTurnAttack = false;
        IsTurnAction = false;
    }

    /// <summary>
    /// One hit's damage and roll results, built from the 0/1 roll integers.
    /// </summary>
    public class _HitDamage {
        public int Damage;
        public bool IsCRI;
        public bool IsEVD;

        public _HitDamage( int damage, int _cri, int _evd ) {
            Damage = damage;
            IsCRI = _cri == 1;
            // An _evd value of 0 is the evaded roll.
            IsEVD = _evd == 0;
        }
    }

    /// <summary>
    /// Position of an event key in the skill's hit sequence: Hit for middle keys, End for the last
    /// one, and Outof for an invalid number.
    /// </summary>
    public enum KeyHit {
        None,
        Hit,
        End,
        Outof,
    }
}
