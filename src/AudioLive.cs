/*
 * Plays background music and sound effects through one singleton that creates its own
 * AudioListener and two AudioSources in Awake, one for music and one for effects. Clips are looked
 * up by name through GetAudioClip, which caches whatever ResourceDB returns, and the unload
 * methods empty that cache. Start applies the saved mute and volume settings and launches
 * OneShotSound, which drains the names queued by PlayClip. Music is switched either by an intro
 * clip followed by a looping clip, or by fading the current track out and the new one in. The
 * static members all go through instance, so they need the singleton alive.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class AudioLive : MonoSingleton<AudioLive> {

    private UnityEngine.AudioSource bgMusicSource;
	private UnityEngine.AudioSource fxMusicSource;


    /// <summary>
    /// Gets the sfx source.
    /// </summary>
    /// <value>The sfx source.</value>
    public static UnityEngine.AudioSource SfxSource { get { return instance.fxMusicSource; } }

	/// <summary>
	/// Clip cache keyed by name; GetAudioClip fills it and UnloadClip and UnloadClips empty it.
	/// </summary>
	private Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    /// <summary>
    /// Sources that take the effects volume; it starts with fxMusicSource and grows through
    /// RegisterAudioSource.
    /// </summary>
    private List<UnityEngine.AudioSource> fxMusicSourceList = new List<UnityEngine.AudioSource>();

	private float fxMusicVolume = 1;
	private float bgMusicVolume = 1;

	/// <summary>
	/// Set in OnApplicationQuit so later unload calls return early.
	/// </summary>
	private static bool quit = false;

	/// <summary>
	/// Gets or sets whether all audio is paused.
	/// </summary>	
	public bool mute { 
		get { return AudioListener.pause; }
		set { AudioListener.pause = value; }
	}

	private static bool _isBgmMute = false;

	public static bool muteBgm {
        get { return _isBgmMute; }
		set { 
			_isBgmMute = value;
			// Needs Awake to have run, because it writes straight to bgMusicSource.
			AudioLive.instance.bgMusicSource.mute = _isBgmMute;
        } 
    }

	private static bool _isSfxMute = false;

    public static bool muteSfx {
	    get { return _isSfxMute; }
		set { 
			_isSfxMute = value;
			AudioLive.instance.fxMusicSource.mute = _isSfxMute;
        }
    }

    /// <summary>
    /// 게임에 추가된 모든 소리의 볼륨을 설정합니다.
    /// </summary>
    public static float masterVolume {
		get { return AudioListener.volume; } 
		// Out-of-range values are clamped, so 1.5 becomes 1 and -0.2 becomes 0.
		set { AudioListener.volume = Mathf.Clamp01(value); } 
    }

    /// <summary>
    /// Gets or sets the bg music volume.
    /// </summary>
    /// <value>The bg music volume.</value>
    public static float bgmVolume {
		get {
			return instance.bgMusicVolume;
		}
		set {
			instance.bgMusicVolume = value;
			if(instance.bgMusicSource != null)
				instance.bgMusicSource.volume = value;
		}
	}

    /// <summary>
    /// Gets and sets fx music volume.
    /// </summary>
    /// <value>The fx volume.</value>
    public static float fxVolume { 
		get { return instance.fxMusicVolume; } 
		set { 
			instance.fxMusicVolume = value;
            // Only the main effects source changes here; registered sources keep the volume they
            // got when they were added.
            instance.fxMusicSource.volume = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();

        this.gameObject.AddComponent<AudioListener>();
        fxMusicSource = this.gameObject.AddComponent<AudioSource>();

        bgMusicSource = this.gameObject.AddComponent<AudioSource>();
        // Both sources start with playOnAwake off, so nothing sounds until a clip is chosen.
        bgMusicSource.playOnAwake = false;
    	fxMusicSource.playOnAwake = false;

		fxMusicSourceList.Add(fxMusicSource);
  
		clips.Add("bgm_Login", Resources.Load("Sounds/bgm_Login") as AudioClip);
	}

	// Use this for initialization
	void Start () {

		// The defaults are written first and then overwritten by the saved settings; when no key
		// exists the music volume is 0.2 and the effects volume is 0.7.
		AudioLive.masterVolume = 1;
		AudioLive.bgmVolume = 1;
		AudioLive.fxVolume = 1;

        muteBgm = ExtendPlayerPrefs.GetBool("bgm", false);
        muteSfx = ExtendPlayerPrefs.GetBool("sfx", false);
        
        AudioLive.bgmVolume = ExtendPlayerPrefs.GetFloat("bgm_vol", 0.2f);
        AudioLive.fxVolume = ExtendPlayerPrefs.GetFloat("sfx_vol", 0.7f);

        StartCoroutine(OneShotSound());
	}

	void OnApplicationQuit() {
		TELSAVAN.Log("AudioLive OnApplicationQuit()");

		// Unloading runs before quit is set, because both unload methods return early once quit is
		// true.
		UnloadClips();

		quit = true;
        AudioLive.instance = null;
    }

    /// <summary>
    /// AudioSource를 FxMusicSourceList에 등록합니다.
    /// </summary>
    public void RegisterAudioSource(AudioSource audioSource) {
		fxMusicSourceList.Add(audioSource);
		audioSource.volume = fxMusicVolume;
	}

    /// <summary>
    /// FxMusicSourceList에서 AudioSource를 삭제합니다.
    /// </summary>
    public void RemoveAudioSource(AudioSource audioSource) {
		fxMusicSourceList.Remove(audioSource);
	}

	private void ApplyFxMusicVolume() {
		foreach(AudioSource audio in fxMusicSourceList)
			audio.volume = fxMusicVolume;
	}

	public AudioClip GetAudioClip(string audioClipName) {
		if(string.IsNullOrEmpty(audioClipName))
			return null;

		AudioClip _clip = null;
		// On a cache miss the clip comes from ResourceDB and is cached only when found, so an
		// unknown name returns null and is looked up again on the next call.
		if(clips.ContainsKey(audioClipName)) {
			_clip = clips[audioClipName];
		} else {
			_clip = ResourceDB.GetAudioData(audioClipName);
			if(_clip != null)
				clips.Add(audioClipName, _clip);
		}

		return _clip;
	}

	public static void UnloadClip(string clipName) {

		if(quit)  return;

        if(AudioLive.instance == null)
            return;

        if(AudioLive.instance.clips.ContainsKey(clipName)) {
            // Clears the slot before removing the key, then asks Unity to free assets that nothing
            // references any more.
            AudioLive.instance.clips[clipName] = null;
            AudioLive.instance.clips.Remove(clipName);
			Resources.UnloadUnusedAssets();
        }			
	}

	public static void UnloadClips() {

        if(quit)  return;

        if(AudioLive.instance == null)
            return;

        // The keys are copied to a list first, because removing entries while enumerating the
        // dictionary itself would throw.
        List<string> keys = Enumerable.ToList(AudioLive.instance.clips.Keys);
        foreach(string key in keys) {
            if(AudioLive.instance.clips[key] != null) {
                AudioLive.instance.clips[key] = null;
            }
			AudioLive.instance.clips.Remove(key);
        }

		Resources.UnloadUnusedAssets();
    }

	/// <summary>
    /// 음악을 플레이합니다.
    /// </summary>
    public static void PlayBgMusic(string audioClipName, string nextClipName) {
		PlayBgMusic(AudioLive.instance.GetAudioClip(audioClipName), AudioLive.instance.GetAudioClip(nextClipName));
	}
	
	public static void PlayBgMusic(AudioClip audioClip, AudioClip nextClip) {

		if(audioClip == null) {
			TELSAVAN.LogWarning("audioClip is null");
			return;
		}
			

		// A request for the clip already playing does nothing, so repeated calls don't restart the
		// track.
		if(AudioLive.instance.bgMusicSource.isPlaying && AudioLive.instance.bgMusicSource.clip == audioClip) 
			return;

		AudioLive.instance.StartCoroutine(AudioLive.instance.ChangePlayBgMusic(audioClip, nextClip));
	}

    IEnumerator ChangePlayBgMusic(AudioClip audioClip, AudioClip nextClip) {
        AudioLive.instance.bgMusicSource.loop = false;
        AudioLive.instance.bgMusicSource.clip = audioClip;
        AudioLive.instance.bgMusicSource.Play();
        AudioLive.instance.bgMusicSource.volume = AudioLive.instance.bgMusicVolume;

		while(true) {
			// If another call has replaced the clip meanwhile, this coroutine stops so it cannot
			// override the newer track.
			if(AudioLive.instance.bgMusicSource.clip != audioClip)
                yield break;

            // Checked once per frame; when the non-looping intro ends, nextClip starts and loops.
            if(!AudioLive.instance.bgMusicSource.isPlaying) {
                AudioLive.instance.bgMusicSource.loop = true;
                AudioLive.instance.bgMusicSource.clip = nextClip;
                AudioLive.instance.bgMusicSource.Play();
                yield break;
            } 
			else 
				yield return null;
		}
	}

	public static void PlayBgMusic(string audioClipName, float inTime = 0, float outTime = 0) {
		PlayBgMusic(AudioLive.instance.GetAudioClip(audioClipName), inTime, outTime);
	}
	
	public static void PlayBgMusic(AudioClip audioClip, float inTime = 0, float outTime = 0) {

		if (audioClip == null) {
			TELSAVAN.LogWarning("audioClip is null");
			return;
		}

		if (AudioLive.instance.bgMusicSource.isPlaying && AudioLive.instance.bgMusicSource.clip == audioClip)
			return;

		AudioLive.instance.StartCoroutine(AudioLive.instance.ChangePlayBgMusic(audioClip, inTime, outTime));
	}

	public static void StopBgMusic() {
		if (AudioLive.instance.bgMusicSource.isPlaying) {
			AudioLive.instance.bgMusicSource.Stop();
			AudioLive.instance.bgMusicSource.clip = null;
		}
	}

	private float _inTime;
	private float _outTime;
	private float _volume;

	IEnumerator ChangePlayBgMusic(AudioClip audioClip, float inTime = 0, float outTime = 0) {
		
		if(AudioLive.instance.bgMusicSource.isPlaying) {
			// The fade-out uses the _outTime stored by the previous call, because this call's
			// times are stored only afterwards.
			yield return StartCoroutine(BgFadeOut(_outTime));
		}

		AudioLive.instance._inTime = inTime;
		AudioLive.instance._outTime = outTime;

		AudioLive.instance.bgMusicSource.loop = true;
		AudioLive.instance.bgMusicSource.clip = audioClip;
		AudioLive.instance.bgMusicSource.Play();
		AudioLive.instance.bgMusicSource.volume = AudioLive.bgmVolume;
			
		_volume = AudioLive.bgmVolume;	
		// BgFadeIn restarts from volume 0 on its first frame, so the full volume set above is
		// replaced at once.
		yield return StartCoroutine(BgFadeIn(_inTime));
	}


	/// <summary>
	/// Example: with bgmVolume 0.6 and outTime 2, t grows by deltaTime each frame, so at t = 1 the
	/// volume is Lerp(0.6, 0, 0.5) = 0.3.
	/// </summary>
	IEnumerator BgFadeOut(float outTime) {

		_volume = AudioLive.bgmVolume;
		bgMusicSource.volume = _volume;

        // A zero or negative time skips the fade and leaves the volume at bgmVolume.
        if (outTime <= 0)
            yield break;
      
		float p = 0f;
        float t = 0f; 
        
        while (p < 1.0f) {
 			
			bgMusicSource.volume = Mathf.Lerp(_volume, 0, p);
			
			t += Time.deltaTime;
            p = Mathf.Clamp01(t / outTime);

            yield return null;
        }

    }

	IEnumerator BgFadeIn(float inTime) {
		
		// A zero or negative time jumps straight to the target volume, which also keeps t / inTime
		// from dividing by zero.
		if (inTime <= 0) {
			bgMusicSource.volume = _volume;
            yield break;
        }
     
        float p = 0f;
        float t = 0f; 
        
        while (p < 1.0f) {        
			bgMusicSource.volume = Mathf.Lerp(0, _volume, p);
   
			t += Time.deltaTime;
            p = Mathf.Clamp01(t / inTime);

            yield return null;
        }
    }

    /// <summary>
    /// 사운드를 플레이합니다.
    /// </summary>
    public static void PlayFxMusic(string audioClipName, bool loop = false) {
		PlayFxMusic(AudioLive.instance.GetAudioClip(audioClipName), loop);
	}

    public static void PlayFxMusic(AudioClip audioClip, bool loop = false) {

		// The same clip already playing is not restarted, but a different clip replaces the
		// current one at once.
		if(AudioLive.instance.fxMusicSource.isPlaying && AudioLive.instance.fxMusicSource.clip == audioClip) 
			return;

		AudioLive.instance.fxMusicSource.loop = loop;
		AudioLive.instance.fxMusicSource.clip = audioClip;
		AudioLive.instance.fxMusicSource.Play();
	}

	public static void StopFxMusic() {
		if(AudioLive.instance.fxMusicSource.isPlaying)
			AudioLive.instance.fxMusicSource.Stop();
	}

	/// <summary>
	/// Names queued by PlayClip; OneShotSound takes out at most one per fixed-update step.
	/// </summary>
	private Queue<string> playOneShotSounds = new Queue<string>();

	/// <summary>
    /// 사운드를 플레이합니다.
    /// </summary>
    public static void PlayClip(string audioClipName, bool q = true)  {

		if(string.IsNullOrEmpty(audioClipName))
			return;

		// Queued plays go through OneShotSound's repeat limit, while unqueued plays start now at
		// the effects volume.
		if(q) {
			AudioLive.instance.playOneShotSounds.Enqueue(audioClipName);
		}
		else {
			AudioLive.instance.fxMusicSource.PlayOneShot(AudioLive.instance.GetAudioClip(audioClipName), AudioLive.fxVolume);
		}		
	}

    public static void PlayClip(AudioClip audioClip, bool q = true) {

		if(audioClip == null)
			return;

		if(q) { 
			// Only the name up to the first '.' is queued, so "hit.wav" becomes "hit", and it must
			// be found again through GetAudioClip when played.
			string audioName = audioClip.name.Split('.')[0];
			AudioLive.instance.playOneShotSounds.Enqueue(audioName);
		}
		else
			AudioLive.instance.fxMusicSource.PlayOneShot(audioClip, AudioLive.fxVolume);
	}

	/// <summary>
	/// A name that differs from the previous one plays at once. The same name twice in a row plays
	/// only if 0.075 s have passed since the last repeat that played, and otherwise it is dropped.
	/// Example: with elapsed at 1.00, a repeat at 1.05 is skipped, and one at 1.08 plays and sets
	/// elapsed to 1.08.
	/// </summary>
	IEnumerator OneShotSound() {
		float timer = Time.time;
		float elapsed = timer;
		string prevClip = string.Empty;
		string curClip = string.Empty;

		yield return null;

		while(true) {
			if(playOneShotSounds.Count > 0) {
				timer = Time.time;
				curClip = playOneShotSounds.Dequeue();
				if (curClip != prevClip) {
					fxMusicSource.PlayOneShot(AudioLive.instance.GetAudioClip(curClip), AudioLive.fxVolume);
				}
				else {
					if ((timer - elapsed) >= 0.075f) {
						fxMusicSource.PlayOneShot(AudioLive.instance.GetAudioClip(curClip), AudioLive.fxVolume);
                        elapsed = timer;
					}
				}
				prevClip = curClip;
			}
			yield return new WaitForFixedUpdate();
		}
	}
}
