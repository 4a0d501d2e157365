/*
 * Shows or hides a notification marker on its own GameObject according to the string in
 * _EventType. UpdateData hides the marker first, then evaluates the one branch whose key equals
 * _EventType and reactivates the object only if that branch's condition holds; an unmatched key
 * leaves it hidden. Conditions come from static game state, such as RedDotMgr checks, quest lists,
 * guild data and PopSummon's reset values, or from a UI component found on a parent, such as a
 * QuestSlot, PopPartyManager or item popup, whose fields must already be filled when UpdateData
 * runs. SetUpMark switches the marker between a triangle sprite and a dot sprite.
 */
using UnityEngine;
using System.Collections.Generic;

public class RedDot : MonoBehaviour
{
	public string
	_EventType = string.Empty;

	void OnDestroy()
	{
	}
	
	public void SetUpMark( bool set )
	{
		// Reads the UISprite on this same object, so a RedDot must share its GameObject with one.
		UISprite spr = GetComponent<UISprite>();
		
		if ( set == true )
		{
			// true selects the triangle sprite and false the dot sprite. Branches that never call
			// this keep whatever sprite an earlier call left.
			UI_Utill.setTexture( spr, "LobbyAtlas", "img_red_triangle", true );
		}
		else
		{
			UI_Utill.setTexture( spr, "LobbyAtlas", "img_reddot", true );
		}
	}

