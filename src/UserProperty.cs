/*
 * Top bar of player stats: level, experience, VIP level, nickname, currencies and stamina. Start
 * shows placeholders and subscribes to a "SecTimer" event, tagged with this object, that refreshes
 * the stamina timer and level info every tick. OnOpen fills all fields, while the per-tick refresh
 * updates only level, experience and VIP. OnEnable chooses which units are visible from the loaded
 * scene name.
 */
using UnityEngine;
using System;

public class UserProperty : MonoBehaviour
{
	public UISlider prgsExp;
	public UILabel lblLv;
	public UILabel lblVipLv;
	public UILabel lblNick;
	public UILabel fpsLabel;
	public UserPropertyUnit Unit_NickLvExp;
	public UserPropertyUnit Unit_Stamina;
	public UserPropertyUnit Unit_LabyrinthKey;
	public UserPropertyUnit Unit_Crystal;
	public UserPropertyUnit Unit_Gold;
	public UserPropertyUnit Unit_FarmPoint;
	public UserPropertyUnit Unit_FriendshipPoint;
	public UserPropertyUnit Unit_Coin;
	public UILabel stamina_time;
	public UILabel labyrinthkey_time;
	
	public UITexture _faceTxtr;

	void Start()
	{
		fpsLabel.text = string.Empty;
		gameObject.AddComponent<FPSCounter>();
		

		stamina_time.text = "MAX";
		labyrinthkey_time.text = "MAX";
		
		Unit_Stamina.Value = "--/--";
		Unit_LabyrinthKey.Value = "--/--";

		// The listener is tagged with this object so OnDestroy can remove it by tag.
		EventManager.addEventListener("SecTimer", delegate(ZEvent e)
		{
			UpdateStmTime();
			UpdateKeyTime();
			UpdateInfo();
		}, this);

		// The labyrinth key unit and its timer are hidden from the start.
		labyrinthkey_time.gameObject.SetActive(false);
		Unit_LabyrinthKey.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		EventManager.removeEventListenerByTag("SecTimer", this);
	}

	void OnEnable()
	{
		if(Application.loadedLevelName == "Farm")
			Unit_FarmPoint.gameObject.SetActive(true);
		
		if(Application.loadedLevelName == "Crusade")
		{
			Unit_Coin.gameObject.SetActive(false);
			Unit_Stamina.gameObject.SetActive(false);
			stamina_time.gameObject.SetActive(false);
			// In Crusade, the crystal and gold units move to fixed positions to fill the space
			// left by the hidden stamina unit.
			Unit_Crystal.Reposition(-296, 325);
			Unit_Gold.Reposition(-116, 325);
		}
		else
		{
			Unit_Coin.gameObject.SetActive(false);
			Unit_Stamina.gameObject.SetActive(true);
			stamina_time.gameObject.SetActive(true);
		}
	}

	public void ShowFriendPoint(bool isShow)
	{
		if(isShow)
			Unit_FriendshipPoint.gameObject.SetActive(true);
		else
			Unit_FriendshipPoint.gameObject.SetActive(false);
	}

	void FixedUpdate()
	{
		if(GameSetting.IsFPS)
		{
			float mem = Profiler.GetTotalAllocatedMemory()/1024f/1024f;
			float mem2 = Profiler.GetTotalReservedMemory()/1024f/1024f;
			float mem3 = Caching.spaceOccupied/1024f/1024f;
			// Allocated memory is converted to megabytes; for example, 52428800 bytes shows as 50.
			fpsLabel.text = FPSCounter.fps.ToString() + " (" + mem.ToString("N0") +  ")";
		}
	}

	public void OnOpen()
	{
		CHero hero = PlayerHeros.Player;
		if (hero != null)
		{
			SetLevelExp(hero.Status.LV, PlayerHeros.EXP);
			SetLevel(hero.Status.LV);
			SetVipLevel(VIP_Manager.vip_lv);
			SetNick(hero.Status.NAME);
			
			SetGold(PlayerHeros.Gold);
			SetCrystal(PlayerHeros.Crystal);
			
			FarmPoint(PlayerHeros.FarmPoint);
			FriendshipPoint(PlayerHeros.FriendshipPoint);
		}
	}
		
	void UpdateStmTime()
	{
		Unit_Stamina.Value =  PlayerHeros.CurStaminaPage;
		
		// At or above max stamina the timer shows MAX instead of a countdown.
		if(PlayerHeros.CurStamina >= PlayerHeros.MaxStamina)
		{
			stamina_time.text = "MAX";
		}
		else
		{
			// A negative timer is written back as zero in the shared PlayerHeros value.
			if(PlayerHeros.NextStaminaTime <= 0f)
				PlayerHeros.NextStaminaTime = 0f;
			
			// The cast applies before the division; for example, 125.7 seconds becomes 125, which
			// displays as 02:05.
			int minutes = (int)PlayerHeros.NextStaminaTime / 60;
			int seconds = (int)PlayerHeros.NextStaminaTime % 60;
			
			stamina_time.text = System.String.Format("{0:D2}:{1:D2}",minutes, seconds);
		}
	}
	
	void UpdateKeyTime()
	{
	}

	public void UpdateInfo()
	{
		CHero hero = PlayerHeros.Player;
		if(hero != null)
		{
			SetLevelExp(hero.Status.LV, PlayerHeros.EXP);
			SetLevel(hero.Status.LV);
			SetVipLevel(VIP_Manager.vip_lv);
		}
	}

	public void SetLevelExp(int lv, int exp)
	{
		LevelExpInfo info = LevelExpData.GetData(lv);
		// Acc_Exp minus Req_Exp is the experience at the start of the level; for example, with Acc
		// 1000, Req 300 and exp 850, the bar shows (850-700)/300 = 0.5.
		prgsExp.value = (float)(exp - (info.Acc_Exp - info.Req_Exp)) / (float)info.Req_Exp;
	}

	public void SetLevel(int lv)
	{
		lblLv.text = lv.ToString();
	}

	public void SetVipLevel(int lv)
	{
		// A VIP level of zero hides the label instead of showing 0.
		if ( lv == 0  )
			lblVipLv.gameObject.SetActive(false);
		else
			lblVipLv.text = lv.ToString();
	}

	public void SetNick(string nick)
	{
		lblNick.text = nick;
	}

	public void SetGold(int gold)
	{
		Unit_Gold.Value = gold.ToString();
	}

	public void SetCrystal(int crystal)
	{
		Unit_Crystal.Value = crystal.ToString();
	}

	public void FarmPoint(int fp)
	{
		Unit_FarmPoint.Value = fp.ToString();
	}

	public void FriendshipPoint(int fp)
	{
		Unit_FriendshipPoint.Value = fp.ToString();
	}
}
