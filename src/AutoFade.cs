using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// A screen overlay that fades in to a color, runs callbacks or loads a scene while covered, then
/// fades back out. Only one fade runs at a time.
/// </summary>
public class AutoFade : MonoBehaviour {
    static AutoFade _instance;

    /// <summary>
    /// When set, the fade waits after fading out until the scene reports that it was loaded.
    /// </summary>
    public static bool isWasLoadedToFadeOut;

	static float _defaultFadeInTime = 0.15f;
    static float _defaultFadeOutTime = 0.15f; 
    static float _defaultDelayTime = 0; 

    static public string AdditiveLevelName;

	/// <summary>
	/// Created lazily the first time it is used. Awake assigns _instance and keeps the object alive
	/// across scene loads.
	/// </summary>
	static AutoFade instance {
        get {
            if(_instance == null) {
                _instance = new GameObject("AutoFade").AddComponent<AutoFade>();
			}

            return _instance;
        }
    }

	bool _isFading = false;
    bool _isSceneFade = false;

    Material material;
	
	public static bool isFading {
		get { return instance._isFading; }
	}

    void Awake() {
        DontDestroyOnLoad(this);
        
		_instance = this;

		// A blended shader with no depth write and no culling, which colors the quad with the
		// vertex color so GL.Color sets the tint.
		material = new Material("Shader \"Plane/No zTest\" { SubShader { Pass { Blend SrcAlpha OneMinusSrcAlpha ZWrite Off Cull Off Fog { Mode Off } BindChannels { Bind \"Color\",color } } } }");
    }
	
	/// <summary>
	/// Draws a full-screen quad in 0..1 orthographic space. It is called after WaitForEndOfFrame so
	/// it lands on top of the rendered frame.
	/// </summary>
	void DrawQuad(Color color, float alpha) {
        color.a = alpha;
		material.SetPass(0);
		GL.Color(color);
		
		GL.PushMatrix();
		GL.LoadOrtho();
		GL.Begin(GL.QUADS);
            GL.Vertex3(0f, 0f, -1f);
			GL.Vertex3(0f, 1f, -1f);
			GL.Vertex3(1f, 1f, -1f);
			GL.Vertex3(1f, 0f, -1f);
		GL.End();
		GL.PopMatrix();
	}
	
	Action onStart;
    Action onFade;
    Action onLevelLoad;
	Action onComplete;

	public Color _color;

    // Fade in/out Scene transition
    IEnumerator Fade(float delayTime, float fadeOutTime, float fadeInTime, Color color) {

		// UI input is unsubscribed for the whole fade and is only subscribed again at the end.
		NGUIScene.UnsubscribeEvent();

        if (delayTime != 0)
            yield return new WaitForSeconds(delayTime);

        if (onStart != null) { 
			onStart();
			onStart = null; 
		}
		
		float t = 0.0f;
        while (t < 1.0f) {
            yield return new WaitForEndOfFrame();
            // Alpha rises from 0 to 1 over fadeOutTime seconds. For example, with 0.15 s at 60 fps
            // it takes about 9 frames.
            t = Mathf.Clamp01(t + Time.deltaTime / fadeOutTime);
            DrawQuad(color, t);
        }

        // Reset before any scene change is requested, so only a load requested from here on counts.
        Scene.isWasLoaded = false;

        if (onFade != null) {
            TELSAVAN.Log("OnFade");
            onFade();
			onFade = null;
        }

		// Level Load
		if (onLevelLoad != null) {
			
            TELSAVAN.Log("OnLevelLoad");

            // The current UI root and its textures are released before the scene load is
            // requested.
            GameObject.Destroy(NGUIScene.guiRoot);
			TELSAVAN_NGUI_Utill.ClearUITexture();

            onLevelLoad();
			onLevelLoad = null;

            // Unsubscribed again, after the scene change was requested.
            NGUIScene.UnsubscribeEvent();

        } else {
            TELSAVAN_NGUI_Utill.ClearUnusingTexture();
        }

        // When set, the overlay stays fully covered until the loaded scene raises
        // Scene.isWasLoaded. The flag applies to this one fade and is then cleared.
        if(isWasLoadedToFadeOut) {
            isWasLoadedToFadeOut = false;
            while(true) {
                if(Scene.isWasLoaded)
                    break;
                yield return null;
            }
        }

        // Cleared once the wait is over; a load that ends after this is cleared again by the next
        // fade before it asks for its scene.
        Scene.isWasLoaded = false;
 
        while (t > 0.0f) {      
     		yield return new WaitForEndOfFrame();
			// The scene's UI camera can come back on during the reveal, so input is kept
			// unsubscribed until the fade ends.
			if(_isSceneFade && NGUIScene.IsUICameraEnabled) NGUIScene.UnsubscribeEvent();
            t = Mathf.Clamp01(t - Time.deltaTime / fadeInTime);
            DrawQuad(color, t);
        }

		DrawQuad(Color.black, t);

		if(onComplete != null) {
			onComplete();
			onComplete = null;
		}

		// Hides the wait indicator that every Start and Load method shows.
		WaitPrgs.hide();

		// The cleanup waits 0.3 s so it runs after the new screen has settled.
		DelayedCall.delayCall(this.gameObject, 0.3f, delegate() {
				TELSAVAN_NGUI_Utill.ClearUnusingAtlas();
				Resources.UnloadUnusedAssets();
				System.GC.Collect(0, System.GCCollectionMode.Forced);
				return;
		});

		NGUIScene.SubscribeEvent();
		// Cleared last, so StartFadeQueued callers run only after the whole sequence, cleanup
		// scheduling included.
		_isFading = false;
		TELSAVAN.Log("Fade complete = " + _isFading);
    }
	
