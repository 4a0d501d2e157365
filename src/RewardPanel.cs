/*
 * Runs the stage-clear reward screen in stages. ShowResult hides the gold, EXP bar, stars and
 * buttons and opens the panel, and AcqGoldAndExp and AddItem load the data. ShowGoldValue then
 * counts the gold up and reveals the stars, ShowExpValue fills the EXP bar across level-ups, and
 * ShowItems spawns one item slot at a time. The gold count ends by playing m_ExpTween, and the EXP
 * fill ends by playing m_ItemTween. After the last slot, the World dungeon type shows btnRoot,
 * other types show btnTouch, and OnOpenBattleReward is dispatched.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class RewardPanel : Panel
{
	/// <summary>
	/// One reward entry; goSlot is filled in when ShowItemList creates its icon.
	/// </summary>
	public class GetItemData
	{
		public string type;
		public string Id;
		public string UID;
		public int Count;
		public GameObject goSlot;
		public GetItemData(string strType, string strID, int nCount,string strUID)
		{
			UID = strUID;
			Count = nCount;
			type = strType;
			Id = strID;
		}
	}

	public enum ITEM_TYPE
	{
		WEAPONE = 0,
		ARMOR = 1,
		RUNE = 2,
		MATERIAL = 3,
		ACCESSORY = 4,
		CORE = 5,
	}

	public UISprite[] stars = new UISprite[3];

	/// <summary>
	/// These are defaults only; AcqGoldAndExp replaces both.
	/// </summary>
	protected int m_gold = 5000;
	protected int m_exp = 100;
	
	public UILabel accGold;

	public UIProgressBar expBar;
	
	protected int nLevel;

	private float m_ExpBarFullValue;
	private int m_CurExp;
	
	public UIGrid gridSlot;

	public TweenPosition m_ItemTween;
	
	public TweenAlpha m_ExpTween;

	public UISprite m_sprGuildBuffMark;
	

	public System.Action<object> On_Click;


	#region Result_Item
	protected List<GetItemData> m_ItemList = new List<GetItemData>();
	
	public GameObject ResultItemSlotPrefab;
	
	int m_nIndex;

	private List<GetItemData> CoreSlots = new List<GetItemData>();
	
	
	#endregion


	public GameObject btnRoot;
	public UIButton btnTouch;
	public UIButton btnRetry;

	[HideInInspector]
	public static RewardPanel Create()
	{
		GameObject goPanel = NGUIScene.AddChild("Prefabs/Dungeon/panelReward", true);
		RewardPanel kPop = goPanel.GetComponent<RewardPanel>();
		return kPop;
	}
	

	public virtual void ShowResult()
	{
		accGold.gameObject.SetActive(false);
		expBar.alpha = 0;
		
//-----------------------------------
//BGM!!!
		AudioLive.PlayClip("UI_StageClaer");
	
		btnRoot.SetActive(false);
		btnTouch.gameObject.SetActive(false);
		// Retry is hidden during the tutorial; otherwise it keeps the state the prefab gives it.
		if (TutorialManager.IsPrgsTutorial()) btnRetry.gameObject.SetActive(false);
		// 영구석 점각선이라 처음부터 끼지지 않도록 
		m_sprGuildBuffMark.gameObject.SetActive(false);
		// ShowStar switches the stars on one by one later.
		for (int i = 0; i < 3; ++i) {
			stars[i].gameObject.SetActive( false );	
		}

		Open();
	}



	public void AddItem(GetItemData kData)
	{
		m_ItemList.Add(kData);
	}
	
	
	public void AcqGoldAndExp(int gold, int exp, int Level)
	{
		m_gold = gold;
		m_exp = exp;
		nLevel = Level;
		
		// Level needs an entry in LevelExpData, because its Req_Exp and Acc_Exp set the bar's
		// starting point.
		LevelExpInfo info = LevelExpData.GetData(nLevel);
		
		m_ExpBarFullValue = (float)info.Req_Exp;
		// Progress within the level is EXP minus (Acc_Exp - Req_Exp). With Req_Exp 200, Acc_Exp
		// 500 and EXP 380 this gives 80, so the bar starts at 0.4.
		m_CurExp = PlayerHeros.EXP - (info.Acc_Exp - info.Req_Exp);
		expBar.value = m_CurExp / m_ExpBarFullValue;
	}
	
	
    // 획득 골드값을 표시
    public void ShowGoldValue()
    {
        TELSAVAN.Log("Start Gold Anim");
        accGold.gameObject.SetActive( true );
        StartCoroutine(ShowGold());
		StartCoroutine(ShowStar());

    }

	/// 획득 골드값을 표시
	private IEnumerator ShowGold()
	{		
		int nCur = 0;
		
		float delta = 0;
		while (true)
		{

			// Counts from 0 to m_gold over one second of unscaled time, so it also runs when
			// timeScale is 0. With m_gold 0 it ends on the first frame.
			float acc = delta += Time.unscaledDeltaTime;
			float p = Mathf.Clamp01( acc / (1f) );
			nCur = Mathf.RoundToInt( Mathf.Lerp(0, m_gold, p ) );

			if (nCur >= m_gold)
			{
				nCur = m_gold;

				// When the count lands, the guild buff mark blinks if the player's guild has a
				// Gold buff, and then the EXP tween starts.
				if (m_sprGuildBuffMark != null
					&& GuildManager._myGuildInfo != null) {
					GuildOwnBuffInfo binfo = GuildManager._myGuildInfo.GetBuff("Gold");
					if (binfo != null) {
						m_sprGuildBuffMark.gameObject.SetActive( true );
						UI_Tweener.TweenAlpha(m_sprGuildBuffMark.gameObject, 0.7f, 0f, 1f, null);
					}
				}

				// #,#0 with the invariant culture groups thousands with commas, so 12345 becomes
				// 12,345.
				accGold.text = nCur.ToString("#,#0", System.Globalization.CultureInfo.InvariantCulture);
                
				m_ExpTween.PlayForward();
				
				break;
			}
			
			accGold.text = nCur.ToString("#,#0", System.Globalization.CultureInfo.InvariantCulture);

			yield return null;
		}
	}
	
	private IEnumerator ShowStar () {
		GameObject efftPrefab = (GameObject)Resources.Load("Prefabs/_Effects/EF_Icon01", typeof(GameObject));
		// The render queue is set on the loaded prefab, so every star effect spawned from it uses
		// 4000.
		UI_Utill.setRenderQ(efftPrefab, 4000);
		
		int score = RandomeTile.GetScore();
		// Shows one star per point of score, 0.6 s apart; stars holds three entries.
		for (int i = 0; i < score; i++) {
			stars[i].gameObject.SetActive( true );
			GameObject go = NGUITools.AddChild(stars[i].gameObject, efftPrefab);
			ItemEffect eff = go.GetComponent<ItemEffect>();
			
			yield return new WaitForSeconds(0.6f);
		}
	}

	public void OnEnd()
	{
		if (On_Click != null) On_Click(null);
	}

	public void OnRetry()
	{
		// Retry sets the flag read by WorldmapScene, then raises the same On_Click as OnEnd.
		WorldmapScene.ms_retry = true; 
		if (On_Click != null) On_Click(null);
	}
	
	
    public void ShowExpValue()
    {
        expBar.alpha = 1;
        // 획득 경험치를 표시
        StartCoroutine(ShowExp());

    }


	
	[HideInInspector]
	public PopLevelUp _UIlevelUp;

	/// 획득 경험치를 표시
	private IEnumerator ShowExp()
	{
		bool bRun = true;
		int nCur = 0;
		float fAcc = 0;
		
		AudioLive.PlayFxMusic("UI_EXPbar");

		while (bRun)
		{
			
			float delta = Time.unscaledDeltaTime;
			// Each frame adds delta*m_exp points, so the whole gain fills in about one unscaled
			// second. Fractions carry over in fAcc: with m_exp 100 and 0.016 s frames, the steps
			// run 1, 2, 1, 2.
			float fTime = (float)(delta * m_exp);
			
			int offset = (int)fTime;
			fAcc += (fTime - offset);
			if (fAcc >= 1.0f)
			{
				++offset;
				fAcc -= 1.0f;
			}
			
			nCur += offset;
			
			if (nCur >= m_exp)
			{
				bRun = false;
				nCur = m_exp;
			}
			
			float fExpValue = (float)(m_CurExp + nCur) / m_ExpBarFullValue;
			
			// A full bar raises the level, and the bar size becomes the new level's Req_Exp. The
			// remaining gain becomes m_exp - nCur, counting restarts on an empty bar, and the
			// level-up popup shows if it is assigned.
			if (fExpValue >= 1.0f)
			{
				nLevel++;
				
				LevelExpInfo info = LevelExpData.GetData(nLevel);
				
				m_ExpBarFullValue = info.Req_Exp;
				m_exp = m_exp - nCur;
				nCur = 0;
				m_CurExp = 0;


				if (_UIlevelUp != null) {
					_UIlevelUp.gameObject.SetActive( true );
				}
				
				fExpValue = (float)nCur / m_ExpBarFullValue;
			}
			
			expBar.value = fExpValue;
			
			yield return null;
		}
		
		// After the fill ends, m_ItemTween plays and the EXP bar sound stops.
		m_ItemTween.PlayForward();
		
		AudioLive.StopFxMusic();
	}


	public void ShowItems()
	{
		StartCoroutine( ShowItemList() );
	}

	private IEnumerator ShowItemList()
	{
		//==========================================================

		// Result Item grid
		GameObject kGrid = gridSlot.gameObject;

		//clear children
		int nCount = gridSlot.transform.childCount;
		for (int i = 0; i < nCount; ++i)
		{
			Destroy(gridSlot.transform.GetChild(i).gameObject);
		}
		// Destroy only takes effect at the end of the frame, so the children are also detached now
		// to keep Reposition from laying out the old slots.
		kGrid.transform.DetachChildren();
		
		m_nIndex = 0;



		GameObject invenItemPrefab = (GameObject)Resources.Load("Prefabs/UI/etc/invenItem",typeof(GameObject));
		
		GameObject coreEffect = null;
		// With no items the loop is skipped and the buttons appear at once.
		if (m_ItemList.Count > 0)
		while (true)
		{
			GameObject Slot = NGUITools.AddChild(kGrid.gameObject, invenItemPrefab);
			Slot.transform.localScale = new Vector3(0.58f,0.58f,1);
			
			InvenItemInfo uiIcon = Slot.GetComponent<InvenItemInfo>();
			
			GetItemData kData = m_ItemList[m_nIndex];
			kData.goSlot = Slot;
			
			// Items with a UID are drawn from the player's inventory; the others are built from
			// their Id, type and count.
			if (kData.UID != null)
			{
				
				InvenItem _invenItm = PlayerInventory.GetItemByUID(kData.UID);
				uiIcon.SetData(_invenItm, gameObject, "icon");
				
			}else
			{
				
				uiIcon.SetData(kData.Id, kData.type, kData.Count, gameObject, "icon");
			}

			if (kData.type == "Material") {
				MaterialInfo matInfo = MaterialData.GetData(kData.Id);
				if (matInfo != null) {
					// Core materials get an extra glow, whose prefab is loaded once, on first
					// need.
					if (matInfo.Type == "LeaderSkillCore" ||
						matInfo.Type == "MonsterCore" ||
						matInfo.Type == "WeaponCore" ||
						matInfo.Type == "ArmorCore" ||
						matInfo.Type == "AccessoryCore" )
					{
						if (coreEffect == null) {
							coreEffect = (GameObject)Resources.Load("Prefabs/_Effects/Ef_UI06", typeof(GameObject));
						}
						GameObject aEffect = NGUITools.AddChild(Slot.gameObject, coreEffect);
						UI_Utill.setRenderQ(aEffect, 4000);
						aEffect.transform.localScale = Vector3.one;
					}
				}
			}
			Slot.transform.localScale = new Vector3(0.725f,0.725f,1);

			
			m_nIndex++;
			kGrid.GetComponent<UIGrid>().Reposition();
            
            
			// The wait comes after this check, so the buttons follow the last slot with no 0.3 s
			// pause.
			if (m_nIndex == m_ItemList.Count)
             	break;
			
			yield return new WaitForSeconds(0.3f);

		}//while (true)
		
        //==========================================================

		CHero hero = null;
		CActor[] helpMembers = PlayerPartyManager.GetPartyGroup().Members;
		for (int i = 0;  i < helpMembers.Length; i++) {
			if (helpMembers[i] is CHero
			    && helpMembers[i] != PlayerHeros.Player) {
				hero = helpMembers[i] as CHero;
				break;
			}
		}

		if (WorldmapScene.ms_strDungeonType == "World") {
			btnRoot.SetActive(true);
			btnTouch.gameObject.SetActive(false);
		} else {
			btnRoot.SetActive(false);
			btnTouch.gameObject.SetActive(true);
		}

		EventManager.dispatchEvent("OnOpenBattleReward", null);
	}

}
