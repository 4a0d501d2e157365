/*
 * Runs the character creation screen in two camera steps. First the player picks gender and class;
 * after the camera clip plays forward, they pick face, hair and hair color, and Back plays the
 * clip in reverse. InitCreateMenu must run after Create, since it fills the name table, the four
 * class and status entries and the panel callbacks before it rolls a random look. OK then chains
 * server calls: add the character, list characters, select the first one, fetch farm data, then
 * fade and load the Lobby or Tutorial scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NewCreatePanel : Panel
{
	public UIButton btnNext;
	public UIButton btnBack;
	public UIButton btnOK;
	public UIInput input;
	public GameObject btnRandom;
	public GameObject btnRandomName;
	
	// HERO
	public HeroClassInfo heroClassInfo;	// info panel
	public HeroClassOn heroClassOn;		// class panel
	public HeroStyleOn heroStyleOn;		// style panel
	
	private EffCreation effCreation;	// spark effect
	
	private ClassInfo selected_class;
	private string nickName = string.Empty;
	
	/// <summary>
	/// Filled in InitCreateMenu in the order Defender, DarkWarrior, Gunner, Magician; heroStatus is
	/// set up in the same order, so one class index reads both arrays.
	/// </summary>
	private ClassInfo[] classInfos = new ClassInfo[4];
	private CStatus[] heroStatus = new CStatus[4];

	/// <summary>
	/// Set when OK starts the server chain and cleared when the account check or the character-add
	/// request fails, so extra OK presses are ignored while a request is pending.
	/// </summary>
	private bool clickNextScene;
	private UserDefault userDefault;
	/// <summary>
	/// Scene loaded once farm data arrives; ResFarmInfo switches it to Tutorial when the tutorial
	/// state is FristStart.
	/// </summary>
	private string ToScene = "Lobby";

	// 캐릭터 이름테이블
	public class NameTable
	{
		public List<string> FamilyName = new List<string>();
		
		public List<string> NameMale = new List<string>();
		public List<string> NameFemale = new List<string>();
	}
	
	private NameTable m_NameTable = new NameTable();

	/// <summary>
	/// Single shared instance: Create builds the panel prefab only on the first call and reopens
	/// that same panel on later calls.
	/// </summary>
	private static NewCreatePanel pnlNewCreate = null;

	public static NewCreatePanel Create()
	{
		if (pnlNewCreate == null)
		{
			GameObject panelObject = NGUIScene.AddChild("Prefabs/Create/panelNewCreate", true);
			pnlNewCreate = panelObject.GetComponent<NewCreatePanel>();
		}
		
		pnlNewCreate.Open();
		return pnlNewCreate;
	}

	public void InitCreateMenu()
	{
		// 이름 목록 읽기
		TextAsset asset = Resources.Load("name_list") as TextAsset;
		// The name_list JSON supplies a FamilyName array and two arrays each of male and female
		// first names; each pair is merged into one list per gender.
		LitJson.JsonData root = LitJson.JsonMapper.ToObject(asset.text);
		LitJson.JsonData list = root["FamilyName"];
		int len = list.Count;
	
		for (int i = 0; i < len; i++)
		{
			m_NameTable.FamilyName.Add((string)list[i]);
		}

		string _FamilyName = m_NameTable.FamilyName[Utils.RandomCount(len)];
		
		list = root["FirstNameMale_1"];
		
		len = list.Count;
	
		for (int i = 0; i < len; i++)
		{
			m_NameTable.NameMale.Add((string)list[i]);
		}	
		
		list = root["FirstNameMale_2"];
		
		len = list.Count;
	
		for (int i = 0; i < len; i++)
		{
			m_NameTable.NameMale.Add((string)list[i]);
		}		
		
		list = root["FirstNameFemale_1"];
		
		len = list.Count;
	
		for (int i = 0; i < len; i++)
		{
			m_NameTable.NameFemale.Add((string)list[i]);
		}			
		
		list = root["FirstNameFemale_2"];
		
		len = list.Count;
	
		for (int i = 0; i < len; i++)
		{
			m_NameTable.NameFemale.Add((string)list[i]);
		}	
		
		// Init
		classInfos[0] = new ClassInfo("Defender", "디펜더", "디펜더 설명",
				"검/망치와 방패",	"판금",		"근접",	1, 5, 5,
				"Crusader",
				"Club_War"
			);
		classInfos[1] = new ClassInfo("DarkWarrior", "다크워리어", "다크워리어 설명",	
				"양손검/양손해머",	"판금",		"근접",	3, 4, 4,
				"Dragoon",
				"Blade_Salamander"
			);
		classInfos[2] = new ClassInfo("Gunner", "거너", "거너 설명",
				"쌍권총/장총",		"가죽",		"원거리",	4, 3, 4,
				"Phoenixslayer",
				"Rifle_GrimReaper"
			);
		classInfos[3] = new ClassInfo("Magician", "매지션", "매지션 설명",
				"완드/지팡이",		"천",		"원거리",	5, 3, 3,
				"Inquisitor",
				"Wand_Abyss"
			);

		heroStatus[0] = new CStatus(string.Empty, "Hero", IFFType.Ally, "Defender", string.Empty, "Defence", 1,
			100, 150 ,0, 0, 0, 0, 3
		);
		heroStatus[1] = new CStatus(string.Empty, "Hero", IFFType.Ally, "DarkWarrior",	string.Empty, "Balance", 1,
			100, 150 ,0, 0, 0, 0, 3
		);
		heroStatus[2] = new CStatus(string.Empty, "Hero", IFFType.Ally, "Gunner",		string.Empty, "Attack", 1,
			100, 150 ,0, 0, 0, 0, 3
		);
		heroStatus[3] = new CStatus(string.Empty, "Hero", IFFType.Ally, "Magician",		string.Empty, "Magic", 1,
			100, 150 ,0, 0, 0, 0, 3
		);
		
		// Removes any decoration equipped in the costume, head, wing, tail or pet slot before the
		// creation preview is set up.
		if (PlayerHeros.Player.IsDecorationItem(DecorationSlot.Costume))
		{
			PlayerHeros.Player.UnEquipDecoration(DecorationSlot.Costume);
		}

		if (PlayerHeros.Player.IsDecorationItem(DecorationSlot.Head))
		{
			PlayerHeros.Player.UnEquipDecoration(DecorationSlot.Head);
		}

		if (PlayerHeros.Player.IsDecorationItem(DecorationSlot.Wing))
		{
			PlayerHeros.Player.UnEquipDecoration(DecorationSlot.Wing);
		}			
		
		if (PlayerHeros.Player.IsDecorationItem(DecorationSlot.Tail))
		{
			PlayerHeros.Player.UnEquipDecoration(DecorationSlot.Tail);
		}			

		if (PlayerHeros.Player.IsDecorationItem(DecorationSlot.Pet))
		{
			PlayerHeros.Player.UnEquipDecoration(DecorationSlot.Pet);
		}		
		
		// init ui
		heroClassOn.OnSelectedGender = OnSelectedGender;
		heroClassOn.OnSelectedClass = OnSelectedClass;
		heroClassInfo.Init();
		heroStyleOn.Init();
		heroStyleOn.OnSelectedItem = OnSelectedItem;

		// The spark effect is optional: if no Ef_Creation object exists, effCreation stays null
		// and OnSelectedClass skips it.
		GameObject effCreationObject = GameObject.Find("Ef_Creation");
		if (null != effCreationObject)
		{
			effCreation = effCreationObject.GetComponent<EffCreation>();
		}
		
		// isFirst pins the first roll's face to Face_01, and because no class is chosen yet, this
		// first OnBtnRandom also rolls and applies a random class.
		isFirst = true;
		OnBtnRandom();
		StartStep();
	}
	
	/// <summary>
	/// Builds a name as a family name followed directly by a first name, with no separator; any
	/// gender other than Man draws from the female list.
	/// </summary>
	public void OnBtnRandomName()
	{
		string _FamilyName = m_NameTable.FamilyName[Utils.RandomCount(m_NameTable.FamilyName.Count)];
		string _Name = string.Empty;
		
		if (PlayerHeros.Player.Feature.Gender == "Man")
		{	
			_Name = m_NameTable.NameMale[Utils.RandomCount(m_NameTable.NameMale.Count)];	
		}
		else
		{
			_Name = m_NameTable.NameFemale[Utils.RandomCount(m_NameTable.NameFemale.Count)];	
		}
		
		input.value = _FamilyName + _Name;
	}
	
	private bool isFirst;
	/// <summary>
	/// With no class chosen yet, it rolls a class, forces the male gender and applies the class.
	/// Otherwise it keeps the class and current gender and rerolls only hair style, face and hair
	/// color. Male and female hair styles are drawn from different counts, 8 and 11.
	/// </summary>
	public void OnBtnRandom()
	{
		int gender = 0;	bool isRandomClass = false;
		
		// random class
		if (selected_class == null)
		{
			isRandomClass = true;
			int index = Utils.RandomCount(4);
			selected_class = classInfos[index];
			gender = 0;
		}
		else
		{
			gender = (PlayerHeros.Player.Feature.Gender == "Man") ? 0 : 1;
		}
		
		int hairstyle = 0;
		if (gender == 0)
		{
			hairstyle = Utils.RandomCount(8);
		}
		else
		{
			hairstyle = Utils.RandomCount(11);
		}
		
		int face = Utils.RandomCount(15);
		int haircol = Utils.RandomCount(36);

		// init variable
		if (gender == 0)
		{		
			heroClassOn.Init("Man", selected_class.Class);
			heroStyleOn.SelectedTab("Face", "Man");
			
			PlayerHeros.Player.ChangeGender("Man");
			heroClassOn.transform.Find("Tab_Man").GetComponent<UIToggle>().value = true;
		}
		else
		{
			heroClassOn.Init("Woman", selected_class.Class);
			heroStyleOn.SelectedTab("Face", "Woman");
			
			PlayerHeros.Player.ChangeGender("Woman");
			this.name = m_NameTable.NameFemale[Utils.RandomCount(m_NameTable.NameFemale.Count)];	
			heroClassOn.transform.Find("Tab_Woman").GetComponent<UIToggle>().value = true;
		}

		// On the first run the rolled face is replaced by index 0, which becomes Face_01 below.
		if (isFirst == true)
		{
			face = 0;	isFirst = false;
		}
		
		// Indices are zero-based and printed one-based with two digits: hairstyle 7 gives Hair_08
		// and haircol 0 gives 01.
		PlayerHeros.Player.ChangeHairStyle(string.Format("Hair_{0:00}", hairstyle + 1));
		PlayerHeros.Player.ChangeHairColor(string.Format("{0:00}", haircol + 1));
		PlayerHeros.Player.ChangeFace(string.Format("Face_{0:00}", face + 1));

		// Only a newly rolled class goes through OnSelectedClass, which sets status, equipment,
		// pose and effect; a reroll for an existing class keeps those.
		if (isRandomClass == true)
		{
			PlayerHeros.Player.UseHelmet(false);
			OnSelectedClass(selected_class.Class);
		}
	}

	/// <summary>
	/// First-step layout: Next is the only step button shown, the class panels are visible and the
	/// style panel is hidden.
	/// </summary>
	private void StartStep()
	{
		btnNext.gameObject.SetActive(true);
		btnBack.gameObject.SetActive(false);
		btnOK.gameObject.SetActive(false);
		input.gameObject.SetActive(false);
		
		heroClassInfo.Show(OnShow);
		heroClassOn.Show(OnShow);		
		heroStyleOn.Hide(null);
	}
	
	#region << Camera Step Process - Next step >>

	/// <summary>
	/// Show callback that yields one frame and does nothing else.
	/// </summary>
	private IEnumerator OnShow()
	{
		yield return null;
	}
	
	/// <summary>
	/// Hides the class panels and plays the camera clip forward; NextStepEnd opens the style step
	/// when the clip ends.
	/// </summary>
	private void NextStepStart()
	{
		btnNext.gameObject.SetActive(false);
		
		heroClassInfo.Hide(null);
		heroClassOn.Hide(null);
		StartCoroutine(NextStepTransition(OnNextStepComplete)); 
	}
	
	private IEnumerator OnNextStepHide()
	{
		yield return null;
		StartCoroutine(NextStepTransition(OnNextStepComplete)); 
	}
	
	/// <summary>
	/// Sums frame time instead of reading the clip state, and fires OnComplete once when the sum
	/// reaches the camera_step length. For example, a 1.5 s clip completes on the first frame where
	/// the summed deltaTime is at least 1.5.
	/// </summary>
	private IEnumerator NextStepTransition(System.Action OnComplete)
	{
		Animation pAnimation = Camera.main.GetComponent<Animation>();
		
		pAnimation["camera_step"].speed = 1;	// forward 
		
		pAnimation.Play("camera_step");
		
		float time = 0.0f;		
		float length = pAnimation["camera_step"].length;
		
		do
		{
			time += Time.deltaTime;
			
			if (time >= length)
			{
				if (OnComplete != null)
				{
					OnComplete();
					OnComplete = null;
				}
				
				break;
			}
			
			yield return null;
		}while(true);
	}
	
	private void OnNextStepComplete()
	{
		NextStepEnd();
	}

	private void NextStepEnd()
	{
		btnBack.gameObject.SetActive(true);
		btnOK.gameObject.SetActive(true);
		
		// The style panel opens on the Face tab for whatever gender the player currently has.
		heroStyleOn.SelectedTab("Face", PlayerHeros.Player.Feature.Gender);
		heroStyleOn.Show(OnShow);
		btnRandom.SetActive(true);
	}
	#endregion

	#region << Camera Step Process - Prev step >>
	/// <summary>
	/// Hides every style-step control, including the name input and both random buttons, before the
	/// camera goes back.
	/// </summary>
	private void PrevStepStart()
	{
		btnRandom.SetActive(false);
		btnRandomName.SetActive(false);
		btnBack.gameObject.SetActive(false);
		btnOK.gameObject.SetActive(false);
		input.gameObject.SetActive(false);
		
		heroStyleOn.Hide(null);
		StartCoroutine(PrevStepTransition(OnPrevStepComplete)); 
	}
	
	private IEnumerator OnPrevStepHide()
	{
		yield return null;
		StartCoroutine(PrevStepTransition(OnPrevStepComplete)); 
	}	
	
	/// <summary>
	/// Plays camera_step backward and polls the state's own time each frame, completing once it
	/// reaches zero or less. Setting time to the clip length first makes the reverse playback cover
	/// the whole clip.
	/// </summary>
	private IEnumerator PrevStepTransition(System.Action OnComplete)
	{
		Animation pAnimation = Camera.main.GetComponent<Animation>();
		
		pAnimation["camera_step"].speed = -1;	// backward
		pAnimation["camera_step"].time = pAnimation["camera_step"].length;		
		pAnimation.Play("camera_step");
		
		float time = 0.0f;		
		float length = pAnimation["camera_step"].length;
		
		do
		{
			time = pAnimation["camera_step"].time;
			
			if (time <= 0.0f)
			{
				if (OnComplete != null)
				{
					OnComplete();
					OnComplete = null;
				}
				
				break;
			}
			
			yield return null;
		}while(true);
	}
	
	private void OnPrevStepComplete()
	{
		PrevStepEnd();
	}

	private void PrevStepEnd()
	{
		heroClassInfo.Show(OnShow);
		heroClassOn.Show(OnShow);		
		btnNext.gameObject.SetActive(true);
	}
	#endregion

	
	#region << Callback Event >>

	/// <summary>
	/// A gender change resets hair style, hair color and face to their first entries before
	/// switching gender.
	/// </summary>
	void OnSelectedGender(string gender)
	{
		PlayerHeros.Player.ChangeHairStyle("Hair_01");
		PlayerHeros.Player.ChangeHairColor("01");
		PlayerHeros.Player.ChangeFace("Face_01");
		
		PlayerHeros.Player.ChangeGender(gender);
		TELSAVAN.Log("Selected Gender = " + gender);
	}
	
	/// <summary>
	/// Resolves one class index for both classInfos and heroStatus, sets the player status, and
	/// re-presets equipment from the current looks plus the class armor and weapon. It then plays a
	/// class-specific pose.
	/// </summary>
	void OnSelectedClass(string className)
	{
		selected_class = this.classInfos[ClassInfo.GetIndexByClass(className)];
		heroClassInfo.SetClass(selected_class);
		
		PlayerHeros.Player.Status = heroStatus[ClassInfo.GetIndexByClass(className)];
		
		CFeature fe = PlayerHeros.Player.Feature;
		PlayerHeros.Player.PresetEquipment(
			fe.Gender, fe.FaceType, fe.HairStyle, fe.HairColor, selected_class.EquipArmorId,
			selected_class.EquipWeaponId, string.Empty, string.Empty, string.Empty, string.Empty);
		TELSAVAN.Log("Selected Class = " + className);
		
		// Each class picks the action and idle clips for CreateAction; idle_01 is the default and
		// only Defender overrides it. A class name outside the four cases plays an empty action
		// type.
		string attactType = string.Empty;
		string idleType = "idle_01";
		
		switch (className)
		{
		case "Defender":
			attactType= "attack_02";
			idleType = "idle_03";
			break;
		
		case "DarkWarrior":
			attactType = "skill_01";
			break;
		
		case "Gunner":
			attactType = "idle_02";
			break;
		
		case "Magician":
			attactType = "idle_02";
			break;
		}
		
		PlayerHeros.Player.DoAction("CreateAction", attactType, idleType);
		
		if (null != effCreation)
		{
			effCreation.Activate(className);
		}
	}
	
	/// <summary>
	/// Converts a style list id to the player's naming: face_03_m becomes Face_03 and hair_05_w
	/// becomes Hair_05, while haircolor ids pass through unchanged. The face check runs first, so
	/// an id containing face_ never reaches the hair branches.
	/// </summary>
	void OnSelectedItem(StyleItem item)
	{	
		string id = item.Id;
		if (id.Contains("face_"))
		{
			id = id
			.Replace("face", "Face")
			.Replace("_m", string.Empty)
			.Replace("_w", string.Empty);

			PlayerHeros.Player.ChangeFace(id);
		}
		else if (id.Contains("hair_"))
		{
			id = item.Id
			.Replace("hair", "Hair")
			.Replace("_m", string.Empty)
			.Replace("_w", string.Empty);
			
			PlayerHeros.Player.ChangeHairStyle(id);
		}
		else if (id.Contains("haircolor"))
		{
			PlayerHeros.Player.ChangeHairColor(id);
		}
	}
	
	public void OnClick_Next()
	{
		NextStepStart();
	}	

	public void OnClick_Back()
	{
		PrevStepStart();
	}

	public void OnSubmit_Input()
	{
		SubmitInputText();	
	}

	/// <summary>
	/// 캐릭터 정보 작성 > 디폴트 호출 > 캐릭 선택 > 농장 정보 호출 > Scene.Lobby
	/// </summary>
	public void OnClick_OK()
	{
		// Ignores presses while an earlier submission is still in progress.
		if (clickNextScene == true)
		{
			return;
		}
		clickNextScene = true;

		SubmitInputText();
		
		PlayerHeros.Player.Status.NAME = "???";
		CStatus status = PlayerHeros.Player.Status;
		CFeature feature = PlayerHeros.Player.Feature;

		// Packs the current class, level, id and appearance into the record sent with the
		// character-add request.
		UserDefault user = new UserDefault(
				string.Empty,
				status.NAME,
				status.LV,
				status.ID,
				status.CLASS,
				feature.Gender,
				feature.FaceType,
				feature.HairStyle,
				feature.HairColor,
				feature.ArmorId,
				feature.WeaponId
			);
		
		// A non-empty USN is required; otherwise a message box reports it and OK is re-enabled.
		// NewUser is set before the request, so the later load path fades and then loads the scene
		// directly.
		if (UserAccount.USN != string.Empty)
		{			
			UserAccount.NewUser = true;
			ClientNet.webServer.REQ_UserCharAdd(user, On_UserCharAdd);
		}
		else
		{
			popMsgBox.Pop(LocalizeManager.Translate("서버에서 계정 인정이 되지 않았습니다."), popMsgBox.MT_OK, null, null, null);
			clickNextScene = false;
		}
	}
	
	private void RetryInput(object obj)
	{
		input.isSelected = true;
	}

	/// <summary>
	/// Strips NGUI symbol markup from the typed text; an empty result leaves the previous nickName
	/// in place.
	/// </summary>
	private void SubmitInputText()
	{
		string value = NGUIText.StripSymbols(input.value);
		if (!string.IsNullOrEmpty(value))
		{
			nickName = value;
			TELSAVAN.Log("input submit : " + nickName);
		}
	}

	/// <summary>
	/// 캐릭터 추가 요청 완료
	/// </summary>
	void On_UserCharAdd(int rcode, JSONObject data)
	{
		// Success moves on to the character list request. rcode 203 shows a nickname-in-use
		// message whose OK button reselects the input, and any other code only logs; both failures
		// re-enable OK.
		if(rcode == 0)
		{
			ClientNet.webServer.REQ_UserCharInfo(On_UserCharInfo);
			return;
		}

		if (rcode == 203)
		{
			popMsgBox.Pop(LocalizeManager.Translate("이미 사용중인 닉네임 입니다."), popMsgBox.MT_OK, RetryInput, null, null);
			clickNextScene = false;
		}
		else
		{
			TELSAVAN.Log("failed!! UserCharAdd");
			TELSAVAN.Log("Nickname : " + PlayerHeros.Player.Status.NAME);
			clickNextScene = false;
		}
	}

	/// <summary>
	/// 캐릭터 정보 리스트 반환
	/// </summary>
	/// <param name="rcode">반환 코드</param>
	/// <param name="userDefaultInfoList">캐릭터 정보(슬롯)리스트</param>	
	public void On_UserCharInfo(int rcode, List<UserDefault> userDefaultInfoList)
	{
		// Only the first entry of the returned list is selected; an empty list logs, and a
		// non-zero rcode shows an error popup with the code.
		if (rcode == 0)
		{
			if (userDefaultInfoList.Count > 0)
			{
				TELSAVAN.Log("call - On_UserCharInfo");

				// NewUser 로 캐릭터를 처음 만들었으면...
				// 바로 캐릭터 선택으로 넘어 간다
				ClientNet.webServer.REQ_UserCharSelect(userDefaultInfoList[0].CharId, On_UserCharSelect);
			}
			else
			{
				TELSAVAN.Log("char info not list!!!");
			}
		}
		else
		{
			popMsgBox.Pop(LocalizeManager.Translate("서버연결 에러({0})!\n캐릭터 정보요청 실패!", rcode), "MT_OK", null, null, null);	
		}
	}

	/// <summary>
	/// Parses the raw farm_info response, stores the farm data and picks the target scene. A new
	/// user then gets a plain fade, while others load the scene additively with a fade; either way
	/// On_LoadToFade runs next.
	/// </summary>
	private void ResFarmInfo(string strData)
	{
		JSONObject json = new JSONObject(strData, -2, false, false);

		int rcode = (int)json["rcode"].n;
		if (rcode == 0)
		{
			JSONObject data = json["data"];
			FarmData.SetUserFarmData(data);
			
			ToScene = "Lobby";
			if (TutorialManager.ms_State == TutorialState.FristStart)
			{					
				ToScene = "Tutorial";
			}
			
			if (UserAccount.NewUser == true)
			{
				AutoFade.StartFade(Color.black, On_LoadToFade);
			}
			else
			{
				AutoFade.LoadLevelAdditive(ToScene, Color.black, On_LoadToFade);
			}
		}
		else
		{
			popMsgBox.Pop(LocalizeManager.Translate("서버연결 에러({0})!\n농장 정보 획득에 실패했습니다.", rcode), "MT_OK", null, null, null);	
		}
	}
	
	/// <summary>
	/// 캐릭터 정보 슬롯 1개 획득(선택), NewUser는 이곳으로 온다.
	/// </summary>
	/// <param name="rcode">반환 코드</param>
	/// <param name="data">캐릭터 정보 1개</param>
	void On_UserCharSelect(int rcode, JSONObject data)
	{
		// On success, char_info builds userDefault and char_data is applied to it, and the
		// farm_info request is then posted with that character id.
		if(rcode == 0)
		{
			TELSAVAN.Log("call - On_UserCharSelect");
			
			JSONObject charInfo = data["char_info"];
			userDefault = PlayerHeros.JsonToCharInfo(charInfo);
			
			JSONObject charData = data["char_data"];
			PlayerHeros.JsonToCharData(charData, userDefault);

			TELSAVAN.Log("-- 로비(마을)로 이동");
			TELSAVAN.Log("USN: " + UserAccount.USN);

			Dictionary<string, object> postParams = new Dictionary<string, object>();
			postParams.Add("char_id", userDefault.CharId);
			ClientNet.webServer.PostRqeust("/farm_info", postParams, ResFarmInfo, true, 3f);
		}
		else
		{
			popMsgBox.Pop(LocalizeManager.Translate("서버연결 에러({0})!\n캐릭터 선택에 실패했습니다.", rcode), "MT_OK", null, null, null);
		}
	}

	void On_LoadToFade()
	{
		// Creates the player from the selected character and hides it; only a new user loads
		// ToScene here, because the other path in ResFarmInfo already loads it additively.
		PlayerHeros.CreatePlayer(userDefault);
		PlayerHeros.Player.SetActive (false);

		// 새로생성인경우 바로 로딩을 걸다
		if (UserAccount.NewUser == true)
		{
			Application.LoadLevel(ToScene);
		}
	}
	#endregion
}