	public static void StartFadeQueued(Color color, Action onFade) {

		instance.StartCoroutine(WaitForFadeEnd(color, onFade));
	}

	/// <summary>
	/// Polls once per frame and starts the fade on the first frame no fade is running. Unlike
	/// StartFade, the request is not dropped while a fade is busy.
	/// </summary>
	public static IEnumerator WaitForFadeEnd(Color color, Action onFade) {

		while (true) {

			if (!isFading) {
				StartFade(color, onFade);
				break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// Starts the fade.
	/// </summary>
	/// <param name="color">Color.</param>
	/// <param name="onFade">On fade.</param>
	public static void StartFade(Color color, Action onFade) {
        StartFade(_defaultDelayTime, _defaultFadeOutTime, _defaultFadeInTime, color, onFade);
    }

	/// <summary>
	/// Starts the fade.
	/// </summary>
	/// <param name="delayTime">Delay time.</param>
	/// <param name="fadeOutTime">Fade out time.</param>
	/// <param name="fadeInTime">Fade in time.</param>
	/// <param name="color">Color.</param>
	/// <param name="onFade">On fade.</param>
	public static void StartFade(float delayTime, float fadeOutTime, float fadeInTime, Color color, Action onFade) {

		// A call made while a fade is running is dropped without notice, callbacks included.
		if (instance._isFading)
			return;

		WaitPrgs.show(false, false);

        TELSAVAN.Log("Fade start");
		instance.onFade = onFade;
		instance._isFading = true;
        instance._isSceneFade = false;

		instance.StartCoroutine(instance.Fade(delayTime, fadeOutTime, fadeInTime, color));
    }

	/// <summary>
	/// Starts the fade.
	/// </summary>
	/// <param name="color">Color.</param>
	/// <param name="onStart">On start.</param>
	/// <param name="onFade">On fade.</param>
	/// <param name="onComplete">On complete.</param>
    public static void StartFade(Color color, Action onStart, Action onFade, Action onComplete = null) {
        StartFade(_defaultDelayTime, _defaultFadeOutTime, _defaultFadeInTime, color, onStart, onFade, onComplete);
    }

	/// <summary>
	/// Starts the fade.
	/// </summary>
	/// <param name="delayTime">Delay time.</param>
	/// <param name="fadeOutTime">Fade out time.</param>
	/// <param name="fadeInTime">Fade in time.</param>
	/// <param name="color">Color.</param>
	/// <param name="onStart">On start.</param>
	/// <param name="onFade">On fade.</param>
	/// <param name="onComplete">On complete.</param>
    public static void StartFade(float delayTime, float fadeOutTime, float fadeInTime, Color color, Action onStart, Action onFade, Action onComplete = null) {

		if (instance._isFading)
			return;

		WaitPrgs.show(false, false);

        TELSAVAN.Log("Fade start");
        instance.onStart = onStart;
		instance.onFade = onFade;
        instance.onComplete = onComplete;
		instance._isFading = true;
        instance._isSceneFade = false;

		instance.StartCoroutine(instance.Fade(delayTime, fadeOutTime, fadeInTime, color));
    }

	/// <summary>
	/// Loads the level.
	/// </summary>
	/// <param name="levelName">Level name.</param>
	/// <param name="color">Color.</param>
	/// <param name="onFade">On fade.</param>
	public static void LoadLevel(string levelName, Color color, Action onFade = null) {
        LoadLevel(levelName, _defaultDelayTime, _defaultFadeOutTime, _defaultFadeInTime, color, onFade);
    }

	/// <summary>
	/// Loads the level.
	/// </summary>
	/// <param name="levelName">Level name.</param>
	/// <param name="delayTime">Delay time.</param>
	/// <param name="fadeOutTime">Fade out time.</param>
	/// <param name="fadeInTime">Fade in time.</param>
	/// <param name="color">Color.</param>
	/// <param name="onFade">On fade.</param>
	public static void LoadLevel(string levelName, float delayTime, float fadeOutTime, float fadeInTime, Color color, Action onFade = null) {

		if (instance._isFading)
			return;

		WaitPrgs.show(false, false);

        TELSAVAN.Log("Fade start");
		instance.onFade = onFade;
		instance.onLevelLoad = ()=> Application.LoadLevel(levelName);
        instance._isFading = true;
        instance._isSceneFade = true;

		instance.StartCoroutine(instance.Fade(delayTime, fadeOutTime, fadeInTime, color));

        // The scene is added to the history as soon as the fade starts, before the load itself
        // happens.
        SceneHistoryManager.InsertScene(levelName);
    }


	/// <summary>
	/// Loads the level.
	/// </summary>
	/// <param name="levelIndex">Level index.</param>
	/// <param name="color">Color.</param>
	/// <param name="onFade">On fade.</param>
	public static void LoadLevel(int levelIndex, Color color, Action onFade = null) {
        LoadLevel(levelIndex, _defaultDelayTime, _defaultFadeOutTime, _defaultFadeInTime, color, onFade);
    }

	/// <summary>
	/// Loads the level.
	/// </summary>
	/// <param name="levelIndex">Level index.</param>
	/// <param name="delayTime">Delay time.</param>
	/// <param name="fadeOutTime">Fade out time.</param>
	/// <param name="fadeInTime">Fade in time.</param>
	/// <param name="color">Color.</param>
	/// <param name="onFade">On fade.</param>
	public static void LoadLevel(int levelIndex, float delayTime, float fadeOutTime, float fadeInTime, Color color, Action onFade = null) {

		if (instance._isFading)
			return;

		WaitPrgs.show(false, false);

        TELSAVAN.Log("Fade start");
		instance.onFade = onFade;
		instance.onLevelLoad = ()=> Application.LoadLevel(levelIndex);
        instance._isFading = true;
        instance._isSceneFade = true;
		
		instance.StartCoroutine(instance.Fade(delayTime, fadeOutTime, fadeInTime, color));
    }

	/// <summary>
	/// Loads the level additive.
	/// </summary>
	/// <param name="additiveLevelName">Additive level name.</param>
	/// <param name="color">Color.</param>
	/// <param name="onFade">On fade.</param>
	public static void LoadLevelAdditive(string additiveLevelName, Color color, Action onFade = null) {
		LoadLevelAdditive(additiveLevelName, _defaultDelayTime, _defaultFadeOutTime, _defaultFadeInTime, color, onFade);
    }

	/// <summary>
	/// Loads the level additive.
	/// </summary>
	/// <param name="additiveLevelName">Additive level name.</param>
	/// <param name="delayTime">Delay time.</param>
	/// <param name="fadeOutTime">Fade out time.</param>
	/// <param name="fadeInTime">Fade in time.</param>
	/// <param name="color">Color.</param>
	/// <param name="onFade">On fade.</param>
	public static void LoadLevelAdditive(string additiveLevelName, float delayTime, float fadeOutTime, float fadeInTime, Color color, Action onFade = null) {
		
		if (instance._isFading)
			return;

		WaitPrgs.show(false, false);

        TELSAVAN.Log("Fade start");
        AdditiveLevelName = additiveLevelName;
		instance.onFade = onFade;
		// The "Loading" scene is loaded, and the target name is left in AdditiveLevelName for that
		// scene to pick up.
		instance.onLevelLoad = ()=> Application.LoadLevel("Loading");
        instance.onComplete = ()=> {
            if(LoadingScene._instance != null)
                LoadingScene._instance.OnFadeIn();
        };
        instance._isFading = true;
        instance._isSceneFade = true;

		instance.StartCoroutine(instance.Fade(delayTime, fadeOutTime, fadeInTime, color));

        SceneHistoryManager.InsertScene(additiveLevelName);
    }

	/// <summary>
	/// Nexts the level.
	/// </summary>
	/// <param name="levelName">Level name.</param>
    public static void NextLevel(string levelName) {
        // Loads at once, with no fade and no isFading check.
        Application.LoadLevel(levelName);
        SceneHistoryManager.InsertScene(levelName);
    }
}
