/*
 * Animates a cooldown gauge's fill. On_TurnData sets a start and a target fill, and Update lerps
 * rtGauge between them over ft seconds.
 */
using UnityEngine;

public class TurnGauge : MonoBehaviour {
	public UISprite rtGauge;
	public UISprite ztGauge;
	
	private UnityEngine.Color color;

	private float s_fillamount;
	private float t_fillamount;
	private float dt;
	private float ft;

	private bool isFlick;
	
	private int maxTurn;
	private int curTurn;
	
	
	// 처음 시작은 모두 시작지점에 배치
	void Awake()
	{
		rtGauge.fillAmount = 1f;
		ztGauge.fillAmount = 0f;
		ztGauge.gameObject.SetActive(false);

        s_fillamount = 1f;
        t_fillamount = 1f;
        dt = 0f;
        ft = 0.3f;
		isFlick = false;
	}
	
	void Update()
	{
		if (rtGauge)
		{
			dt += Time.deltaTime;
			rtGauge.fillAmount = Mathf.Lerp(s_fillamount, t_fillamount, Mathf.Clamp01(dt/ft));
		}
	}
	
	public void On_TurnData(int _curTurn, int _maxTurn)
	{
		curTurn = _curTurn;
		maxTurn = _maxTurn;
		// Setting dt to ft makes the next Update land straight on the target; only the partial
		// case resets dt for a 0.3 s slide.
		dt = ft;

		if (curTurn >= maxTurn)
		{
			s_fillamount = 1f;
			t_fillamount = 1f;
		}
		else if (curTurn <= 0)
		{
			s_fillamount = 0f;
			t_fillamount = 0f;
		}
		else
		{
			dt = 0f;
			s_fillamount = rtGauge.fillAmount; // 보라 색 보여지고 있는 값.
			// With 2 of 4 turns left, the fill slides from its current value to 0.5.
			t_fillamount = (float)curTurn/(float)maxTurn;// 타겟
		}
	}
	
	
}
