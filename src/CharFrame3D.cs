/*
 * Shows an actor in a UITexture through a profile render texture. The texture is either supplied
 * by the caller or a private copy of a template loaded from Resources. Monsters created here from
 * ally monster data are parented under one shared hidden object. They are destroyed when replaced
 * or when the frame is destroyed.
 */
using UnityEngine;

public class CharFrame3D : MonoBehaviour
{
	public UITexture _profileTexture;

	private RenderTexture _pTexture;

	[HideInInspector]
	public CActor _actor = null;
	private bool _isLocalCreate = false;
	//===============================
	// 알리몬스터 슈팅을 위한 ...
	static private GameObject _tmpPlayer = null;
	/// <summary>
	/// Shared by every frame and only ever incremented. Each new profile shot sits 100 units
	/// further along z, so the third shot lands at z 200 and shots do not overlap.
	/// </summary>
	static private int _profileCreateCount = 0;
	//===============================

	private void OnDestroy()
	{
		if (_actor)
			_actor.ProfilePosition(Vector3.zero);
		if (_actor && _pTexture)
			_actor.ProfileShot(false, _pTexture);
		

		if (_isLocalCreate)
		{
			if (_actor)
				NGUITools.Destroy(_actor.gameObject);
			_actor = null;
		}

		// Only the private copy is released; textures passed in by callers are never stored in
		// _pTexture.
		if(_pTexture != null)	_pTexture.Release();
		_pTexture = null;
	}

	public void setMonster(RenderTexture texture, AllyMonster monInfo)
	{
		// 캡쳐화면과 몬스터정보를 셋팅한다
		setActorSub(texture, monInfo.Actor);
		MonsterEnemyInfo enemyInfo = MonsterEnemyData.GetData(monInfo.Actor.Status.ID);
	
	}

	public void setEmpty()
	{
		_profileTexture.gameObject.SetActive(false);
	}

	public void setMonsterInfo(RenderTexture texture, MonsterAllyInfo monInfo)
	{
		// 이전 actor 가 남아 있다면 ... 지운다 
		if (_isLocalCreate)
		{
			if (_pTexture)
				_actor.ProfileShot(false, _pTexture);
			
			if (_actor != null)
				NGUITools.Destroy(_actor.gameObject);
			// Nulling _actor keeps setActor from destroying it again. _isLocalCreate stays true,
			// so the new monster counts as created here.
			_actor = null;
		}
		_isLocalCreate = true;
		CActor monster = ActorManager.CreateAllyMonster(monInfo.Id, true);

		
		if (_tmpPlayer == null)
		{
			_tmpPlayer = new GameObject("_tmpPlayer");
		}
		monster.gameObject.transform.parent = _tmpPlayer.transform;

		setActor(texture, monster);
	}

	public void setActor(RenderTexture texture, CActor actor)
	{
		if (_actor != null )
		{
			if( _pTexture != null )
				_actor.ProfileShot(false, _pTexture);
			
		}
		if (_actor != null && _isLocalCreate)
		{
			NGUITools.Destroy(_actor.gameObject);
			_isLocalCreate = false;
		}
		_actor = actor;

		if (texture)
		{
			setActorSub(texture, _actor);
		}
		else
		{
			if (_pTexture == null)
			{
				_pTexture = Resources.Load("ProfileShot/temporaryRenderTxtr", typeof(RenderTexture)) as RenderTexture;
				// Each frame copies the template so that it releases only its own texture.
				_pTexture =  GameObject.Instantiate (_pTexture) as RenderTexture; 
			}

			_actor.SetActive(true);
			_actor.ProfileShot (true, _pTexture);
			Vector3 pos = Vector3.zero;
			pos.z = _profileCreateCount * 100;
			_actor.ProfilePosition(pos);

			setActorSub(_pTexture, _actor);
			_profileCreateCount++;

		}
		
	}

	private void setActorSub(RenderTexture texture, CActor actor)
	{
		// 캡쳐화면과 몬스터정보를 셋팅한다

		_profileTexture.gameObject.SetActive(true);

		if (texture)
		{
			_profileTexture.mainTexture = texture;
		}
		else
		{
			if (_pTexture == null)
			{
				_pTexture = Resources.Load("ProfileShot/temporaryRenderTxtr", typeof(RenderTexture)) as RenderTexture;
				_pTexture = GameObject.Instantiate(_pTexture) as RenderTexture;
			}

			actor.SetActive(true);
			actor.ProfileShot(true, _pTexture);
			Vector3 pos = Vector3.zero;
			pos.z = _profileCreateCount * 100;
			actor.ProfilePosition(pos);

			_profileCreateCount++;
		}


	}

}
