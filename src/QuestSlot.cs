/*
 * Drives one row of the quest list. It fills the title, type icon and status markers from a
 * stage-clear event, an ongoing quest or an acceptable quest, and routes clicks to the QuestPop
 * found under the UI root. Each setter first decides which of the reward button, receive button,
 * progress sprite and complete sprite are active, and the quest setters finish through
 * setQuestData, which sets the title and icon. The info fields the setters store are what the
 * click handlers read later, so a slot must be filled before it is clicked. RedDot's QuestSlot
 * branch decides its own visibility from whether these two buttons are active.
 */
using UnityEngine;

public class QuestSlot : MonoBehaviour
{
	public UILabel _title;
	public UISprite _typeSpr;
	public UISprite _clearSpr;
	public UISprite _sprProgress;
	public UISprite _sprComplete;
	public UISprite _sprSlotSelect;
	public UISprite _sprDimmed;
	public UIButton _btnReward;
	public UIButton _btnRecvQuest;

	[HideInInspector]
	public StageClearEventInfo _stageClearInfo = null;
	[HideInInspector]
	public QuestInfoOngoing _questIGoingInfo = null;
	[HideInInspector]
	public QuestInfo _questInfo = null;

	public int SlotNum;
	/// <summary>
	/// Shared by all slots and only ever incremented, so SlotNum is a creation order across every
	/// QuestSlot awakened so far; nothing here resets it.
	/// </summary>
	public static int OrderNum = 0;

	// Use this for initialization
	void Awake ()
	{
		// Incrementing before copying makes numbering start at 1: the third slot to wake gets 3.
		OrderNum++;
		SlotNum = OrderNum;
	}
	public void setSelect( bool isSelect ) {
		_sprSlotSelect.gameObject.SetActive( isSelect );
	}
	public void setDimmed( 

		object data ) {
		// Dims the slot and hides every button and status marker before text and icon are filled.
		// Data of any type other than the two checked below gets only this hiding.
		_sprDimmed.gameObject.SetActive( true );
		_btnReward.gameObject.SetActive( false );
		_btnRecvQuest.gameObject.SetActive( false );
		_sprProgress.gameObject.SetActive( false );
		_sprComplete.gameObject.SetActive( false );
		_sprSlotSelect.gameObject.SetActive( false );

		if( data is QuestInfo ) {
			setQuestData( data as QuestInfo );
		} else if( data is StageClearEventInfo ) {
			setData( data as StageClearEventInfo );
		}

		// Runs after the setter so the clear marker ends up off even when setData enabled it for a
		// cleared stage.
		_clearSpr.enabled = false;
	}

	public void setData( StageClearEventInfo info )
	{
		_stageClearInfo = info;
		_sprDimmed.gameObject.SetActive( false );
		_btnRecvQuest.gameObject.SetActive( false );

		// A cleared stage shows the clear mark, the complete sprite and a reward button whose
		// label is localized here. Otherwise only the progress sprite shows.
		if( PlayerHeros.IsStageClear( info.Stage ) ) { // complete quest info
			_clearSpr.enabled = true;
			_btnReward.gameObject.SetActive( true );
			_btnReward.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate( "보상" );
			_sprProgress.gameObject.SetActive( false );
			_sprComplete.gameObject.SetActive( true );
		} else { // continue
			_clearSpr.enabled = false;
			_btnReward.gameObject.SetActive( false );
			_sprProgress.gameObject.SetActive( true );
			_sprComplete.gameObject.SetActive( false );
		}

		setSelect( false );
		_title.text = _stageClearInfo.Desc;
		// Stage-clear slots use the same icon that setQuestData gives Normal and Daily quests.
		UI_Utill.setTexture( _typeSpr, "QuestUI", "icon_quest02", true );
	}

