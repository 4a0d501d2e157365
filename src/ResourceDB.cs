/*
 * Runs the startup patch for a Unity client, then serves assets out of the downloaded bundles.
 * PrepareURL must run first: it asks the connect server for the game web server, fetches the
 * bundle and client data numbers plus the patch URL, and reads the bundle control file that maps
 * asset names to bundles. Download then loads the data tables, from a stored file when its version
 * matches or else from the patch server, and downloads or cache-loads each listed bundle. Static
 * progress fields are there for a loading screen to poll, and wwwError is the shared flag each
 * step sets on failure. Once IsLoadedAssets is true, the static getters resolve names through
 * assetsToBundle and the bundle manager.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

//리소스를 관리 하는 클래스
public class ResourceDB : MonoSingleton<ResourceDB>
{
	//패치불러올때 현재 받은값
	static float _curValue = 0;
	//패치 목표 용량
	public static float maxValue = 1;

	//로딩 메세지
	public static string LoadingMsg = string.Empty;
	//받은 용량/전체용량(페트 경로)
	public static string LoadingPrgsPage
	{
		// Shows the raw counters with no clamping, e.g. "3 / 10" after three of ten bundles in the
		// current phase are done.
		get { return _curValue + " / " + maxValue; }
	}

	//로딩 결과
	public static float LoadingPrgs
	{
		// Finished share of the current phase, clamped to 0..1; with _curValue 3 and maxValue 10
		// it gives 0.3. maxValue starts at 1, so the value reads 0 before DownloadAsset sets real
		// counts.
		get { return Mathf.Clamp01(_curValue / maxValue); }
	}
	/// <summary>
	/// Progress of the single bundle request in flight, copied from the WWW object each frame and
	/// set back to 0 after each bundle and when the whole run ends.
	/// </summary>
	public static float DataPrgs = 0;

	//해당 번들 다운  여부;
	private bool bGetBundleNumber = false;

	/// <summary>
	/// Shared failure flag: empty means no step of the current chain has failed. Steps write the
	/// error text here and the calling coroutine checks it after yielding, so it is cleared at the
	/// start of each chain.
	/// </summary>
	static string wwwError = string.Empty;

	//번들 정보
	private static Dictionary<string, string> assetsToBundle = new Dictionary<string, string>();

	/// <summary>
	/// Assigned from AssetBundleManager.instance only inside DownloadAsset; the getters reach it
	/// only after IsPreparedAssets has confirmed that loading finished.
	/// </summary>
	private static AssetBundleManager assetBundleManager;
	
	//패치 파일을 받았는가
	public static bool IsLoadedAssets = false;
	//로컬과 웹서버 데이터를 다운받아 판단
	private int nClient_Game_Data_Number = 0;

	//retry
	int retry_count = 0;
	/// <summary>
	/// Counts network-lost popups; once NetworkNotReachable has run more than three times, its
	/// popup only offers quitting.
	/// </summary>
	int popCount =0;
	/// <summary>
	/// Raw control-file JSON as fetched. DownloadAsset stores it under "v_file" after the bundle
	/// loops, so the next launch can compare per-bundle versions, and then clears it.
	/// </summary>
	public string bundleStr = string.Empty;

	//다운로드 중복을 피한다.
	static bool startDowndLoad = false;

	public static string prologue_movie = "prologue_obt.mp4";

	//로컬에서 에셋번들 받기 테스트용
	public static bool _localAssetLoad = false;
	//압축 여부
	public static bool _isLzf = true;
	//json data 저장경로
	public static string localJsonData = Application.persistentDataPath +"/";

	private static Dictionary<string, string> localprefab = null;
	private static Dictionary<string, GameObject> localprefabAsset = null;



#region Game Common Assets

	/// <summary>
	/// Set only at the end of On_LoadDataCompletedCo. ReadGameContentsData polls it, and it also
	/// makes a later call skip parsing the tables again.
	/// </summary>
	private bool IsLoadedGameData = false;

	/// <summary>
	/// Points the NGUI utility's texture lookup and unload delegates at this class before
	/// base.Awake, so UI code resolves textures through the downloaded bundles.
	/// </summary>
	protected override void Awake()
	{
		//TELSAVAN_NGUI method 연결
		TELSAVAN_NGUI_Utill.GetTextureData = GetTextureData;
		TELSAVAN_NGUI_Utill.UnloadAsset = Resources.UnloadAsset;
		
		
		base.Awake();
		
		IsLoadedGameData = false;
		TELSAVAN.Log("Created ResourceDB!!");
	}


	/// <summary>
	/// 에셋을 다운로드 받는다
	/// </summary>
	public static void TestDownload()
	{
		// Resolves the server URLs first, then calls Download without the login flag, so the
		// non-Wi-Fi prompt cannot appear on this path.
		PrepareURL((bool b)=>
		           {
			Download();
		});
	}

	/// <summary>
	/// Needs PrepareURL to have set the patch URL and bundle controls. It returns at once if assets
	/// are loaded or a run is active; startDowndLoad blocks duplicate runs and InitAssetAndDownload
	/// clears it when it ends.
	/// </summary>
	public static void Download(bool isLogin = false)
	{
		if(IsLoadedAssets || startDowndLoad)
			return;
		
		if(!_localAssetLoad )
		{
			// Defaults to -1 when nothing was stored. Only the UC channel, on a login call, and
			// without a local area connection gets the confirmation popup.
			int _is3G = ExtendPlayerPrefs.GetInt("FirstDownLoad",-1);

			//-1일때는 오류 -> 1 wifi접속 -> 0
			if(_is3G == -1  && GameSetting.apkChannelType ==CnChannelType.Channel_UC && isLogin && Application.internetReachability!=NetworkReachability.ReachableViaLocalAreaNetwork)
			{

                // The download now waits for the user; On3GOk sets the guard flag and starts the
                // same coroutine.
                popMsgBox.Pop(LocalizeManager.Translate("비 와이파이상태로 다운로드 받으하시겠습니다?"), "MT_OK", ResourceDB.instance.On3GOk, null );
				return;
			}
		}


		startDowndLoad = true;
		instance.StartCoroutine(instance.InitAssetAndDownload());
	}
	
	/// <summary>
	/// OK callback of the non-Wi-Fi popup; repeats the start sequence at the end of Download.
	/// </summary>
	void On3GOk(object obj)
	{
		startDowndLoad = true;
		instance.StartCoroutine(instance.InitAssetAndDownload());
	}
	
	void On3GCancel(object obj)
	{
		Application.Quit();
	}


	/// <summary>
	/// 게임 데이타 다운 없이 해당 필요한 url만 가지고 온다.
	/// </summary>
	/// <param name="onEnd">콜백 다운여부</param>
	public static void PrepareURL(Action<bool> onEnd)
	{
		// On failure it shows a retry/quit popup, and retry calls PrepareURL again with the same
		// callback. So onEnd is only ever invoked with true. The error text is appended only when
		// logging is enabled.
		instance.StartCoroutine(instance.PrepareDownload(isSucc =>
		        {					
						if(!isSucc)
						{

							string delivery = LocalizeManager.Translate("웹서버에 접속할 수 없습니다.\n");
							
							if(TELSAVAN.isLog())
							{
								delivery += "gamedata error : "+wwwError;
							}
						
							popMsgBox box = popMsgBox.Pop(delivery,popMsgBox.MT_OK_CANCEL,(o)=>{
								PrepareURL(onEnd);								
							},(o)=>{ UI_Utill.ApplicationQuit();},null);
							
							box.SetOkButtonLabel(LocalizeManager.Translate("재시도"));
							box.SetCancelButtonLabel(LocalizeManager.Translate("종료"));

						}
						else
						{
							onEnd(true);
						}
		}));
	}

	/// <summary>
	/// Runs the pre-download steps in a fixed order, because each one needs the previous one's
	/// result: wait for connectivity, resolve the web server, fetch version numbers and the patch
	/// URL, then read the bundle control file from that URL.
	/// </summary>
	IEnumerator PrepareDownload(Action<bool> onEnd)
	{
		//인터넷 연결되지 않은 상황에서의 도메인 접속
		bool isWaitConnect = false;
		// When the device is offline on entry, it shows a waiting indicator and polls every frame
		// until reachability returns, then hides the notice.
		if(!ClientNet.IsInternetReachability )
		{
			isWaitConnect = true;
			
			WaitPrgs.show(true);
			popSmallNotice.Pop(LocalizeManager.Translate("연결을 기다리고 있습니다."), 10000);
			yield return null;
		}
		
		if(isWaitConnect)
		{
			while(!ClientNet.IsInternetReachability)
				yield return null;
			
			popSmallNotice.Hide();
			WaitPrgs.hide();
		}
		
		// Cleared so the checks below only see errors from this run.
		wwwError = string.Empty;
		
		yield return StartCoroutine(GetBaseWebUrl());
		if(wwwError!=string.Empty)
		{
			onEnd(false);
			yield break;
		}
		
		//---------- 번들 정보를 구한다.
		yield return StartCoroutine(GetAssetBundleVersion());
		TELSAVAN.Log("Complete GetAssetBundleVersion");
		
		//---------- 번들 데이타(번들목록, 게임데이타)를 가져오기 위해 번들 컨트롤 사항을 읽어둔다.
		yield return StartCoroutine(ReadBundleControlsData());
		TELSAVAN.Log("Complete ReadBundleControlsData");
		
		// A failure here shows the network popup, whose retry goes through On_Retry, and also
		// reports false to PrepareURL.
		if(wwwError!=string.Empty)
		{
			
			TELSAVAN.LogError(wwwError);
			StartCoroutine(NetworkNotReachable());
			onEnd(false);
			
			yield break;
		}
		else
		{
			onEnd(true);
		}
	}
		
	
	
	/// <summary>
	/// Second phase, started by Download: it parses the data tables and then loads the bundles. The
	/// guard flag is cleared and IsLoadedAssets set whatever the result, so a failed run can be
	/// started again from the retry popup.
	/// </summary>
	IEnumerator InitAssetAndDownload()
	{
		wwwError = string.Empty;

				//---------- write and load game contents data
				yield return StartCoroutine(ReadGameContentsData());
				TELSAVAN.Log("Complete ReadGameContentsData");

				//--------- download asset data

				yield return StartCoroutine(DownloadAsset());

				TELSAVAN.Log("Complete DownloadAsset");
		
		LoadingMsg = string.Empty;
		DataPrgs = 0;
		// True only when nothing in this run left an error. One failed bundle in DownloadAsset
		// keeps its error here, since later successes do not clear it.
		IsLoadedAssets = wwwError == string.Empty;		
		startDowndLoad = false;
				
				if(wwwError != string.Empty)
				{
					TELSAVAN.LogError(wwwError);			
					StartCoroutine(NetworkNotReachable());
					yield break;
				}	
		
	}


	//--------------- web download ----------------
	void OnGetBundleNumber(string Data)
	{
		// Callback of the version-list request. From the "data" object it takes the bundle number,
		// the client data number that ReadGameContentsData compares with the stored version, and
		// the patch URL used for the control file, bundles and data files. Setting
		// bGetBundleNumber releases WaitBundleNumber.
		JSONObject j = new JSONObject(Data, -2, false,false);
		j = j["data"];
		
		TELSAVAN.Log(Data);
		AssetBundleManager.BundleNumber  = (int)j["BundleNumber"].n;
		nClient_Game_Data_Number = (int)j["ClientNumber"].n;
		WebServer.PatchURL = j["PatchURL"].str;
		EventManager.dispatchEvent("getPatchUrl");
		// The banned APK list is optional and is copied only when the field exists.
		if(j["BannedApkList"] != null)
		{
			ServerValueListData.bannedApkList = j["BannedApkList"].str;

		}
		ServerValueListData.Load(j);
		bGetBundleNumber = true;

		// Event images load in their own coroutine, which nothing waits on, so startup carries on
		// meanwhile.
		if(ServerValueListData.EventLink.Count>0)
			StartCoroutine(DownloadUrlImages());
	}
	
	void OnGoMarket(object obj)
	{
		Application.OpenURL(ServerValueListData.PlayStoreLink);
	}
		
	/// <summary>
	/// Posts client, build and OS to the connect URL's select_server endpoint and replaces
	/// GameSetting.ConnectWebURL with the returned server. Only a transport error or rcode 106 sets
	/// wwwError for the caller. Code 106 marks "low_version" and offers the store link; other codes
	/// only show a popup.
	/// </summary>
	private IEnumerator GetBaseWebUrl()
	{
		
		if(Application.platform == RuntimePlatform.Android)
		{
			UserAccount.Platform = "ANDROID";
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			UserAccount.Platform = "IOS";
		}
		else
		{
			UserAccount.Platform = "PC";
		}
		
		string response = null;

		popMsgBox pop = null;

		WWWForm form = new WWWForm();
		form.AddField("client", "FantasyHero");
		form.AddField("version", GameSetting.ApkBuildDate);
		form.AddField("build", GameSetting.ApkBuildNumber);
		form.AddField("os", UserAccount.Platform);
		
		WWW www = new WWW(GameSetting.ConnectWebURL+"/select_server", form);
		TELSAVAN.Log("send select server : " + GameSetting.ConnectWebURL);

		//5.0 이후 마시멜로대응. 인터넷 끊김 상황에서는 반응이 없기 때문에 장시간 실행된다.
		float fTime = 0;
		// Polls every half second and counts 0.5 per poll, so after twenty polls (10) a quit-only
		// popup appears once, because pop is then non-null. Polling goes on in case the request
		// still finishes, and the popup is closed if it succeeds.
		while (!www.isDone)
		{
			fTime += 0.5f;
			if(fTime >=10f && pop == null)
			{
								
				TELSAVAN.Log("web server connect timeout : " + GameSetting.ConnectWebURL);
				pop = popMsgBox.Pop(LocalizeManager.Translate("웹서버에 접속할 수 없습니다.\n"), popMsgBox.MT_OK,
				(o)=>{	
					UI_Utill.ApplicationQuit();
					},null,null);
				
			}
			
			yield return new WaitForSeconds(0.5f);
			
		}


		if(!string.IsNullOrEmpty(www.error))
		{
			TELSAVAN.LogError(www.error+ " : "+www.url);
			wwwError = www.error;
			yield break;
		}
		

		if(pop!=null)
		{
			pop.Close();
		}
		
		response = www.text;
		
		// The request is already done, so this yield only waits a frame; the response text was
		// read before it.
		yield return www;	
		//----------------------
		
		if(www.isDone)
		{
			if(!string.IsNullOrEmpty(www.error))
			{
				TELSAVAN.LogError(www.error+ " : "+www.url);
				wwwError = www.error;
				yield break;
			}
			
			JSONObject json = new JSONObject(response, -2, false,false);
			TELSAVAN.Log(json);
			
			// On rcode 0 with a data field, the new URL is also pushed into the live web server
			// object if one exists.
			if(json.HasField("rcode"))
			{
				int rCode = (int)json["rcode"].n;
				
				if(rCode == 0)
				{
					if(json.HasField("data"))
					{
						json = json["data"];
						GameSetting.ConnectWebURL = json["server"].str;
								
								TELSAVAN.LogWarning(GameSetting.ConnectWebURL);
								
						if(ClientNet.webServer != null)
						{
							ClientNet.webServer.baseURL = GameSetting.ConnectWebURL;
						}
					}
					else
					{
						popMsgBox.Pop(LocalizeManager.Translate("resolve_server"), "MT_OK");			
					}
				}
				else if(rCode == 106)
				{
					wwwError = "low_version";
					
					popMsgBox.Pop(LocalizeManager.Translate("low_verion"), "MT_OK", OnGoMarket);
				}
				else if(json.HasField("message"))
				{
					popMsgBox.Pop( json["message"].str, "MT_OK");
				}
				else
				{
					popMsgBox.Pop(LocalizeManager.Translate("resolve_server"), "MT_OK");			
				}
			}			
		}	
	}

	/// <summary>
	/// Walks the event links in order and downloads their images one at a time. An entry whose
	/// stored "EventPageWindow{i}" date equals today is marked bSkip and gets no download, because
	/// the user hid it for the day.
	/// </summary>
	IEnumerator DownloadUrlImages()
	{
		for(int i = 0 ; i < ServerValueListData.EventLink.Count ; ++i)
		{
			string saved = ExtendPlayerPrefs.GetString(string.Format("EventPageWindow{0}", i), string.Empty);
			if(!string.IsNullOrEmpty(saved))
			{
				// DateTime.Parse throws on text that is not a date, which would end this
				// coroutine.
				DateTime savedDate = DateTime.Parse(saved);

				if(savedDate == DateTime.Today)
				{
					// 오늘 하루는 안보기로 했으니 현재 오픈할것들에서 빼버린다.
					ServerValueListData.EventLink[i].bSkip=true;
					continue;
				}
			}

			yield return StartCoroutine(DownloadUrlImage(i));
		}
	}

	/// <summary>
	/// Downloads one event image and stores the resulting texture on that entry once the request is
	/// done.
	/// </summary>
	IEnumerator DownloadUrlImage(int index)
	{
		ServerValueListData.EventLinkData aData = ServerValueListData.EventLink[index];

		using (WWW www = new WWW(aData.image_url))
		{
			yield return www; 
			if(www.isDone) aData.texture = www.texture;
			www.Dispose();	
		}
	}

	/// <summary>
	/// Waits a frame at a time until OnGetBundleNumber has run; if that callback never comes, this
	/// wait does not end.
	/// </summary>
	IEnumerator WaitBundleNumber()
	{
		while(!bGetBundleNumber) yield return null;
	}

	/// <summary>
	/// Posts fixed client and platform values to get_version_list and waits until OnGetBundleNumber
	/// flags completion.
	/// </summary>
	IEnumerator GetAssetBundleVersion()
	{
		Dictionary<string, object> postArgs = new Dictionary<string, object>();
		postArgs.Add("client", "FantasyHero");
		postArgs.Add("os", "ANDROID");
		postArgs.Add("service_platform", "GOOGLE");
		
		ClientNet.webServer.PostRqeust("/get_version_list", postArgs, OnGetBundleNumber);
		yield return StartCoroutine(WaitBundleNumber());
	}
	
	/// <summary>
	/// Shown half a second after a network failure. It resets retry_count and counts popups; from
	/// the fourth call on it offers only quitting, otherwise OK runs On_Retry.
	/// </summary>
	public IEnumerator NetworkNotReachable()
	{
		yield return new WaitForSeconds(0.5f);
		retry_count = 0;
		popCount++;
		if(popCount>3)
		{
			popMsgBox.Pop(LocalizeManager.Translate("resolve_server"), popMsgBox.MT_OK, (o) => Application.Quit());	
		}
		else
		{
			var box = popMsgBox.Pop(LocalizeManager.Translate("네트워크 연결끊김 다시시도"), popMsgBox.MT_OK, On_Retry, null);	
			box.SetOkButtonLabel(LocalizeManager.Translate("재시도"));
			
		}
	}

	//---------- web download retry --------------
	void OnQuit(object data)
	{
		Application.Quit();
	}
	
	/// <summary>
	/// If the network is reachable, it resets the count and calls Download again. That restarts
	/// only InitAssetAndDownload, not the URL or control-file steps. Otherwise the network popup is
	/// shown again.
	/// </summary>
	void On_Retry(object data)
	{
		retry_count++;
		if(retry_count >= 3)
		{
			popMsgBox.Pop(LocalizeManager.Translate("cannotconnect"), popMsgBox.MT_OK, OnQuit);
		}
		else
		{
			if(ClientNet.IsInternetReachability)
			{
				retry_count = 0;
				Download();
			}
			else
			{
				StartCoroutine(NetworkNotReachable());
			}
			
		}
	}
#endregion



#region LOCAL ASSET FUNCTIONS

	/// <summary>
	/// Gate for every asset getter. It returns false with a warning if loading has not finished, if
	/// the name is null or empty, or if the name is not in the map built from the control file.
	/// Keys have no extension, because MakeAssetContentsList cuts each name at the first dot.
	/// </summary>
	public static bool IsPreparedAssets(string assetName)
	{
		if(!IsLoadedAssets)
		{
			TELSAVAN.LogWarning("Assets Was not prepared!!! = " + assetName);
			return false;
		}
		
		if(string.IsNullOrEmpty(assetName))
		{
			TELSAVAN.LogWarning("prefab name is null or empty = "+ assetName);
			return false;
		}
		
		if(!assetsToBundle.ContainsKey(assetName))
		{
			TELSAVAN.LogWarning("failed, does not exist Prefab : " + assetName);
			return false;
		}
		
		return true;
	}
	
	public static TextAsset GetTextData(string assetName)
	{
		if(!IsPreparedAssets(assetName))
			return null;
					
		return (TextAsset)assetBundleManager.GetAssetData(assetName, assetsToBundle[assetName], typeof(TextAsset));
	}
	
	public static AudioClip GetAudioData(string assetName)
	{
		if(!IsPreparedAssets(assetName))
			return null;

		return (AudioClip)assetBundleManager.GetAssetData(assetName, assetsToBundle[assetName], typeof(AudioClip));
	}
	
	public static Texture2D GetTextureData(string assetName)
	{

		if(!IsPreparedAssets(assetName))
			return null;
		
		return (Texture2D)assetBundleManager.GetAssetData(assetName, assetsToBundle[assetName], typeof(Texture2D));
	}

	/// <summary>
	/// Same lookup as GetTextureData, but it writes to the ref argument and sets it to null when
	/// the name is not ready.
	/// </summary>
	public static void GetTextureDataRef(string assetName, ref Texture2D txtr)
	{

		if(!IsPreparedAssets(assetName))
		{
			txtr = null;
			return;
		}
		
		txtr = (Texture2D)assetBundleManager.GetAssetData(assetName, assetsToBundle[assetName], typeof(Texture2D));
	}

	/// <summary>
	/// Returns the bundle's prefab object itself, not a copy; GetInstance produces a scene object.
	/// </summary>
	public static GameObject GetPrefab(string prefabName)
	{

		

		if(!IsPreparedAssets(prefabName))
			return null;
		
		return assetBundleManager.GetPrefabInBundle(prefabName, assetsToBundle[prefabName]);
	}
	
	
	/// <summary>
	/// 스폰되어있지 않은 인스턴스이다.
	/// </summary>
	/// <param name="prefabName">Prefab name.</param>
	public static GameObject GetInstance(string prefabName)
	{	
		
		return CreateInstance(prefabName);
	}
	
	public static GameObject GetInstance(string prefabName, Vector3 pos, Quaternion rot)
	{
		GameObject instance = CreateInstance(prefabName);
		if(instance!=null)
		{
			instance.transform.position = pos;
			instance.transform.rotation = rot;		
		}
		
		return instance;		
	}
	
	/// <summary>
	/// Clones the prefab at the prefab's own position and rotation and strips "(Clone)", so the
	/// instance name matches the asset key. It logs and returns null when the prefab is missing.
	/// </summary>
	private static GameObject CreateInstance(string prefabName)
	{
		GameObject prefab = GetPrefab(prefabName);
	
		if(prefab!=null)
		{
			prefab= (GameObject)GameObject.Instantiate(prefab, prefab.transform.position, prefab.transform.rotation);
			prefab.name = prefab.name.Replace("(Clone)" ,string.Empty);
		}
		else
		{
			TELSAVAN.LogError("can't instantiate : " + prefabName);
		}
		
		return prefab;
	}
	
	
	/// <summary>
	/// Game Scene 시작할때 호출
	/// </summary>
	public static void UnloadAudioData()
	{
		// Releases the bundle named "sounds.unity3d" through the manager.
		assetBundleManager.UnloadBundleData("sounds.unity3d");
	}
	
	
	/// <summary>
	/// Gives each material under Resources/UIAtlas that has no main texture the bundle texture with
	/// the same name. Materials using the NGUI shader named below also get their shader looked up
	/// by name, plus an optional "&lt;name&gt;_mask" texture as _AlphaTex. Materials that already
	/// have a texture are left unchanged.
	/// </summary>
	public static bool LinkUIAtlasTextures()
	{
		TELSAVAN.Log("LinkUIAtlasTextures ");
		
		Material[] materials = Resources.LoadAll<Material>("UIAtlas");
		
		if(materials!=null)
		{
			for(int i=0;i<materials.Length;i++)
			{
			
				// masking 추가
				if(materials[i].mainTexture == null)
				{
					Texture2D txtr =  GetTextureData(materials[i].name);
			
					if(txtr!=null)
					{
						materials[i].mainTexture = txtr;
	
						// Only this shader gets the mask texture; other materials receive just the
						// main texture.
						if(materials[i].shader.name == "TELSAVANShader/NGUI")
						{
							Debug.Log("    @material attach mask = " + materials[i].name);
							materials[i].shader = Shader.Find(materials[i].shader.name);

							txtr =  GetTextureData(materials[i].name+"_mask");
							if(txtr)
							{
								materials[i].SetTexture("_AlphaTex", txtr);
							}
						}

						TELSAVAN.Log("Link Atlas : " + materials[i].name);
					}
					else
					{
						TELSAVAN.LogError("can`t find texture : " + materials[i].name);
					}				
				}
				else
				{
					TELSAVAN.Log("    @material pass = " + materials[i].name);
					
				}			
			}
			
			// Runs after every material has been processed, so no material is unloaded while the
			// loop still needs it.
			for(int i=0;i<materials.Length;i++)
				Resources.UnloadAsset(materials[i]);
			
			return true;
		}
		else
		{
			TELSAVAN.LogError("materials or textures is null!!!");
			return false;
		}
	}
	
	
	/// <summary>
	/// Per-panel variant: for each UIPanel under uiRoot, every draw call whose dynamic material has
	/// no main texture gets the bundle texture named after that material. The panel is then marked
	/// dirty so it rebuilds. Unlike the other overload, it sets no mask texture.
	/// </summary>
	public static bool LinkUIAtlasTextures(GameObject uiRoot)
	{
		if(uiRoot == null)
		{
			TELSAVAN.LogError("uiRoot is null");
			return false;
		}
		
		TELSAVAN.Log("LinkUIAtlasTextures ");
	
		UIPanel[] uiPanels = uiRoot.GetComponentsInChildren<UIPanel>();
		
		TELSAVAN.LogWarning("uiPanels = " + uiPanels.Length);
		
		for(int i = 0; i < uiPanels.Length; i++)
		{
			List<UIDrawCall> dcs = uiPanels[i].drawCalls;
			for(int n = 0; n < dcs.Count; n++)
			{
				UIDrawCall dc	= dcs[n];
				if(dc != null)
				{
					
					if(dc.dynamicMaterial.mainTexture == null)
					{
						
						TELSAVAN.Log("    @material attach = " + dc.baseMaterial.name + " - " + dc.dynamicMaterial.name);
						
						Texture2D txtr =  GetTextureData(dc.dynamicMaterial.name);
						if(txtr!=null)
						{
							dc.dynamicMaterial.SetTexture("_MainTex", txtr);
						}
					}
					else
					{
						TELSAVAN.Log("    @material pass = " + dc.dynamicMaterial.name);
						
					}
				}
				else
				{
					TELSAVAN.Log("    @drawCall is null!!!");
				}
		
			}
			uiPanels[i].SetDirty();
		}
	
		return true;
	}

	#endregion


	/// <summary>
	/// 게임 컨텐츠 데이타를 읽는다.
	/// </summary>
	/// <returns>The game contents data.</returns>
	IEnumerator ReadGameContentsData()
	{
		// Skips parsing when the tables are already loaded this session, e.g. on a retried
		// Download.
		if(IsLoadedGameData)
			yield break;

		int jsonDataVersion = ExtendPlayerPrefs.GetInt("JsonDataVersion", 0);
		// Matches only when an earlier run saved the data file for the server's current client
		// number. For example, stored 0 on a first install against a server value of 12 means a
		// download.
		if(jsonDataVersion != nClient_Game_Data_Number)
		{

			// Both branches end in On_LoadDataCompleted. The loop below waits for
			// IsLoadedGameData, which is set only after every table is parsed, so a failed
			// download keeps it waiting until a retry succeeds.
			StartCoroutine(DownloadAndSaveJsonData(On_LoadDataCompleted));

			LoadingMsg = LocalizeManager.Translate("서버에서 게임데이타를 받고 있습니다.");
		}
		else
		{
			LoadingMsg = LocalizeManager.Translate("게임데이타를 불러오고 있습니다.");

			StartCoroutine(LoadLocalJsonData(On_LoadDataCompleted));
		}

		//로컬 데이타가 존재할경우 저장된 json파일 읽어서 시행
		//존재하지 않을경우 게임 데이타를 다운받아 파싱한다.
		while(true)
		{
			if(IsLoadedGameData)
				break;

			yield return null;
		}

	}

	void On_LoadDataCompleted(string jsonData)
	{
		StartCoroutine(On_LoadDataCompletedCo(jsonData));
	}

	/// <summary>
	/// Wraps one field of a JSONObject into a one-key JSON string for a loader; it logs and returns
	/// null when the field is missing.
	/// </summary>
	string GetJsonData(string type, JSONObject data)
	{

		if(!data.HasField(type))
		{
			TELSAVAN.LogError("has no field  = " + type);

			return null;
		}
		string jsonData = "{"  + type  + ":" + data[type].ToString() + "}";

		return jsonData;
	}

	/// <summary>
	/// The table loads below pass JsonData, so they use this overload. It builds a new object
	/// holding only the named entry, so each loader gets { name: list }. It logs and returns null
	/// when the entry is absent, and the loader then receives that null.
	/// </summary>
	JsonData GetJsonData(string name,JsonData aRoot)
	{
		if(!aRoot.ContainsKey(name)) {
			TELSAVAN.LogError(name+" : game data not exist");
			return null;
		}

		JsonData aData = new JsonData();

		aData[name] = aRoot[name] as JsonData;

		return aData;
	}

	IEnumerator On_LoadDataCompletedCo(string jsonData)
	{
		// Parses the whole file once and keeps its "data" object; every table key is looked up
		// there.
		JsonData json = JSON.Parse(jsonData) as JsonData;

		JsonData data = json["data"] as JsonData;

		TELSAVAN.Log("LOAD TABLE--------------------");
		//캐릭터 리스 수치
		//캐릭터 클래스 수치
		//캐릭터 속성 수치
		//레벨별 경험치 수치
		//무기
		//방어구
		//악세사리
		//조각 아이템

		HeroStatData.Load(GetJsonData("HeroStatInfoList", data));
		ClassStatData.Load(GetJsonData("ClassStatInfoList", data));
		AttrClassData.Load(GetJsonData("AttrClassInfoList", data));
		LevelExpData.Load(GetJsonData("LevelExpInfoList", data));
		WeaponData.Load(GetJsonData("WeaponInfoList", data));
		ArmorData.Load(GetJsonData("ArmorInfoList", data));
		AccessoryData.Load(GetJsonData("AccessoryInfoList", data));
		MaterialData.Load(GetJsonData("MaterialInfoList", data));

		// The yields between groups spread the parsing over several frames.
		yield return null;
		
		//--------------------------------------
		//몬스터 아군
		//몬스터 적
		//액티브 스킬 데이터
		//액티브 스킬 레벨 데이터
		//패시브 스킬 데이터
		//패시브 스킬 레벨 데이터
		
		MonsterAllyData.Load(GetJsonData("MonsterAllyInfoList", data));
		MonsterEnemyData.Load(GetJsonData("MonsterEnemyInfoList", data));
		ActiveSkillData.Load(GetJsonData("ActiveSkillInfoList", data));
		ActiveSkillLvData.Load(GetJsonData("ActiveSkillLvInfoList", data));
		PassiveSkillData.Load(GetJsonData("PassiveSkillInfoList", data));
		PassiveSkillLvData.Load(GetJsonData("PassiveSkillLvInfoList", data));

		//리더 스킬 데이터
		//NPC 대화 데이터
		//NPC 대화를 일으키는 요인 
		//플레이어의 스테이지 진행과 지역 데이터
		//파밍 던전 정보 데이터

		LeaderSkillData.Load(GetJsonData("LeaderSkillInfoList", data));
		NPCTalkData.Load(GetJsonData("TalkInfoList", data));
		ChatActionData.Load(GetJsonData("ChatActionInfoList", data));
		WorldMapData.Load(GetJsonData("WorldMapInfoList", data));
		FarmData.Load(GetJsonData("FarmInfoList", data));


		yield return null;
		//--------------------------------------



		//퀘스트 정보 데이터
		//길드 레벨 데이터(경험치 포함)
		//길드 관련 버프
		//전투시 MOB 데이터
		//파밍 던전의 확장 정보 
		//파밍 던전 레벨 경험치 데이터
		//파밍 던전 스킬 데이터

		QuestData.Load(GetJsonData("QuestInfoList", data));
		GuildLevelInfoData.Load(GetJsonData("GuildLevelInfoList", data));
		GuildBuffInfoListData.Load(GetJsonData("GuildBuffInfoList", data));
		BuffInfoListData.Load(GetJsonData("BuffInfoList", data));
		// The farm extension tables are passed unwrapped, and a missing key reaches the loader as
		// null.
		FarmData.LoadExpansion(data["FarmExpansionInfoList"] as JsonData);
		FarmData.LoadFarmLevelData(data["FarmLevelExpInfoList"] as JsonData);
		FarmData.LoadFarmSkillData(data["FarmSkillInfoList"] as JsonData);

	//한정 무기 진화시 필요한 컨텐츠
		//아이템 업그레이드 데이터

		EvolveData.Load(GetJsonData("EvolveInfoList", data));
		ItemUpgradeData.Load(GetJsonData("ItemUpgradeInfoList", data));

		//팁 이미지 이름
		//출석 보상 정보

		GameTipData.Load(GetJsonData("TipInfoList", data));
		DailyRewardData.Load(GetJsonData("DailyRewardInfoList", data));

		yield return null;
		//-------------------------------------



		//캐릭터의 코스튬 정보
		//상점의 상품 정보
		//캐릭터/몬스터가 가질수 있는 상태이상 데이터
		//미로던전 타일 연결 데이터
		//네비게이션 미션 내용

		CostumeData.Load(GetJsonData("CostumeInfoList", data));
		ProductData.Load(GetJsonData("ProductInfoList", data));
		StateEffectData.Load(GetJsonData("StateEffectInfoList", data));
		LabyrinthMapData.Load(GetJsonData("LabyrinthMapInfoList", data));
		PecoMessageData.Load(GetJsonData("PecoMessageInfoList", data));

		//제조의 아이템
		//아레나의 등급별 보상

		ComposeItemData.Load(GetJsonData("ComposeItemInfoList", data));
		ComposeMonsterData.Load(GetJsonData("ComposeMonsterInfoList", data));
		ArenaRewardData.Load(GetJsonData("ArenaRewardInfoList", data));
		
		//로그인 4일차때 주는 선물(이벤트 수정시 수정)
		//3,7,14 스테이지 클리어시 주는 선물(이벤트 수정시 수정)

		LevelUpEventData.Load(GetJsonData("LevelUpEventInfoList", data));
		StageClearEventData.Load(GetJsonData("StageClearEventInfoList", data));

		yield return null;
		//------------------------------------
		
		//레벨 제한 정보
		//Vip 정보
		//Vip 시간 보상
        //길드전 
		//길드 가든전 
		//vip버프
		//VIP 출석 보상
		//headupIcon
		
		LevelLimitData.Load(GetJsonData("LevelLimitInfoList", data));
		VipInfoData.Load(GetJsonData("VipInfoList", data));
		TimeRewardData.Load(GetJsonData("TimeRewardInfoList", data));
		CrusadeData.Load(GetJsonData("CrusadeInfoList", data));
		GuildRaidInfoData.Load(GetJsonData("GuildRaidInfoList", data));
		GuildRaidRewardInfoData.Load(GetJsonData("GuildRaidRewardInfoList", data));
		VipBuffData.Load(GetJsonData("VipBuffInfoList", data));
		VipLoginExpRewardData.Load(GetJsonData("VipLoginExpRewardInfoList", data));

		// Read from local storage, not from the downloaded data file.
		HeadUpIconData.LoadFromLocal();
		yield return null;


		TELSAVAN.Log("LOADED DATA--------------------");

		// Releases the wait in ReadGameContentsData only after every table above is loaded; IAP
		// setup starts right after.
		IsLoadedGameData = true;
		PlatformServiceInst.InitIAP_Instance();

		yield return null;
	}

	/// <summary>
	/// Reads the control file from the APK's assets when _localAssetLoad is set, otherwise from the
	/// patch URL that OnGetBundleNumber set. It then rebuilds the asset-to-bundle map.
	/// </summary>
	IEnumerator ReadBundleControlsData()
	{
		TELSAVAN.Log("read bundle contents file!");

		string bundleControlsPath;
		
		if(_localAssetLoad)
			bundleControlsPath = "jar:file://" + Application.dataPath + "!/assets/" + "BundleControlFile.txt";
		else
			bundleControlsPath = WebServer.PatchURL + "BundleControlFile.txt";

		yield return StartCoroutine(ReadBundleControl(bundleControlsPath));
		
		MakeAssetContentsList();
	}
	
	IEnumerator ReadBundleControl(string url)
	{
		TELSAVAN.Log(url);
		
		string bundleControlsJson;
		
		// Addresses with a scheme go through WWW; a plain path is read from disk synchronously.
		if(url.Contains("://"))
		{
			using(WWW textWWW = new WWW(url))
			{
			
				yield return textWWW;
				
				if(textWWW.error != null)
				{ 
					textWWW.Dispose();
					
					// Stops every coroutine on this object, including PrepareDownload waiting
					// here. Its onEnd is then not called and MakeAssetContentsList is skipped, so
					// recovery goes only through the network popup.
					StopAllCoroutines();
					retry_count = 0;
					StartCoroutine(NetworkNotReachable());
					yield break;
				}
				
				bundleControlsJson = textWWW.text.Trim();
		
				textWWW.Dispose();
			}
	
		}
		else
		{
			bundleControlsJson = File.ReadAllText(url);
		}
		
		bundleStr = bundleControlsJson;
		
		// The parsed controls become the shared source of bundle names, versions, build number and
		// cache flags for DownloadAsset.
		AssetBundleManager.bundleControls = JSONSerializer.Deserialize<BundleControls>(bundleControlsJson);

		TELSAVAN.Log("ReadBundleControl = "+AssetBundleManager.bundleControls.build);

	}

	/// <summary>
	/// Builds assetsToBundle from each bundle's asset list, keyed by the text before the first dot,
	/// so "hero.prefab" and "hero.png" both become "hero". On a duplicate key the first bundle
	/// listed keeps it and the later one is only logged.
	/// </summary>
	void MakeAssetContentsList()
	{

		assetsToBundle.Clear();

		foreach(BundleContent aBundleContent in AssetBundleManager.bundleControls.bundleContents)
		{
			foreach(string aAssetName in aBundleContent.assetsInBundle)
			{
				string trimAssetName = aAssetName.Split('.')[0];
				
				if(!assetsToBundle.ContainsKey(trimAssetName))
				{
					assetsToBundle.Add(trimAssetName, aBundleContent.bundleName);
				}
				else
				{
					TELSAVAN.Log(assetsToBundle[trimAssetName]);
					TELSAVAN.Log("same key already exists : "+aBundleContent.bundleName + " = " + trimAssetName);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Sorts the bundles into ones to download and ones to load from the saved cache. Downloads run
	/// first, then cached loads, each phase restarting the progress counters. Finally the build and
	/// control file are recorded for the next launch.
	/// </summary>
	public IEnumerator DownloadAsset()
	{
		BundleControls bundleControls = AssetBundleManager.bundleControls;
		
		if(bundleControls == null)
		{
			TELSAVAN.Log("bundleControls is null!!!");
			
			yield break;
		}		
		
		TELSAVAN.Log("start download assetbundle!");
		
		assetBundleManager = AssetBundleManager.instance;
		
		long usedCacheSize = Caching.spaceOccupied;
		int build = ExtendPlayerPrefs.GetInt("BundleControlBuild", 0);
		
		// The cache is wiped only when the server sets resetControl or its build differs from the
		// stored one, and then only if it asks for cleanCache or the stored build is newer. For
		// example, stored 5 against server 4 cleans; stored 4 against 5 without cleanCache keeps
		// the cache.
		if(bundleControls.resetControl || build != bundleControls.build)
		{
			if(bundleControls.cleanCache)
			{
				usedCacheSize  = 0;
				Caching.CleanCache();
			}
			else if(build > bundleControls.build)
			{
				usedCacheSize = 0;
				Caching.CleanCache();
			}
		}
		TELSAVAN.Log("BundleControlBuild = " + build + " - " + bundleControls.build + "("+bundleControls.cleanCache+")");
		
		_curValue = 0; 		
		maxValue = AssetBundleManager.bundleControls.bundleContents.Count;
		LoadingMsg = LocalizeManager.Translate("패치 데이터를 확인중입니다....");

		// Waits for Unity's cache system to be ready before it is used below.
		while (!Caching.ready)
			yield return null;

		//로컬에 저장되어 있는 파일 목록을 가져옴
		string strSaved  = ExtendPlayerPrefs.GetString("v_file","{}");
		// A stored empty string is replaced with "{}" before deserializing, just like a missing
		// key.
		if(string.IsNullOrEmpty(strSaved))
			strSaved = "{}";
		BundleControls savedBundleControls = JSONSerializer.Deserialize<BundleControls>(strSaved);		
		//-------------------------------
		
		List<BundleContent> localLoadContents = new List<BundleContent>();
		List<BundleContent> downLoadContents = new List<BundleContent>();
		
		foreach(BundleContent bundleContent in bundleControls.bundleContents)
		{	

			//저장여부 			
			if(!_localAssetLoad)
			{
				
				// A bundle goes to the cached list only when the saved file lists it with the same
				// version; new bundles and changed versions download. In local asset mode every
				// bundle takes the download path.
				BundleContent saved = savedBundleControls.GetBundleContent(bundleContent.bundleName);
				
				//동일번들이름에 다른 버전이 존재하면 재로드
				if(saved != null && saved.version == bundleContent.version)
				{
					localLoadContents.Add(bundleContent);
					continue;
				}
			}

			downLoadContents.Add(bundleContent);

		}	

		int nDownloadCount = downLoadContents.Count;
		// Wipes the cache when something needs downloading and the occupied cache size reaches
		// this fixed byte threshold. usedCacheSize is already 0 if the cache was cleaned above.
		if(nDownloadCount > 0 && usedCacheSize >= 1193119744)
		{
			Caching.CleanCache();
		}
		maxValue = nDownloadCount;
		
		foreach(BundleContent bundleContent in downLoadContents)
		{

			if(_localAssetLoad)
			{
				LoadingMsg = LocalizeManager.Translate("Unpacking....")+"(" + _curValue +" / "+ (nDownloadCount) +" )";
			}
			else
			{
				LoadingMsg = LocalizeManager.Translate("서버로부터 리소스를 다운로드중입니다....")+"(" + _curValue +" / "+ (nDownloadCount) +" )";			
			}
			
				// A failed bundle is only logged, and the loop moves on. Its error stays in
				// wwwError for InitAssetAndDownload.
				yield return StartCoroutine(DownloadOrLoadAssetBundle(bundleContent.bundleName, bundleContent.version));
				
				if(wwwError!=string.Empty)
				{
					TELSAVAN.LogError(wwwError);
				}
			
		}


		//기존에 저장되어 있던 파일을 불러옴
		_curValue = 0; maxValue = localLoadContents.Count;		

		foreach(BundleContent bundleContent in localLoadContents)
		{
			LoadingMsg = LocalizeManager.Translate("데이타 로드중입니다....")+"(" + _curValue +" / "+ localLoadContents.Count +" )";			
			
				yield return StartCoroutine(DownloadOrLoadAssetBundle(bundleContent.bundleName, bundleContent.version));

				if(wwwError!=string.Empty)
				{
					TELSAVAN.LogError("Error : " + bundleContent.bundleName + " : " + bundleContent.version + " : " + wwwError);
				}
		}
		
		
		// Written after both loops whatever wwwError holds, so the next launch compares against
		// this control file.
		ExtendPlayerPrefs.SetInt("BundleControlBuild", bundleControls.build);
		ExtendPlayerPrefs.SetString("v_file", bundleStr);

		bundleStr = string.Empty;
		LoadingMsg = LocalizeManager.Translate("다운로드를 완료했습니다....");
		AnalyticsManager.Get().LogEvent("PatchFinish", false);
		
		TELSAVAN.Log("loaded bundles");
	}
	
	IEnumerator DownloadMovie(int nDownloadCount)
	{
		yield return null;
	}
	
	
	/// <summary>
	/// Uses Unity's cache keyed by url and version: an unchanged version loads from the cache,
	/// otherwise the bundle downloads. It updates DataPrgs every frame. On error it writes the
	/// error plus url to wwwError and returns without adding the bundle. On success it increments
	/// _curValue and hands the bundle to the manager under its name.
	/// </summary>
	IEnumerator DownloadOrLoadAssetBundle(string bundleName, int version)
	{
		string url;

		
		if(_localAssetLoad)
		{
			url = "jar:file://" + Application.dataPath + "!/assets/" + bundleName;
		}
		else
		{
			url = WebServer.PatchURL + bundleName;
		}
		TELSAVAN.Log(url + " : " + version);
			
		using (WWW bundleWWW = WWW.LoadFromCacheOrDownload(url, version))
		{
			while (true)
			{
				DataPrgs = bundleWWW.progress;
							
				if (bundleWWW.error != null)
				{
					wwwError = bundleWWW.error +url;
					yield break;
				}
				
				if (bundleWWW.isDone)
				{
					_curValue += 1;
					
					DataPrgs = 0;

					break;
				}
				
				yield return null;
			}

			TELSAVAN.Log("DOWNLOADED = " + bundleName);
			
			//번들을 다 받았으면 해당 번들을 에셋 번들에 추가한다.
			assetBundleManager.AddBundle(bundleName, bundleWWW.assetBundle);
			
			bundleWWW.Dispose();
		}
		
		yield return null;		
	}
	
	/// <summary>
	/// Builds both the local path and the patch URL from nClient_Game_Data_Number, with .lzf when
	/// _isLzf is set and .json otherwise; e.g. number 12 gives client_game_data_v12.lzf. After a
	/// successful download it decodes the text, saves it, removes the older file, records the
	/// version and calls the callback.
	/// </summary>
	IEnumerator DownloadAndSaveJsonData(Action<string> callback)
	{
		string urlLocal = string.Empty;
		string urlDownload = string.Empty;
		if(_isLzf)
		{
			urlLocal = string.Format("{0}client_game_data_v{1}.lzf", localJsonData, nClient_Game_Data_Number);
			urlDownload = string.Format("{0}client_game_data_v{1}.lzf", WebServer.PatchURL, nClient_Game_Data_Number);
		}
		else
		{
			urlLocal = string.Format("{0}client_game_data_v{1}.json", localJsonData, nClient_Game_Data_Number);
			urlDownload = string.Format("{0}client_game_data_v{1}.json", WebServer.PatchURL, nClient_Game_Data_Number);
		}
		
		TELSAVAN.Log(urlDownload + " : " + nClient_Game_Data_Number);
		
		WWW www = new WWW(urlDownload);

		float fTime = 0;
		while(!www.isDone)
		{
			fTime = Time.deltaTime;
			if(fTime>=5)
			{
				TELSAVAN.Log("webserver connect timeout : " + urlDownload)  ;


				popMsgBox box = popMsgBox.Pop(LocalizeManager.Translate("retry_connect"), popMsgBox.MT_OK_CANCEL, OnRetryDownloadOrLoadJsonData, OnQuit,null);
				box.SetOkButtonLabel(LocalizeManager.Translate("재시도"));
				box.SetCancelButtonLabel(LocalizeManager.Translate("종료"));

				www.Dispose();
				www = null;

				yield break;
			}

			yield return null;
		}

		// On error it only shows the retry popup and does not call the callback, so
		// ReadGameContentsData keeps waiting until a retried download succeeds.
		if(www.error != null)
		{
			TELSAVAN.Log("WWW Error: " + www.error + " url : " + urlDownload + " retry : " + retry_count);


			popMsgBox box = popMsgBox.Pop(LocalizeManager.Translate("retry_connect"), popMsgBox.MT_OK_CANCEL, OnRetryDownloadOrLoadJsonData, OnQuit,null);
			box.SetOkButtonLabel(LocalizeManager.Translate("재시도"));
			box.SetCancelButtonLabel(LocalizeManager.Translate("종료"));

		}
		else
		{
			if(callback!=null)
			{
				string jsonData = string.Empty;
				if(_isLzf)
				{
					// LZF mode: the response text is base64, decoded to bytes, decompressed with
					// CLZF2 and read as UTF-8 JSON.
					byte[] contents = System.Convert.FromBase64String(www.text);
					byte[] decodedText = CLZF2.Decompress(contents);
					jsonData = System.Text.Encoding.UTF8.GetString(decodedText);
				}
				else
				{
					jsonData = www.text;
				}
				
				// The raw response is stored, still encoded in LZF mode, and LoadLocalJsonData
				// decodes it again. The version is recorded only when the save succeeds, so a
				// failed save means the next launch downloads again.
				if(JsonDataStoreProcessor.SharedInstance.Save(www.text, urlLocal, true))
				{
					int jsonDataVersionOld = ExtendPlayerPrefs.GetInt("JsonDataVersion", 0);
					// The old file is removed only when a previous nonzero version was recorded
					// and differs; e.g. old 11 with new 12 deletes the v11 file.
					if(jsonDataVersionOld != 0 && jsonDataVersionOld != nClient_Game_Data_Number)
					{
						string urlLocalOld = string.Empty;
						if(_isLzf)
						{
							urlLocalOld = string.Format("{0}client_game_data_v{1}.lzf", localJsonData, jsonDataVersionOld);
						}
						else
						{
							urlLocalOld = string.Format("{0}client_game_data_v{1}.json", localJsonData, jsonDataVersionOld);
						}

						JsonDataStoreProcessor.SharedInstance.DeleteOldVersion(urlLocalOld);
					}	
					ExtendPlayerPrefs.SetInt("JsonDataVersion", nClient_Game_Data_Number);
				}

				callback(jsonData);
			}
		}
		
		www.Dispose();
		www = null;
		yield return null;
	}
	
	/// <summary>
	/// Loads the stored file for the current client number. An empty result falls back to
	/// downloading with the same completion handler.
	/// </summary>
	IEnumerator LoadLocalJsonData(Action<string> callback)
	{
		string urlLocal = string.Empty;
		if(_isLzf)
		{
			urlLocal = string.Format("{0}client_game_data_v{1}.lzf", localJsonData, nClient_Game_Data_Number);
		}
		else
		{
			urlLocal = string.Format("{0}client_game_data_v{1}.json", localJsonData, nClient_Game_Data_Number);
		}

		yield return null;

		string jsonData = JsonDataStoreProcessor.SharedInstance.Load(urlLocal, true);
		if(jsonData == string.Empty)
		{
			StartCoroutine(DownloadAndSaveJsonData(On_LoadDataCompleted));


			LoadingMsg = LocalizeManager.Translate("서버에서 게임데이타를 받고 있습니다.");
		}
		else
		{
			if(_isLzf)
			{
				byte[] contents = System.Convert.FromBase64String(jsonData);
				byte[] decodedText = CLZF2.Decompress(contents);
				jsonData = System.Text.Encoding.UTF8.GetString(decodedText);
			}
		
			callback(jsonData);
		}
	}
	
	void OnRetryDownloadOrLoadJsonData(object aData)
	{
		// Uses aData as the callback when it is an Action<string>, otherwise On_LoadDataCompleted,
		// so a retry from the popup still ends in table parsing.
		Action<string> callback = aData as Action<string> ?? new Action<string>(On_LoadDataCompleted);
		
		StartCoroutine(DownloadAndSaveJsonData(callback));
	}
}
