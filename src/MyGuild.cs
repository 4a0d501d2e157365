/*
 * Drives the my-guild screen: a menu of slots on the left and one visible content panel.
 * SetMyGuild rebuilds the menu. With no guild name it shows a no-guild widget; otherwise it clones
 * four slots from the hidden template and selects a default one. SetSelected picks and fills the
 * panel by matching the chosen slot's title text against the same translated keys used when the
 * slots were built. The raid panel waits for a server list before it switches. The static slotType
 * lets other code ask for the raid tab to open first.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class MyGuild : MonoBehaviour
{
    public UIScrollView _scrollView;
    public UIGrid _scrollGridList;
    public GuildInfo _guildInfo;
    public GuildMember _guildMember;
    public GuildBuff _guildBuff;
    public GuildRaid _guildRaid;
    public MemberSupport _memberSupport;


    public UIWidget _noGuildWidget;
    public MyGuildSlot _mainBtnTemplate;
	private MyGuildSlot _selectedSlot;
	/// <summary>
	/// Holds the slots created by SetMyGuild; removeAllSlot destroys them before each rebuild so
	/// repeated calls do not stack duplicates.
	/// </summary>
	private List<GameObject> _scrollObjs = new List<GameObject>();
	private List<GameObject> _scrollItems = new List<GameObject>();
	
	/// <summary>
	/// Read only by SetMyGuild: "GuildRaid" makes the raid slot the default, and any other value
	/// makes the info slot the default.
	/// </summary>
	public static string slotType = string.Empty;

    #region init
    void Start ()
    {
        // The template stays inactive under this object so it is never laid out in the grid; each
        // clone is activated individually.
        _mainBtnTemplate.gameObject.SetActive(false);
        _mainBtnTemplate.transform.parent = transform;
    }

    void OnDestroy()
    {
    }
    #endregion


    public void HideAll()
    {

        gameObject.SetActive(false);
        _guildInfo.gameObject.SetActive(false);
        _guildMember.gameObject.SetActive(false);
        _guildBuff.gameObject.SetActive(false);
        _guildRaid.gameObject.SetActive(false);
        _noGuildWidget.gameObject.SetActive(false);
        _memberSupport.gameObject.SetActive(false);
    }
	
	#region slot pop
	private void removeAllSlot()
	{
		for (int i=0; i<_scrollObjs.Count; ++i)
		{
			Destroy(_scrollObjs[i]);
		}
		_scrollObjs.Clear();
	}
	#endregion

	public void SetMyGuild()
    {
		removeAllSlot();
        _guildInfo.gameObject.SetActive(true);
        _guildMember.gameObject.SetActive(false);
        _guildBuff.gameObject.SetActive(false);
        _guildRaid.gameObject.SetActive(false);
        _noGuildWidget.gameObject.SetActive(false);
        _memberSupport.gameObject.SetActive(false);
        

        // An empty guild name means no guild. The info panel is hidden again, and the guild
        // creation cost is read from the level 1 guild data.
        if (PlayerHeros.Player.Status.GuildName == string.Empty)
        {

            _noGuildWidget.gameObject.SetActive(true);
            _guildInfo.gameObject.SetActive(false);

            UILabel leftMsg = UI_Utill.findGameObjectRecursively(_noGuildWidget.gameObject, "lblLeftNoGuildMsg").GetComponent<UILabel>();
            UILabel rightMsg = UI_Utill.findGameObjectRecursively(_noGuildWidget.gameObject, "lblRightNoGuildMsg").GetComponent<UILabel>();
            
            leftMsg.text = LocalizeManager.Translate("가입한 길드가 없습니다.");

            GuildLevelInfo levelInfo = GuildLevelInfoData.GetData(1);
            string resStr = LocalizeManager.Translate("no guild long msg zq");

            resStr = resStr + "\n" + LocalizeManager.Translate("길드창설에는 {0}골드가 필요합니다.", levelInfo.Price);


            rightMsg.text = resStr;
        }
        else
        {
			_mainBtnTemplate.gameObject.SetActive(false);
        	_mainBtnTemplate.transform.parent = transform;

            _guildInfo.gameObject.SetActive(false);
            _noGuildWidget.gameObject.SetActive(false);

			MyGuildSlot defaultSlot = null;
            // Grid order is info, members, buffs, raid. The titles set here are the exact strings
            // SetSelected matches on later.
            GameObject silv = NGUITools.AddChild(_scrollGridList.gameObject, _mainBtnTemplate.gameObject);
            silv.gameObject.SetActive(true);
      		MyGuildSlot slvA = silv.GetComponent<MyGuildSlot>();
			slvA.setData(LocalizeManager.Translate("길드정보"));
			_scrollObjs.Add(silv);
			
			silv = NGUITools.AddChild(_scrollGridList.gameObject, _mainBtnTemplate.gameObject);
            silv.gameObject.SetActive(true);
      		MyGuildSlot slvB = silv.GetComponent<MyGuildSlot>();
			slvB.setData(LocalizeManager.Translate("길드원"));
			RedDot rd = UI_Utill.GetComponentRecursively<RedDot>(silv);
			// Tags this slot's red dot with the event type for guild join requests, so pending
			// requests show on the members slot.
			rd._EventType = "GuildIncruitSlot";
			_scrollObjs.Add(silv);
			
			silv = NGUITools.AddChild(_scrollGridList.gameObject, _mainBtnTemplate.gameObject);
            silv.gameObject.SetActive(true);
      		MyGuildSlot slvD = silv.GetComponent<MyGuildSlot>();
			slvD.setData(LocalizeManager.Translate("길드버프"));
			_scrollObjs.Add(silv);
			
			silv = NGUITools.AddChild(_scrollGridList.gameObject, _mainBtnTemplate.gameObject);
            silv.gameObject.SetActive(true);
      		MyGuildSlot slvC = silv.GetComponent<MyGuildSlot>();
			slvC.setData(LocalizeManager.Translate("길드레이드"));
			_scrollObjs.Add(silv);
			
			if (slotType == "GuildRaid")
			{
				defaultSlot = slvC;
			} else {
				defaultSlot = slvA;
			}
			
			SetSelected(defaultSlot);
			
            // The grid reposition and scroll reset run 0.01 seconds later rather than immediately.
            DelayedCall.delayCall(gameObject, 0.01f, ScrollReposition);
        }

        
    }
    public void ScrollReposition()
    {
        // A drag amount of (0, 0) returns the scroll view to its starting position.
        _scrollView.SetDragAmount(0, 0, false);
        _scrollGridList.Reposition();
    }

	public void SetSelected(MyGuildSlot slot)
	{
		// Reselecting the current slot returns early, so its panel is not reloaded; this includes
		// the raid list.
		if (_selectedSlot == slot)
		{
			return;
		}
		if (_selectedSlot != null)
		{
			_selectedSlot.setSelect(false);
		}
		_selectedSlot = slot;
		_selectedSlot.setSelect(true);
		
		// Dispatch compares displayed text, so a slot's title must equal one of these translated
		// keys exactly; a title that matches none only moves the highlight.
		if (slot._title.text == LocalizeManager.Translate("길드정보"))
		{	
			_guildInfo.gameObject.SetActive(true);
	        _guildMember.gameObject.SetActive(false);
	        _guildBuff.gameObject.SetActive(false);
	        _guildRaid.gameObject.SetActive(false);
       		_memberSupport.gameObject.SetActive(false);
			_guildInfo.setData(GuildManager._myGuildInfo, "myGuild");
		} else if (slot._title.text == LocalizeManager.Translate("길드원")) {
	        _guildInfo.gameObject.SetActive(false);
	        _guildBuff.gameObject.SetActive(false);
	        _guildMember.gameObject.SetActive(true);
	        _guildRaid.gameObject.SetActive(false);
       		_memberSupport.gameObject.SetActive(false);
       		_guildMember.setData(0);
		} else if (slot._title.text == LocalizeManager.Translate("응원")) {
	        _guildInfo.gameObject.SetActive(false);
	        _guildMember.gameObject.SetActive(false);
	        _guildBuff.gameObject.SetActive(false);
	        _guildRaid.gameObject.SetActive(false);
       		_memberSupport.gameObject.SetActive(true);
       		_memberSupport.setData();
		} else if (slot._title.text == LocalizeManager.Translate("길드버프")) {
	        _guildInfo.gameObject.SetActive(false);
	        _guildMember.gameObject.SetActive(false);
	        _guildBuff.gameObject.SetActive(true);
	        _guildRaid.gameObject.SetActive(false);
       		_memberSupport.gameObject.SetActive(false);
       		_guildBuff.setData();
       		
		} else if (slot._title.text == LocalizeManager.Translate("길드레이드")) {
	    	// The panels stay as they were until the raid list arrives; the switch and setData run
	    	// inside the callback with the received data.
	    	ClientNet.webServer.REQ_GuildRaidList((rcode, data) =>{
		        _guildInfo.gameObject.SetActive(false);
		        _guildMember.gameObject.SetActive(false);
		        _guildBuff.gameObject.SetActive(false);
		        _guildRaid.gameObject.SetActive(true);
	       		_memberSupport.gameObject.SetActive(false);
	       		_guildRaid.setData(data);
	    	});
		}
	}
	
    public void setData(bool guildWasDeleted = false)
    {
    	
	    // When the guild was deleted, the toggle found under the name checkMyGuild is set on
	    // before the menu is rebuilt.
	    if (guildWasDeleted)
	    {
		    GameObject guildInfoSlot = UI_Utill.findGameObjectRecursively(gameObject, "checkMyGuild");
		    UIToggle tg = guildInfoSlot.GetComponent<UIToggle>();
		    tg.value = true;
	    }
    	SetMyGuild();
    }
}
