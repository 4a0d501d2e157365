/*
 * Shows a ten-pull gacha result. AddGachaCard puts regular cards in a grid and fills a fixed bonus
 * card. PlayOpenAnimation hides them all, then reveals them one by one and flips each.
 */
using UnityEngine;
using System.Collections;

public class TenGachaResult : MonoBehaviour {
	
	public UIGrid m_Grid;
	public GachaItemCard m_GachaBonusCard;

	public static TenGachaResult Create () {
		GameObject go = NGUIScene.AddChild ("prefabs/UI/Gacha/TenGachaResult", true);
		TenGachaResult panel = go.GetComponent<TenGachaResult>();

		return panel;
	}

	void Start () {
	
	}

	// 카드 생성하기
	public void AddGachaCard (GachaVisualData data, bool isBouns) {

		if (!isBouns) {

			GachaItemCard card = GachaItemCard.Create (data);
			card.transform.parent = m_Grid.transform;
		} else {

			m_GachaBonusCard.SetData (data, true);
		}
	}

	/// <summary>
	/// Waits one frame before laying out the grid, so the layout runs after this frame's cards are
	/// parented.
	/// </summary>
	public void GridRepostion () {
		StartCoroutine (Reposition ());
	}

	IEnumerator Reposition () {
		yield return null;
		m_Grid.Reposition ();
	}

	public void PlayOpenAnimation () {
		int count = m_Grid.transform.childCount;
		for (int i = 0; i < count; i++) {
			GachaItemCard card = m_Grid.transform.GetChild (i).GetComponent<GachaItemCard>();
			card.gameObject.SetActive (false);
		}

		m_GachaBonusCard.gameObject.SetActive (false);
		StartCoroutine (OpenAnimation ());
	}

	IEnumerator OpenAnimation () {

		int count = m_Grid.transform.childCount;
		// Cards start 0.15 s apart and the bonus card comes last; with ten grid cards, it starts
		// 1.5 s in.
		for (int i = 0; i < count; i++) {
			GachaItemCard card = m_Grid.transform.GetChild (i).GetComponent<GachaItemCard>();
		
			PlayCardAnimation (card);
			m_Grid.Reposition ();
			yield return new WaitForSeconds(0.15f);
		}

		PlayCardAnimation (m_GachaBonusCard);
	}

	/// <summary>
	/// Each card scales from 3 down to 0.9 over 0.3 s, then flips 0.7 s later. The null check skips
	/// a card destroyed during that wait.
	/// </summary>
	void PlayCardAnimation (GachaItemCard card) {
		
		card.ShowBackCover (true);
		card.gameObject.SetActive (true);
		TweenScale bigScale = TweenScale.Begin(card.gameObject, 0.3f, Vector3.one * 0.9f);
		bigScale.from = Vector3.one * 3f;
		
		bigScale.SetOnFinished (delegate {

			DelayedCall.delayCall(card.gameObject, 0.7f, delegate () {
				if (card != null) {
					card.PlayOpenAnimation(1);
				}
			});
		});
	}
}