	// [주의]_EventType 대문자-소문자 차이에 따른 구분, 띄어쓰기 X
	public void UpdateData()
	{
		// Hiding first means every branch can only show the marker. The object ends up active only
		// if its branch turns it on, so a marker left on by an earlier call is cleared once its
		// condition no longer holds.
		gameObject.SetActive( false );

		if ( _EventType == "LobbyMain" ) {
			// Any one of the eight checks is enough. They short-circuit from left to right, so the
			// remaining checks are skipped once one returns true.
			if ( RedDotMgr.isUpgadible() ||
				 RedDotMgr.isEquipable() ||
				 RedDotMgr.isSkillUpgradible() ||
				 RedDotMgr.isEvolutionable() ||
				 RedDotMgr.isFarmHarvest() ||
				 RedDotMgr.isComposible() ||
				 RedDotMgr.isBetterItemHave() ||
				 RedDotMgr.isCreateMonster() )
			{
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "MainTomorrowReward" ) {
			// Mirrors the receive button of a TomorrowReward popup found from the root. If no such
			// popup exists, the marker stays hidden.
			TomorrowReward Pop = UI_Utill.GetComponentFromRoot<TomorrowReward>( false );
			if ( Pop != null && Pop._btnRecv.gameObject.activeSelf ) {
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "MainPost" ) { // 우편함에 새 우편이 존재할 경우
			// Any nonzero count shows the marker, negative values included.
			if ( PlayerHeros._newNotification != 0 )
			{
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "MainSummon" ) { // 유니크소환이 가능하다면?
			if( RedDotMgr.isSummon() == true )
			{
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "FreeMobSummon" ) { // 자유 몬스터 소환이 가능하다면?
			// The marker shows only when the reset value is exactly zero. The FreeItemSummon
			// branch uses the same rule for the equipment value.
			if ( PopSummon.free_monster_gacha_reset == 0 )
			{
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "FreeItemSummon" ) { // 자유 아이템 소환이 가능하다면?
			if ( PopSummon.free_equip_gacha_reset == 0 )
			{
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "MainGuild" ) { // 길드합류요청이 온 경우
			// All three guild branches use the same rule: the guild info must exist, request_count
			// must be above zero, and its char_id must equal the player's CHARID.
			if ( GuildManager._myGuildInfo != null &&
				 GuildManager._myGuildInfo.request_count > 0 &&
				 GuildManager._myGuildInfo.char_id == PlayerHeros.Player.Status.CHARID )
			{
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "GuildIncruitSlot" ) { // 길드합류요청이 온 경우
			if ( GuildManager._myGuildInfo != null &&
			    GuildManager._myGuildInfo.request_count > 0 &&
			    GuildManager._myGuildInfo.char_id == PlayerHeros.Player.Status.CHARID )
			{
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "GuildIncruit" ) { // 길드합류요청을 하나라도 받은 경우
			if ( GuildManager._myGuildInfo != null &&
			    GuildManager._myGuildInfo.request_count > 0 &&
			    GuildManager._myGuildInfo.char_id == PlayerHeros.Player.Status.CHARID )
			{
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "MainRoulette" ) {
			// Needs at least one coin and a RouletteProgTime of exactly zero.
			if ( PlayerHeros.RouletteCoin > 0 && PlayerHeros.RouletteProgTime == 0 )
			{
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "MainQuest" ) {
			if ( RedDotMgr.isQuest() ) {
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "QuestTabDaily" ) {
			List<QuestInfoOngoing> result_list = QuestManager.GetCompleteQuestInfos( "Daily" );
			
			if ( result_list.Count > 0 ) {
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "QuestTabNormal" ) {
			// The Normal tab shows for a completed Normal quest or, failing that, for any Normal
			// quest that can be accepted. The acceptable list is fetched only when no quest is
			// complete.
			List<QuestInfoOngoing> result_list = QuestManager.GetCompleteQuestInfos( "Normal" );
			
			if ( result_list.Count > 0 ) {
				gameObject.SetActive( true );
			} else {
				List<QuestInfo> result_list2 = QuestManager.GetAcceptableQuestInfos( string.Empty, "Normal" );
				if ( result_list2.Count > 0 ) {
					gameObject.SetActive( true );
				}
			}
		}
		else if ( _EventType == "QuestTabVIP" ) {
			List<QuestInfoOngoing> result_list = QuestManager.GetCompleteQuestInfos( "VIP" );
			
			if ( result_list.Count > 0 ) {
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "QuestSlot" ) {
			// Follows the buttons of the parent QuestSlot, so that slot's setter must run first.
			// The marker shows when either the reward button or the receive button is active.
			QuestSlot slot = UI_Utill.GetComponentToParent<QuestSlot>( gameObject, false );
			if ( slot._btnReward.gameObject.activeSelf || slot._btnRecvQuest.gameObject.activeSelf ) {
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "PecoButton" ) {
			// Same two-step rule as QuestTabNormal: completed Normal quests first, then acceptable
			// ones.
			List<QuestInfoOngoing> result_list = QuestManager.GetCompleteQuestInfos( "Normal" );
			
			if ( result_list.Count > 0 ) { // 완료한 일반확정퀘스트가 있으면?
				gameObject.SetActive( true );
			} else { // 새로운 일반확정퀘스트가 있으면?
				List<QuestInfo> result_list2 = QuestManager.GetAcceptableQuestInfos( string.Empty, "Normal" );
				if ( result_list2.Count > 0 ) {
					gameObject.SetActive( true );
				}
			}
		}
		else if ( _EventType == "MainParty" ) // 능력치업 or 진화 or 스킬 가능하며 아이템강화 or 합성 or 장착 가능 여부
		{
			// Unlike LobbyMain, this leaves out the farm, compose and monster checks and adds
			// isComposeEquip. The chain stops at the first check that returns true.
			if ( RedDotMgr.isUpgadible() == true ) // 레벨업 버튼이 활성화 인가요?
			{
				gameObject.SetActive( true );
			}
			else if ( RedDotMgr.isEquipable() == true ) // 장착 가능 여부
			{
				gameObject.SetActive( true );
			}
			else if ( RedDotMgr.isSkillUpgradible() == true ) // 스킬 업그레이드 가능 여부
			{
				gameObject.SetActive( true );
			}
			else if ( RedDotMgr.isEvolutionable() == true )
			{
				gameObject.SetActive( true );
			}
			else if ( RedDotMgr.isBetterItemHave() == true )
			{
				gameObject.SetActive( true );
			}
			else if ( RedDotMgr.isComposeEquip() == true )
			{
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "MainEvent" ) {

			// Passes the three type names as one string, then tries world clear, labyrinth clear
			// and level-up quest completion in that order.
			List<QuestInfoOngoing> results = QuestManager.GetCompleteQuestInfos( "Normal VIP Daily" );
			if ( results.Count > 0 ) {
				gameObject.SetActive( true );
			}
			else if ( RedDotMgr.isWorldClear() == true ) {
				gameObject.SetActive( true );
			}
			else if ( RedDotMgr.isLabyrinthClear() == true ) {
				gameObject.SetActive( true );
			}
			else if ( LevelUp.isCompleteLevelUpQuest() == true ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "MainFarm" ) {

			if ( RedDotMgr.isFarmHarvest() == true ) {
				gameObject.SetActive( true );
			}
		}
		else if ( _EventType == "PartyEvolutionBtn" ) {

			// Requires a parent PopPartyManager with an actor; without one the marker stays
			// hidden.
			PopPartyManager Pop = UI_Utill.GetComponentToParent<PopPartyManager>( gameObject, false );
			if ( Pop != null && Pop._actor != null ) {
				if ( RedDotMgr.isEvolutionable( Pop._actor ) ) {
					gameObject.SetActive( true );
				}
			}
		}
		else if ( _EventType == "PartySlot" ) {

			// Requires a parent InvenCharacter with an actor. Any one of the six per-actor checks
			// then shows the marker.
			InvenCharacter Slot = UI_Utill.GetComponentToParent<InvenCharacter>( gameObject, false );
			if ( Slot != null && Slot._actor != null ) {

				if ( RedDotMgr.isBetterItemHave( Slot._actor ) ||
					 RedDotMgr.isEquipable( Slot._actor ) ||
					 RedDotMgr.isUpgadible( Slot._actor ) ||
					 RedDotMgr.isEvolutionable( Slot._actor ) ||
					 RedDotMgr.isSkillUpgradible( Slot._actor ) ||
					 RedDotMgr.isComposeEquip( Slot._actor ) )
				{
					gameObject.SetActive( true );
				}
			}
		}
		else if ( _EventType == "PartyEquipItem0" ) {

			// 장착 는 능력치업이나 강화 가 가능할 경우 표시해줘야 하므로 이 경우는 setMark true
			PopPartyManager dat = UI_Utill.GetComponentToParent<PopPartyManager>( gameObject, false );
			// Slot 0 checks the Weapon part. The better-item check comes first and is the only one
			// that sets the triangle. An actor with both a better weapon and a possible upgrade
			// gets the triangle, while an upgrade alone gets the dot. When nothing matches,
			// SetUpMark is not called.
			if ( RedDotMgr.isBetterItemHave( dat._actor, "Weapon" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( true );
			} else if ( RedDotMgr.isUpgadible( dat._actor, "Weapon" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if ( RedDotMgr.isEquipable( dat._actor, "Weapon" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if ( RedDotMgr.isComposeEquip( dat._actor, "Weapon" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			}
		} else if ( _EventType == "PartyEquipItem1" ) {

			PopPartyManager dat = UI_Utill.GetComponentToParent<PopPartyManager>( gameObject, false );
			// Same order and marks as PartyEquipItem0, for Armor. Slots 2 to 5 use Earring,
			// Necklace, Bracelet and Ring.
			if ( RedDotMgr.isBetterItemHave( dat._actor, "Armor" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( true );
			} else if ( RedDotMgr.isUpgadible( dat._actor, "Armor" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if ( RedDotMgr.isEquipable( dat._actor, "Armor" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if ( RedDotMgr.isComposeEquip( dat._actor, "Armor" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			}
		} else if ( _EventType == "PartyEquipItem2" ) {

			PopPartyManager dat = UI_Utill.GetComponentToParent<PopPartyManager>( gameObject, false );
			if ( RedDotMgr.isBetterItemHave( dat._actor, "Earring" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( true );
			} else if ( RedDotMgr.isUpgadible( dat._actor, "Earring" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if (RedDotMgr.isEquipable( dat._actor, "Earring" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if ( RedDotMgr.isComposeEquip( dat._actor, "Earring" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			}
		} else if ( _EventType == "PartyEquipItem3" ) {

			PopPartyManager dat = UI_Utill.GetComponentToParent<PopPartyManager>( gameObject, false );
			if ( RedDotMgr.isBetterItemHave( dat._actor, "Necklace" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( true );
			} else if ( RedDotMgr.isUpgadible( dat._actor, "Necklace" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if ( RedDotMgr.isEquipable( dat._actor, "Necklace" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if ( RedDotMgr.isComposeEquip( dat._actor, "Necklace" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			}
		} else if ( _EventType == "PartyEquipItem4" ) {

			PopPartyManager dat = UI_Utill.GetComponentToParent<PopPartyManager>( gameObject, false );
			if ( RedDotMgr.isBetterItemHave( dat._actor, "Bracelet" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( true );
			} else if ( RedDotMgr.isUpgadible( dat._actor, "Bracelet" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if ( RedDotMgr.isEquipable( dat._actor, "Bracelet" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if ( RedDotMgr.isComposeEquip( dat._actor, "Bracelet" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			}
		} else if ( _EventType == "PartyEquipItem5" ) {

			PopPartyManager dat = UI_Utill.GetComponentToParent<PopPartyManager>( gameObject, false );
			if ( RedDotMgr.isBetterItemHave( dat._actor, "Ring" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( true );
			} else if ( RedDotMgr.isUpgadible( dat._actor, "Ring" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if ( RedDotMgr.isEquipable( dat._actor, "Ring" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			} else if ( RedDotMgr.isComposeEquip( dat._actor, "Ring" ) == true ) {
				gameObject.SetActive( true );
				SetUpMark( false );
			}
		} else if ( _EventType == "PartySkillIcon0" ) {

			// Skill icons 0 to 3 pass skill numbers 1 to 4; for example, PartySkillIcon2 checks
			// skill 3. Under a LobbyMyBag the player's own hero is checked, and otherwise the
			// PopPartyManager's actor.
			LobbyMyBag My = UI_Utill.GetComponentToParent<LobbyMyBag>( gameObject, false );
			if ( My != null ) {
				if ( RedDotMgr.isSkillUpgradible( PlayerHeros.Player, 1 ) == true ) {
					gameObject.SetActive( true );
				}
			} else {
				PopPartyManager dat = UI_Utill.GetComponentToParent<PopPartyManager>( gameObject, false );
				if ( RedDotMgr.isSkillUpgradible( dat._actor, 1 ) == true ) {
					gameObject.SetActive( true );
				}
			}
		} else if ( _EventType == "PartySkillIcon1" ) {

			LobbyMyBag My = UI_Utill.GetComponentToParent<LobbyMyBag>( gameObject, false );
			if ( My != null ) {
				if ( RedDotMgr.isSkillUpgradible( PlayerHeros.Player, 2 ) == true ) {
					gameObject.SetActive( true );
				}
			} else {
				PopPartyManager dat = UI_Utill.GetComponentToParent<PopPartyManager>( gameObject, false );
				if ( RedDotMgr.isSkillUpgradible( dat._actor, 2 ) == true ) {
					gameObject.SetActive( true );
				}
			}
		} else if ( _EventType == "PartySkillIcon2" ) {

			LobbyMyBag My = UI_Utill.GetComponentToParent<LobbyMyBag>( gameObject, false );
			if ( My != null ) {
				if ( RedDotMgr.isSkillUpgradible( PlayerHeros.Player, 3 ) == true ) {
					gameObject.SetActive( true );
				}
			} else {
				PopPartyManager dat = UI_Utill.GetComponentToParent<PopPartyManager>( gameObject, false );
				if ( RedDotMgr.isSkillUpgradible( dat._actor, 3 ) == true ) {
					gameObject.SetActive( true );
				}
			}
		} else if ( _EventType == "PartySkillIcon3" ) {

			LobbyMyBag My = UI_Utill.GetComponentToParent<LobbyMyBag>( gameObject, false );
			if ( My != null ) {
				if ( RedDotMgr.isSkillUpgradible( PlayerHeros.Player, 4 ) == true ) {
					gameObject.SetActive( true );
				}
			} else {
				PopPartyManager dat = UI_Utill.GetComponentToParent<PopPartyManager>( gameObject, false );
				if ( RedDotMgr.isSkillUpgradible( dat._actor, 4 ) == true ) {
					gameObject.SetActive( true );
				}
			}
		} else if ( _EventType == "TrainTab") {
			
			// TrainTab checks evolution and SkillTab checks skill upgrades, both for the actor of
			// the parent CharInfo.
			CharInfo info = UI_Utill.GetComponentToParent<CharInfo>( gameObject, false );
			if ( RedDotMgr.isEvolutionable( info._actor ) ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "SkillTab") {
			
			CharInfo info = UI_Utill.GetComponentToParent<CharInfo>( gameObject, false );
			if ( RedDotMgr.isSkillUpgradible( info._actor ) ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "SkillUiSlot" ) {
			
			SkillSlot Slot = UI_Utill.GetComponentToParent<SkillSlot>( gameObject, false );
			// Checks the specific skill item held by the parent SkillSlot, for that slot's current
			// actor.
			if ( RedDotMgr.isSkillUpgradible( Slot._curActor, Slot._itm ) ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "EventTabDailyQuest") {
			List<QuestInfoOngoing> results = QuestManager.GetCompleteQuestInfos( "Daily" );
			
			if ( results.Count > 0 ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "EventDailyQuestSlot") {
			
			DailyQuestSlot slot = UI_Utill.GetComponentToParent<DailyQuestSlot>( gameObject, false );
			// Requires a parent DailyQuestSlot holding info that reports complete.
			if ( slot != null && slot._info != null ) {
				if ( slot._info.isComplete( false ) ) {
					gameObject.SetActive( true );
				}
			}
		} else if ( _EventType == "EventTabLevelUp") {
			
			if ( LevelUp.isCompleteLevelUpQuest() ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "EventLevelUpSlot") {
			
			LevelUpSlot slot = UI_Utill.GetComponentToParent<LevelUpSlot>( gameObject, false );
			// The three event slot branches copy whether their parent slot's reward button is
			// active, so they must update after that slot is filled.
			if ( slot._btnReward.gameObject.activeSelf ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "EventTabDungeonChapter") {
			
			if ( RedDotMgr.isWorldClear() ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "EventDungeonChapterSlot") {
			
			WorldClearSlot slot = UI_Utill.GetComponentToParent<WorldClearSlot>( gameObject, false );
			if ( slot._btnReward.gameObject.activeSelf ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "EventTabLabyrinth") {
			
			if ( RedDotMgr.isLabyrinthClear() ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "EventLabyrinthClearSlot") {
			
			LabyrinthClearSlot slot = UI_Utill.GetComponentToParent<LabyrinthClearSlot>( gameObject, false );
			if ( slot._btnReward.gameObject.activeSelf ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "ItemComposeBtn") {
			
			PopItemInfoAndList Pop = UI_Utill.GetComponentToParent<PopItemInfoAndList>( gameObject, false );
			// Compose applies only when the popup shows a static item and no inventory item,
			// checked with 1 as the second argument.
			if ( Pop._itemInfo._invItem == null &&
				 Pop._itemInfo._item != null &&
				ItemUpgrade.isComposible( Pop._itemInfo._item, 1 ) ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "ItemReinforceBtn") {
			
			// 레벨 true
			if( LevelLimitData.IsRedDotShowLevel( "ReinforceItem", 2 ) == true )
			{
				// Reached only past the level gate. The inventory item must be equipped, and by
				// the same actor the popup is showing.
				PopItemInfoAndList Pop = UI_Utill.GetComponentToParent<PopItemInfoAndList>( gameObject, false );
				CActor equiper = PlayerInventory.GetEquiper( Pop._itemInfo._invItem );
				if ( Pop._itemInfo._invItem != null &&
					 equiper != null &&
					 equiper == Pop._itemInfo._curActor &&
					 ItemUpgrade.isUpgradible( Pop._itemInfo._invItem as EquipItem ) ) {
					gameObject.SetActive( true );
				}
			}
		} else if ( _EventType == "ItemReinforceBtn2") {
			
			// 레벨 true
			if( LevelLimitData.IsRedDotShowLevel( "ReinforceItem", 2 ) == true )
			{
				PopItemReinforce Pop = UI_Utill.GetComponentToParent<PopItemReinforce>( gameObject, false );
				// This variant reads the static PopItemReinforce._invenItem and requires only that
				// some actor equips it, not a particular one.
				CActor equiper = PlayerInventory.GetEquiper( PopItemReinforce._invenItem );
				if ( PopItemReinforce._invenItem != null &&
					 equiper != null &&
					 ItemUpgrade.isUpgradible( PopItemReinforce._invenItem ) ) {
					gameObject.SetActive( true );
				}
			}
		} else if ( _EventType == "ItemEquipBtn") {
			
			PopItemInfoAndList Pop = UI_Utill.GetComponentToParent<PopItemInfoAndList>( gameObject, false );
			// Equip hint: an inventory item that no actor wears and that the popup's current actor
			// can equip.
			if ( Pop._itemInfo._invItem != null ) {
				CActor equiper = PlayerInventory.GetEquiper( Pop._itemInfo._invItem );
				if ( equiper == null && Pop._itemInfo._curActor.IsEquipable( Pop._itemInfo._invItem ) ) {
					gameObject.SetActive( true );
				}
			}
		} else if ( _EventType == "FreeSummon") {
			// Either free summon reset value being zero is enough.
			if ( PopSummon.free_equip_gacha_reset == 0 ||
				 PopSummon.free_monster_gacha_reset == 0 ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "MainItem") {
			if ( RedDotMgr.isComposible() || RedDotMgr.isCreateMonster() ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "MyBagPieceTab" ) {
			if ( RedDotMgr.isComposible() ) {
				gameObject.SetActive( true );
			}
		} else if ( _EventType == "ItemInfoComposeBtn" ) {
			PopItemInfo Pop = UI_Utill.GetComponentToParent<PopItemInfo>( gameObject, false );
			// A monster core maps to a monster by removing every Core substring from the item's
			// static id; for example, an id AbcCore looks up Abc. If no monster is found, the
			// marker stays hidden. Other items are tested for composing as a MaterialItem.
			if ( Pop._itemInfo._invItem.Type == "MonsterCore" ) {
				string monster_id = Pop._itemInfo._invItem.GetStaticInfo().Id.Replace( "Core", string.Empty );
				MonsterAllyInfo info = MonsterAllyData.GetData( monster_id );
				if ( info != null && RedDotMgr.isCreateMonster( info ) ) {
					gameObject.SetActive( true );
				}
			} else {
				if ( ItemUpgrade.isComposible( Pop._itemInfo._invItem as MaterialItem ) ) {
					gameObject.SetActive( true );
				}
			}
		} else if ( _EventType == "itemIconComposible" ) {
			// These icon keys carry no condition, so UpdateData always shows them.
			// itemIconHaveBetter also switches to the triangle. Two of these keys start with a
			// lowercase letter and must be matched exactly.
			gameObject.SetActive( true );
		} else if ( _EventType == "ItemIconComposeMaterial" ) {
			gameObject.SetActive( true );
		} else if ( _EventType == "itemIconHaveBetter" ) {
			SetUpMark( true );
			gameObject.SetActive( true );
		}
	}
}
