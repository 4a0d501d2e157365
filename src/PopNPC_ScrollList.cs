/*
 * Fills a horizontal scroll list with one button per lobby NPC; clicking a button walks the player
 * toward that NPC and closes the popup. After creation, SetData must run: it clones a hidden
 * template under the grid, lays the grid out and scrolls to the far end. Each clone's object name
 * is a two-character prefix followed by the NPC key, and OnClickIcon strips the prefix to look the
 * NPC up. Both the back key and a click end in CloseThis, which destroys the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PopNPC_ScrollList : MonoBehaviour
{
	public UIScrollView _scrollView;
	public UIScrollBar _scrollBar;
	public UIGrid _gridProduct;
	public UIButton _btnTemplate;
	public GameObject _leftArrow;
	public GameObject _rightArrow;

	List<GameObject> _scollObjs = new List<GameObject>();

	//===========================================================================
	void Start()
	{
		BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, CloseThis);

		// 팝업 오픈시 알파 0.7값 서서히 0으로 되게 한다.
		UI_Tweener.TweenAlpha(gameObject, 0.7f, 0, 1, null);
		// These arrow states match a scroll bar at value 1, the end that SetData scrolls to with
		// SetDragAmount.
		_leftArrow.gameObject.SetActive(true);
		_rightArrow.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, CloseThis);
	}

	public void OnClickIcon()
	{
		if (UIButton.current == null)
		{
			return;
		}
		// Clone names are built as index plus key, so removing the first two characters of
		// "00Muicheli" leaves "Muicheli"; an index of any other length would break the lookup.
		string strNpcName = UIButton.current.name;  // 00Muicheli
		// 00 을 지운다.
		strNpcName = strNpcName.Remove(0, 2);
		CNPC targetNpc = LobbyScene.GetNpc(strNpcName);
		if (targetNpc != null)
		{
			PlayerHeros.Player.AutoMoveToPosition(targetNpc);
			PecoNewsPanel.moveNPC = string.Empty;
		}

		// 닫음
		this.CloseThis();
	}

	public void OnScrollChange()
	{
		// Between the two ends neither arrow changes, so the last end reached decides which arrow
		// shows.
		if (_scrollBar.value == 0)
		{
			_leftArrow.gameObject.SetActive(false);
			_rightArrow.gameObject.SetActive(true);
		}
		else if (_scrollBar.value == 1)
		{
			_leftArrow.gameObject.SetActive(true);
			_rightArrow.gameObject.SetActive(false);
		}
	}

	//===========================================================================
	public void CloseThis()
	{
		Destroy(gameObject);
	}

	public void SetData()
	{
		_btnTemplate.gameObject.SetActive(false);

		// Parented to the popup rather than to the grid, the hidden template is not among the
		// grid's children when Reposition runs.
		_btnTemplate.transform.parent = transform;
		SetButton("12", "Roadwin", "던전관리", "NPC_Roadwin");
		SetButton("11", "Warehousekeeper", "대장간", "NPC_Warehousekeeper");
		SetButton("10", "Raisonetranger", "몬스터관리", "NPC_Raisonetranger");
		SetButton("09", "Ortar", "농장관리", "NPC_Ortar");
		SetButton("08", "Toby", "소환사", "NPC_Toby");
		SetButton("07", "Nike", "미궁관리", "NPC_Nike");
		SetButton("06", "Johannes", "거래소관리", "NPC_Johannes");
		SetButton("05", "CraftWorker", "소모품상점", "NPC_CraftWorker");
		SetButton("04", "Hougenwuei", "파이", "NPC_Hougenwuei");
		SetButton("03", "Enricaclothche", "레이나", "NPC_Enricaclothche");
		SetButton("02", "Glenmayor", "그랜", "NPC_GlenMayor");
		SetButton("01", "Mordenseller", "뮐러", "NPC_MordenSeller");
		SetButton("00", "Muicheli", "세르샤", "NPC_MuicheLi");

		// 그리드 싱크
		_gridProduct.Reposition();

		_scrollView.SetDragAmount(1f, 0, false);
	}

	//===========================================================================
	void SetButton(string index, string name, string label, string texture)
	{
		GameObject mapObj = Instantiate(_btnTemplate.gameObject) as GameObject;
		mapObj.gameObject.SetActive(true);

		// 트랜스폼 설정
		Transform t = mapObj.transform;
		t.parent = _gridProduct.gameObject.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		mapObj.layer = _gridProduct.gameObject.layer;
		mapObj.name = index + name;
		UISprite icon = mapObj.GetComponent<UISprite>();
		UIButton button = mapObj.GetComponent<UIButton>();
		UILabel la = UI_Utill.GetComponentRecursively<UILabel>(mapObj);

		// 데이터 설정
		button.normalSprite = texture;
		la.text = label;
		UI_Utill.setTexture(icon, null, texture);
	}
}
