/*
 * Sets up the character creation scene and lets the player turn the preview hero by swiping. Awake
 * initializes settings, networking and NGUI, and InitScene then spawns the hero and opens the
 * creation panel. Swipe events move a target yaw, and LateUpdate eases the hero toward it.
 */
using UnityEngine;
using System.Collections;

public class NewCreateScene : Scene
{
	float horizontal;
	float idealHorizontal;
	bool isSwipe;
	bool isSmooth = true;	
	float sensitivity_x = 18.0f;

	void Awake()
	{
		GameSetting.Init();
		ClientNet.InitNet();

		AutoResolution.ResolutionView();
		NGUIScene.ResetNGUI();
		StartCoroutine(InitScene());
	}

	void OnEnable()
	{
		EasyTouch.On_SwipeStart += On_SwipeStart;
		EasyTouch.On_Swipe += On_Swipe;
		EasyTouch.On_SwipeEnd += On_SwipeEnd;
	}

	void OnDisable()
	{
		EasyTouch.On_SwipeStart -= On_SwipeStart;
		EasyTouch.On_Swipe -= On_Swipe;
		EasyTouch.On_SwipeEnd -= On_SwipeEnd;

		AudioLive.UnloadClips();
	}

	void LateUpdate()
	{
		ApplyTransform();
	}
	
	IEnumerator WaitForAssetDownload()
	{
		while(true)
		{
			// Asset Download Complete
			if(ResourceDB.IsLoadedAssets)
			{
				StartCoroutine(InitScene());
				
				break;	
			}
			
			yield return null;
		}
	}

	IEnumerator InitScene()
	{
		if(!ResourceDB.LinkUIAtlasTextures(NGUIScene.GetUIRoot()))
		{
			TELSAVAN.LogError("Failed!!! LinkUIAtlasTextures");
		}
		
		PlayerHeros.Prepare();
		PlayerHeros.Player.SetActive(true);
		PlayerHeros.Player.ShowNickname(false);
		PlayerHeros.Player.StartSpawn(new Vector3(0.0f, -10.0f, 0.0f));

		NewCreatePanel pnlNewCreate = NewCreatePanel.Create();
		pnlNewCreate.InitCreateMenu();
		
		// The hero is first spawned 10 units below the origin and moved to the origin 0.2 seconds
		// after the panel is built.
		yield return new WaitForSeconds(0.2f);		

		PlayerHeros.Player.StartSpawn(new Vector3(0.0f, 0.0f, 0.0f));
	}

	/// <summary>
	/// Apply camera movement, rotation
	/// </summary>
	void ApplyTransform()
	{
		// Eases toward the swipe target each frame: at 60 fps the factor is 18/60 = 0.3, so 30
		// percent of the remaining angle is covered per frame.
		if (isSmooth == true)
		{
			horizontal = Mathf.Lerp(horizontal, idealHorizontal, Time.deltaTime * sensitivity_x);
		}
		else
		{
			horizontal = idealHorizontal;
		}

		if (PlayerHeros.Player)
		{
			PlayerHeros.Player.transform.rotation = Quaternion.Euler(0, horizontal, 0);
		}
	}

	void On_SwipeStart(Gesture gesture)
	{
		isSwipe = true;

		//등록된 ngui 기반 버튼 splash와 터치된 좌표의 splash가 같으냐?
		if(NGUIScene.IsTouchHoverNGUI(gesture.position))
		{
			isSwipe = false;
		}
	
		if(gesture.fingerIndex == 0)
		{
		}
	}
	
	void On_Swipe(Gesture gesture)
	{
		if (isSwipe == true)
		{
			idealHorizontal -= gesture.deltaPosition.x * Time.deltaTime * sensitivity_x;
		}
	}

	void On_SwipeEnd(Gesture gesture)
	{		
		isSwipe = false;	
	}
}
