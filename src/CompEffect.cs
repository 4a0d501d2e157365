/*
 * Runs the result panel for a Comp attempt. setData records the outcome, the resulting ally
 * monster and the retry callback, then moves the monster's actor under a display dummy with grade
 * effects. ShowEffect then opens the panel: on failure the label, buttons and a player animation
 * appear at once, while on success they wait for OnEffectEnd. OnClick_Exit is also bound to the
 * back key. It returns the actor, closes related popups, restores the player when needed and
 * passes the monster to the exit callback.
 */
using UnityEngine;

public class CompEffect : Panel
{
	/// <summary>
	/// Static, so the last setData outcome is shared by every instance.
	/// </summary>
	private static bool CompSuccess = false;
	/// <summary>
	/// Set when retry is pressed after a failure. The next successful ShowEffect then returns the
	/// player character to its field pose.
	/// </summary>
	public static bool FailRetry = false;

	//음~ 사실 여기에는 이름 등등이 들어가게 됩니다.
	public UILabel m_ItemName;

	public UIButton m_InfoBtn;

	public UIButton m_RetryBtn;

	//이건 성공시.....
	public UILabel m_lblSuccess;

	//이건 실패시...
	public UILabel m_lblFailed;

	public GameObject m_BgEffect;

	public GameObject m_Spotlight;

	public Transform m_CharacterDummy;

	AllyMonster m_Mob;

	Transform m_PrevParent;

	AllyMonster m_CompMon;

	PopCompMonster.CompInfo m_CompInfo;

	System.Action m_onRetryComp;

	System.Action<AllyMonster> m_onExitComp;

	public void setData(bool success, AllyMonster mob, PopCompMonster.CompInfo compInfo,
		System.Action onRetryComp = null)
	{
		m_onRetryComp = onRetryComp;	
		CompSuccess = success;	
		if (CompSuccess)
		{
			// A success without a monster stops here, so no actor or grade effect is set up.
			if (mob == null)
				return;
			m_CompMon = m_Mob = mob;
			m_CompInfo = compInfo;	

			MonsterAllyInfo monInfo = MonsterAllyData.GetData(mob.Id);
			m_ItemName.parent.gameObject.SetActive(true);
			m_ItemName.text = monInfo.Name;

			//실제 몬스터. 생성해서 올려준다.
			Transform actorT = mob.GetActor().gameObject.transform;
			// Kept so OnClick_Exit can return the actor to its old parent.
			m_PrevParent = actorT.parent;
			mob.GetActor().SetActive(true);
			actorT.parent = m_CharacterDummy;
			actorT.position = m_CharacterDummy.position;
			//기존의 것에 가질 분이 있을수도 있으니.. 초기화해준다.
			actorT.rotation = Quaternion.identity;

			//등급 이펙트..
			transform.Find("Grade" + mob.Grade).gameObject.SetActive(true);

			transform.Find("invenItem").gameObject.SetActive(false);
			transform.Find("SkillActiveEffect").gameObject.SetActive(false);
			transform.Find("ItemGrade").gameObject.SetActive(false);

			m_BgEffect.SetActive(true);
			
			// Grade 1 turns off the first gacha effect and scales the second to 0.75. Grade 2
			// scales them to 0.7 and 0.75. Higher grades enable SkillActiveEffect with its
			// background, aura and icon effects hidden.
			switch (mob.Grade)
			{
				case 1:
					transform.Find("3d/Effects/Gacha_Effect_1").gameObject.SetActive(false);
					transform.Find("3d/Effects/Gacha_Effect_2").gameObject.GetComponent<ParticleScaler>().particleScale = 0.75f;
					break;
				case 2:
					transform.Find("3d/Effects/Gacha_Effect_1").gameObject.GetComponent<ParticleScaler>().particleScale = 0.7f;
					transform.Find("3d/Effects/Gacha_Effect_2").gameObject.GetComponent<ParticleScaler>().particleScale = 0.75f;
					break;
				default:
					transform.Find("SkillActiveEffect").gameObject.SetActive(true);
					transform.Find("SkillActiveEffect/Background").gameObject.SetActive(false);
					transform.Find("SkillActiveEffect/aura").gameObject.SetActive(false);
					transform.Find("SkillActiveEffect/Icon_effect01").gameObject.SetActive(false);
					transform.Find("SkillActiveEffect/Icon_effect02").gameObject.SetActive(false);
					transform.Find("SkillActiveEffect/Icon_effect03").gameObject.SetActive(false);
					transform.Find("SkillActiveEffect/Icon_effect04").gameObject.SetActive(false);
					transform.Find("SkillActiveEffect/Icon_effect05").gameObject.SetActive(false);
					break;
			}
		}
	}


