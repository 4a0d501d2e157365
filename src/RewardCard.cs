/*
 * Drives one reward card. SetReward loads the card's monster data, and Update shows the front face
 * only while the card faces forward. Selected plays a selection sequence that deselects two other
 * cards and then fires its callback once. Disappear fades the card's own material out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 보상용 카드
/// </summary>
public class RewardCard : MonoBehaviour {
	public int CardIndex;
	public string CardId;
	
	public CharFrame3D _charFrame3D;
	public UISprite _sprGrade;
	public GameObject _Selected;
	public GameObject _Click;
	
	System.Action<RewardCard>	On_CardSelectEnd;
	
	private MeshRenderer mr;
	private Material mat;

	void Awake() {
		// The frame gets a render queue of 4001, one above the card's 4000, so the frame draws
		// after the card body.
		UI_Utill.setRenderQ( gameObject, 4000 );
		
		UI_Utill.setRenderQ( _charFrame3D.gameObject, 4001 );
	}
	
	void Update() {
		// The dot product is 1 when the card faces world forward and -1 when it is flipped. Any
		// value of zero or more counts as the front side.
		float dotVal = Vector3.Dot( Vector3.forward, transform.forward );
		GameObject frontSide = _charFrame3D.gameObject;
		
		if(dotVal >= 0)
		{
			if(!frontSide.activeSelf) frontSide.SetActive(true);
		}
		else
		{
			if(frontSide.activeSelf) frontSide.SetActive(false);
		}
	}
	
	// 자기 자신 + 자식들 RenderQ 설정.
	private void SetMeshRenderQ( GameObject o, int q ) {
		MeshRenderer[] renderers = o.GetComponentsInChildren<MeshRenderer> ();
		if (renderers != null) {
			for(int i = 0; i < renderers.Length; ++i) {
				renderers[i].material.renderQueue = q;
			}
		}
	}
	
	public void SetReward( int index ) {
		CardIndex = index;
		
		CrusadeManager._RewardData data = CrusadeManager.GetCardReward( CardIndex );
		if( data != null ) {
			CardId = data.Id;
			gameObject.name = index + " - " + CardId;
			
			// Removing every "Core" from the reward id gives the monster id that is looked up, so
			// "XCore" becomes "X".
			string monsterInfoId = data.Id.Replace( "Core", string.Empty );
			MonsterAllyInfo monsterInfo = MonsterAllyData.GetData( monsterInfoId );
			if( monsterInfo != null ) {
				TELSAVAN.Log( "CardReward = " + monsterInfo.Id + " - " + monsterInfo.Grade + "      " + monsterInfoId );
				_charFrame3D.setMonsterInfo( null, monsterInfo );
				// The grade sprite is 34 units wide per grade, so grade 3 is 102 wide.
				_sprGrade.width = 34 * monsterInfo.Grade;
			}
		}
	}
	
	public void UnSelected() {
		animation.Play( "deselect_card_01" );
	}
	
	public void Selected( List<RewardCard> UnSelectCards, System.Action<RewardCard> Callback = null ) {
		_Click.SetActive( true );
		
		On_CardSelectEnd	= Callback;
		
		StartCoroutine( SelectedSeq( UnSelectCards ));
	}
	
	IEnumerator SelectedSeq( List<RewardCard> UnSelectCards ) {
		Animation animation	= gameObject.GetComponent<Animation>();
		animation.Play( "select_card_01" );
		yield return new WaitForSeconds( 1.0f );

		//카드 뒷면 살펴보기.--
		_Selected.SetActive( true );
		yield return new WaitForSeconds( 0.5f );
		//-------------------
		
		
		UnSelectCards[0].UnSelected();
		UnSelectCards[1].UnSelected();
		yield return new WaitForSeconds( 1.5f );
		
		if( On_CardSelectEnd != null ) {
			On_CardSelectEnd( this );
			// The callback is cleared once it has run, so one selection fires it only once.
			On_CardSelectEnd	= null;
		}
		
		yield break;
	}
	
	public void Disappear() {
		MeshRenderer thisMeshRnder = gameObject.GetComponent<MeshRenderer>();
		// The material is stored in a field so that Fade can read and change it across frames.
		mat = thisMeshRnder.material;
		StartCoroutine(Fade(1f));
	}
	
	IEnumerator Fade(float time)
	{
		if (mat == null) yield break;
		
		Color col = mat.GetColor("_Color");
		
		float t = 0;
		float val = 1f;
		while (true)
		{
			// t counts up by frame time. With time 1, the alpha is 0.75 after 0.25 seconds and 0
			// once t reaches 1.
			val = Mathf.Lerp(1, 0, Mathf.Clamp01((t += Time.deltaTime) / time));
			col.a = val;
			if (mat != null) mat.SetColor("_Color", col);
			// The loop ends on the frame where alpha reaches 0, after the final alpha has been
			// written.
			if (val <= 0) break;
			
			yield return null;
		}
	}
}