	public void setData( QuestInfoOngoing info )
	{
		MonoSingleton<RedDotMgr>.instance.RemoveRedDot( gameObject ); // 잘못 들어와 있을 수 있으니 삭제요청에 대해 그냥 날림

		_questIGoingInfo = info;
		_questInfo = info.data;
		_sprDimmed.gameObject.SetActive( false );
		_btnRecvQuest.gameObject.SetActive( false );

		// Completion picks between the reward layout and the in-progress layout.
		if( _questIGoingInfo.isComplete( false ) ) { // complete quest info
			_clearSpr.enabled = true;
			_btnReward.gameObject.SetActive( true );

			// A quest with a reward NPC gets a different button label. This matches onClickReward,
			// which sends such quests to the NPC instead of claiming them from the popup.
			if ( _questInfo.RewardNpc.Length > 0 ) {
				_btnReward.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate( "바로가기" );
			} else {
				_btnReward.GetComponentInChildren<UILabel>().text = LocalizeManager.Translate( "보상" );
			}

			_sprProgress.gameObject.SetActive( false );
			_sprComplete.gameObject.SetActive( true );
		} else { // continue
			_clearSpr.enabled = false;
			_btnReward.gameObject.SetActive( false );
			_sprProgress.gameObject.SetActive( true );
			_sprComplete.gameObject.SetActive( false );
		}

		// Sets the title and icon and clears the selection highlight; it assigns the same data to
		// _questInfo again.
		setQuestData( _questInfo );
	}

	public void setQuestData( QuestInfo questData )
	{
		setSelect( false );
		_questInfo = questData;
		_title.text = _questInfo.Name;

		// Normal and Daily share an icon. A type outside these five leaves whatever icon the
		// sprite already had, which matters when a slot is refilled.
		if( _questInfo.Type == "Normal" ) {
			UI_Utill.setTexture( _typeSpr, "QuestUI", "icon_quest02", true );
		} else if( _questInfo.Type == "Daily" ) {
			UI_Utill.setTexture( _typeSpr, "QuestUI", "icon_quest02", true );
		} else if( _questInfo.Type == "Material" ) {
			UI_Utill.setTexture( _typeSpr, "QuestUI", "icon_quest03", true );
		} else if( _questInfo.Type == "Monster" ) {
			UI_Utill.setTexture( _typeSpr, "QuestUI", "icon_quest04", true );
		} else if( _questInfo.Type == "Delivery" ) {
			UI_Utill.setTexture( _typeSpr, "QuestUI", "icon_quest05", true );
		}
	}

	public void setAcceptableQuestData( QuestInfo questData ) {
		_sprDimmed.gameObject.SetActive( false );
		_btnRecvQuest.gameObject.SetActive( true );
		_btnReward.gameObject.SetActive( false );
		// Hides the clear sprite by deactivating its GameObject. setData and setDimmed toggle only
		// the component's enabled flag and never reactivate that object.
		_clearSpr.gameObject.SetActive( false );

		setQuestData( questData );
	}

	public void onClick()
	{
		// QuestPop is looked up from the UI root on every click rather than cached, so the slot
		// must sit under a root that contains one.
		GameObject obj = NGUITools.GetRoot( gameObject );

		QuestPop Pop = obj.GetComponentInChildren<QuestPop>();
		Pop.SetSelected( this );
		GameObject ui = GameObject.Find("UI Root");
		// Runs prefab localization again over the object named UI Root after the selection change.
		LocalizeManager.PrefabTranslate( ui );
	}

	public void onClickReward()
	{
		// The slot is selected in QuestPop before any reward handling happens.
		onClick();

		// Stage-clear, Daily and VIP rewards are always claimed through QuestPop, whatever
		// RewardNpc holds. _stageClearInfo is tested first, so stage-clear slots never read
		// _questIGoingInfo.
		if( _stageClearInfo != null ||
		   _questIGoingInfo.data.Type == "Daily" ||
		   _questIGoingInfo.data.Type == "VIP"
		    ) {
			GameObject obj = NGUITools.GetRoot( gameObject );
			
			QuestPop Pop = obj.GetComponentInChildren<QuestPop>();
			Pop.OnClickReward( this );

			return;
		}

		GameObject obj_binder = NGUITools.GetRoot( gameObject );
		
		QuestPop Pop_binder = obj_binder.GetComponentInChildren<QuestPop>();
		// Other quest types are claimed in place only when they have no reward NPC. With one, the
		// popup closes and the lobby moves to that NPC.
		if( string.IsNullOrEmpty( _questIGoingInfo.data.RewardNpc ) ) {
			Pop_binder.OnClickReward( this );
		} else {
			Pop_binder.OnClickClose();
			LobbyScene.GoNpc( _questIGoingInfo.data.RewardNpc );
		}
	}

	public void onClickRecvQuest() {
		// The popup is destroyed before the lobby moves to _questInfo.QuestNpc.
		UI_Utill.Destroy<QuestPop>();
		LobbyScene.GoNpc( _questInfo.QuestNpc );
	}
}