	public void ShowEffect(System.Action<AllyMonster> onExit)
	{
		m_onExitComp = onExit;
		gameObject.SetActive(true);
		if (m_Mob != null)
		{
			AudioLive.PlayClip("UI_Summon_Monster");
			transform.Find("Grade" + m_Mob.Grade + "/1").gameObject.SetActive(true);
		}
		if (CompSuccess)
		{
			m_BgEffect.SetActive(true);
			m_Spotlight.SetActive(false);
			if (FailRetry)
			{
				PlayerHeros.Player.ChangeLayerMask("Player");
				PlayerHeros.Player.PrevPos();
				PlayerHeros.Player.DoAction("FieldStand");
			}
		}
		else
		{
			m_BgEffect.SetActive(false);
			//성공시는 중앙 이펙트를 추가하지 않는다.
			m_Spotlight.SetActive(true);
			OnBtnActive();
			OnFailedEffect();
		}
	}

	public void OnEffectEnd()
	{
		OnBtnActive();
		OnSuccessEffect();
	}

	public void GradeSound()
	{
		AudioLive.PlayClip(audio.clip, false);
	}

	private void OnBtnActive()
	{
		// Retry appears only with a retry callback, info only on success, and back in every case.
		if (m_onRetryComp == null)
		{
			m_RetryBtn.gameObject.SetActive(false);
		}
		else
		{
			m_RetryBtn.gameObject.SetActive(true);
		}

		if (CompSuccess)
		{
			transform.Find("btn_info").gameObject.SetActive(true);
		}
		else
		{
			transform.Find("btn_info").gameObject.SetActive(false);
		}

		Transform btnBack = transform.Find("btn_back");
		btnBack.gameObject.SetActive(true);
	}

	private void OnSuccessEffect()
	{
		m_lblSuccess.gameObject.SetActive(true);
		m_lblFailed.gameObject.SetActive(false);
	}

	private void OnFailedEffect()
	{
		m_lblSuccess.gameObject.SetActive(false);
		m_lblFailed.gameObject.SetActive(true);

		PlayerHeros.Player.SetActive(true);
		PlayerHeros.Player.ChangeLayerMask("Character");
		// The player spawns at height 41.7, turned 15 degrees about the up axis, on the Character
		// layer while it plays the failure action.
		PlayerHeros.Player.StartSpawn(new Vector3(0,41.7f,0));
		PlayerHeros.Player.gameObject.transform.rotation = Quaternion.AngleAxis(15, Vector3.up);
		PlayerHeros.Player.DoAction("CompFailed");

		m_Spotlight.SetActive(true);
	}

	void Awake()
	{
		// Paired with the unsubscribe in OnDestroy so the back-key handler goes away with the
		// panel.
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClick_Exit);
	}

	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, OnClick_Exit);
	}

	public void OnClick_Exit()
	{
		// Detaching first keeps the actor from being destroyed along with the panel's children.
		m_CharacterDummy.DetachChildren();
		Destroy(gameObject);

		//돌아와서 다시 상태창을 위로 돌린다.
		if (m_Mob != null)
		{
		
			CActor monsterA = m_Mob.GetActor();
			// 컴포지션 캐릭터 오브젝트 원래 돌려놓기
			monsterA.gameObject.transform.parent = m_PrevParent;
			// The actor is parked far below view and hidden, and its profile shot is stopped.
			monsterA.gameObject.transform.position = new Vector3(0,-1000,-100);
			monsterA.SetActive(false);
			monsterA.ProfileShot(false, null);
		}


		PopAllyMonInfo pAMInfo = UI_Utill.GetComponentFromRoot<PopAllyMonInfo>();
		if (pAMInfo != null)
		{
			pAMInfo.OnClickClose();
		}

		PopItemInfo pItemInfo = UI_Utill.GetComponentFromRoot<PopItemInfo>();
		if (pItemInfo != null)
		{
			Destroy(pItemInfo.gameObject);
		}

		if (!CompSuccess)
		{
			m_Spotlight.SetActive(false);
			PlayerHeros.Player.ChangeLayerMask("Player");
			PlayerHeros.Player.PrevPos();
			PlayerHeros.Player.DoAction("FieldStand");
		}

		if (m_onExitComp != null)
		{
			// The callback receives m_CompMon, which setData fills only on success, and is cleared
			// afterwards so it fires once.
			m_onExitComp(m_CompMon);
		}
		m_onExitComp = null;
	}

	public void OnClick_Info()
	{
		if (m_Mob != null)
		{
			PopAllyMonInfo pAllyInfo = UI_Utill.GetComponentFromRoot<PopAllyMonInfo>();
			// A new info popup opens only if none is found or the found one is inactive.
			if (pAllyInfo == null || !pAllyInfo.gameObject.activeSelf)
			{
				GameObject go = NGUIScene.AddChild("Prefabs/UI/Lobby/AllyMonList/PopAllyMonInfo", true);
				pAllyInfo = go.GetComponent<PopAllyMonInfo>();
				pAllyInfo.SetData(m_Mob, "gacha");
				pAllyInfo.gameObject.SetActive(true);
			}
		}
	}

	public void OnClick_RetryComp()
	{
		if (m_onRetryComp != null)
		{
			if( !CompSuccess )
				FailRetry = true;

			m_onRetryComp();
		}
	}
}
