/*
 * Lists labyrinth stage-clear rewards not yet claimed, in ascending stage order, and sends the
 * claim request when a row's button is used. SetDataCo filters StageClearEventData down to
 * Labyrinth entries, sorts them by stage number and skips stages whose clear info already has
 * event_reward set. It then stacks one row per remaining entry. After a successful
 * REQ_StageReward, OnClickReward marks the stage as rewarded locally, so the setData rebuild that
 * follows leaves it out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class LabyrinthClear : MonoBehaviour 
{
	public UIScrollView _scrollView;
	public LabyrinthClearSlot _slotTemplate;
	
	List<LabyrinthClearSlot> _slotList = new List<LabyrinthClearSlot>();

	int _gridHeight = 162;

	Vector3 vStartPos = new Vector3(223, 17, 0);

	void Awake()
	{
		this._slotTemplate.gameObject.SetActive(false);
		this._slotTemplate.transform.parent = this.gameObject.transform;
	}
	
	void OnDestroy()
	{
	}
	
	/// <summary>
	/// With no argument, every row is destroyed and the list is cleared. With a slot, only that row
	/// is destroyed, the rest are repositioned, and the method returns before Clear.
	/// </summary>
	void removeSlot(LabyrinthClearSlot remSlot = null)
	{
		for (int i = 0; i < this._slotList.Count; i++)
		{
			LabyrinthClearSlot userItemSlot = this._slotList[i];

			if (userItemSlot != null)
			{
				if (remSlot != null)
				{
					if (remSlot == userItemSlot)
					{
						GameObject.Destroy(userItemSlot.gameObject);
						this._slotList.Remove(userItemSlot);
						this.Reposition();
						return;
					}
				}
				else
				{
					userItemSlot.gameObject.transform.parent = null;
					GameObject.Destroy(userItemSlot.gameObject);
				}
			}
		}
		this._slotList.Clear();
	}

	public void OnClickReward(LabyrinthClearSlot slot)
	{
		ClientNet.webServer.REQ_StageReward(slot._stageClearInfo.Stage, "Labyrinth", (int rcode, JSONObject data) =>
		{
			if (rcode == 0)
			{
				popItemGetList.pop(data, LocalizeManager.Translate("보상을 받았습니다."));
				UI_Utill.RecvReward(data);

				LabyrinthClearInfo info = PlayerHeros.GetLabyrinthClearInfo(slot._stageClearInfo.Stage);
				// Setting this flag locally is what makes the rebuild below skip the claimed
				// stage.
				info.event_reward = true;

				// Rebuilds the whole list rather than removing one row, so the order and filtering
				// are applied again.
				this.setData();
                MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<PopEvent>());
			}
		});
	}

    public float AddToScroll(GameObject slot, float yPos)
    {
		Transform tr = slot.transform;
		tr.parent = this._scrollView.gameObject.transform;

		Vector3 pos = tr.localPosition;
        pos.x = this.vStartPos.x;
		pos.y = this.vStartPos.y + yPos;
		tr.localPosition = pos;

		tr.localRotation = Quaternion.identity;
		tr.localScale = Vector3.one;

		slot.layer = this._scrollView.gameObject.layer;

		return pos.y - vStartPos.y;
	}

	/// <summary>
	/// Row i is moved to y = 17 - 162*i, matching the spacing AddToScroll used when the rows were
	/// built.
	/// </summary>
	void Reposition()
	{
		for (int i = 0; i < this._slotList.Count; i++)
		{
			LabyrinthClearSlot slot = this._slotList[i];

			Vector3 pos = slot.gameObject.transform.localPosition;
            pos.x = this.vStartPos.x;
            pos.y = this.vStartPos.y - (this._gridHeight * i);;
			slot.gameObject.transform.localPosition = pos;
		}
	}

	public void setData()
	{
		this.StartCoroutine(this.SetDataCo());
	}

    IEnumerator SetDataCo()
    {
        WaitPrgs.show();
        this.removeSlot();
        

        List<StageClearEventInfo> tmpList = new List<StageClearEventInfo>();
        foreach (var tmp in StageClearEventData.StageClearEventInfoList)
        {
            if (tmp.Type == "Labyrinth")
                tmpList.Add(tmp);
        }

        // Stage strings are parsed as integers, so "10" sorts after "9". A Stage that is not
        // numeric makes int.Parse throw.
        tmpList.Sort((StageClearEventInfo a, StageClearEventInfo b) =>
        {
            //오름차순
            return int.Parse(a.Stage).CompareTo(int.Parse(b.Stage));
        });

        float yPos = 0;
        for (int i = 0; i < tmpList.Count; i++)
        {
            StageClearEventInfo info = tmpList[i];
            if (info.Type != "Labyrinth")
                continue;

            LabyrinthClearInfo clearInfo = PlayerHeros.GetLabyrinthClearInfo(info.Stage);
            // A stage with no clear info still gets a row; the slot shows it as in progress.
            if (clearInfo != null && clearInfo.event_reward == true)
                continue;

            LabyrinthClearSlot upSlot = Instantiate(this._slotTemplate) as LabyrinthClearSlot;
            upSlot.gameObject.SetActive(true);

            upSlot.setData(info);

            this._slotList.Add(upSlot);
            yPos = this.AddToScroll(upSlot.gameObject, yPos) - this._gridHeight;

            // Waits one frame after each row while the wait indicator is shown.
            yield return null;
        }

        MonoSingleton<RedDotMgr>.instance.UpdateRedDotMono(UI_Utill.GetComponentToParent<PopEvent>(this.gameObject));
        WaitPrgs.hide();
	}
}
