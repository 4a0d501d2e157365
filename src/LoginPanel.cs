/*
 * Drives the loading screen. It shows two progress bars fed from ResourceDB, then switches to a
 * touch-to-continue state that loads the scene name stored by NextSceneInfo.
 */
using UnityEngine;

public class LoginPanel : Panel {

	public UILabel			lbl_Msg;
	public UILabel			lbl_PrgsMsg;
	public UISlider			prgs_LoadingPrgs;
	public UISlider			prgs_DataPrgs;
	public UILabel			lbl_PrgsValue;
	public UILabel			_labelBuild;

	string nextToScene;
	public GameObject		m_TouchBg;
	void Start()
	{
		nextToScene = string.Empty;
		prgs_LoadingPrgs.value = 0;
		prgs_DataPrgs.value = 0;
		lbl_PrgsValue.text = "0%";

		// The build label shows the build date, plus a suffix when one of the two internal server
		// settings is selected.
		_labelBuild.text = "build : " + GameSetting.ApkBuildDate.ToString();
		if (GameSetting.ConnectServer == ServerConnect.Internal)
			_labelBuild.text += "_Internal";
		if (GameSetting.ConnectServer == ServerConnect.Internal_ZQ)
			_labelBuild.text += "_InternalZQ";	


	}

	public void NextSceneInfo(string nextToScene)
	{
		this.nextToScene = nextToScene;
	}

	/// <summary>
	/// Swaps the loading view for the touch view: hides both bars and the message and shows the
	/// touch background.
	/// </summary>
	void ShowTouch()
	{
		if(prgs_LoadingPrgs != null)
			prgs_LoadingPrgs.gameObject.SetActive(false);
		
		if(prgs_DataPrgs != null)
			prgs_DataPrgs.gameObject.SetActive(false);

		if(m_TouchBg != null)
			m_TouchBg.SetActive(true);

		if(lbl_Msg != null)
			lbl_Msg.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Brings the message back with its flicker effect after ShowTouch has hidden it.
	/// </summary>
	public void ShowTouchText()
	{
		if(lbl_Msg != null)
		{
			lbl_Msg.gameObject.SetActive(true);
			lbl_Msg.gameObject.GetComponent<LabelFlicker>().SetActive(true);
		}
	}
	
	public void SetInfo(string text, bool enableTouch=false)
	{
		lbl_Msg.text  = text;

		// loading prgs
		if(enableTouch)
			ShowTouch();
	}
	
	public void HideProgress()
	{
		prgs_LoadingPrgs.gameObject.SetActive(false);
		prgs_DataPrgs.gameObject.SetActive(false);
	}

	public void LoadingPrgsInfo()
	{
		prgs_LoadingPrgs.value = ResourceDB.LoadingPrgs;
		// The main bar combines both stages; for example, if LoadingPrgs is 0.5 and
		// DataPrgs/maxValue is 0.1, the bar reads 0.6 and the label shows 60%.
		prgs_LoadingPrgs.value += (ResourceDB.DataPrgs/ResourceDB.maxValue);

		prgs_DataPrgs.value = ResourceDB.DataPrgs;
		lbl_PrgsMsg.text = ResourceDB.LoadingMsg;
		lbl_PrgsValue.text = string.Format("{0}%", (int)(prgs_LoadingPrgs.value*100f));


		// The data bar is shown only while its value is nonzero; the activeSelf checks skip
		// SetActive calls that would change nothing.
		if(prgs_DataPrgs.value == 0)
		{
			if (prgs_DataPrgs.gameObject.activeSelf)
				prgs_DataPrgs.gameObject.SetActive(false);
		}
		else
		{
			if(!prgs_DataPrgs.gameObject.activeSelf)
				prgs_DataPrgs.gameObject.SetActive(true);
		}
	}


	public void OnClick_TouchScreen()
	{
		// A touch does nothing until assets are loaded and a target scene has been set.
		if(ResourceDB.IsLoadedAssets && !string.IsNullOrEmpty(nextToScene))
		{
			AudioLive.PlayClip("UI_Intro", true);
			
			if(nextToScene == "Create")
				AutoFade.LoadLevelAdditive(nextToScene, Color.black, null);	
			else
				AutoFade.LoadLevelAdditive(nextToScene, Color.black, null);	
		}
	}
}
