/*
 * Score popup shown after a stage clear. Create instantiates it, and InitData stores the close
 * callback and starts counting the score up. A close click only reaches the callback after
 * counting finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LabyrinthReward : Panel
{
    public Action On_Click;

    public UILabel _lblScore;
    public GameObject _touchObj;

    bool _newscore;
    int _score;        
    
    bool _endReward;

    public static LabyrinthReward Create()
    {
        GameObject pref = NGUIScene.AddChild( "Prefabs/Labyrinth/LabyrinthReward", true );
        LabyrinthReward reward = pref.GetComponent<LabyrinthReward>();

        return reward;
    }

    public void InitData(bool newscore, int score, Action On_ClearClose)
    {
        _endReward = false;
        _touchObj.SetActive(false);
        
        _newscore = newscore;
        _score = score;
        On_Click = On_ClearClose;

		AudioLive.PlayClip("UI_StageClaer", true);

        StartCoroutine(ScoreCounting(_score));
    }

    /// <summary>
    /// Waits 1 s for the clear jingle, then counts from 0 to score over 2.5 s, updating about every
    /// 0.03 s; a score of 1000 reads about 500 after 1.25 s of counting. At the end it shows the
    /// exact value, enables the touch area and fires "OnOpenLabyrinthReward".
    /// </summary>
    IEnumerator ScoreCounting(int score)
    {
        float t = 0f;
        float p = 0f;
        float time = 2.5f;

        float _score = 0;

        //스테이지 클리어 음악 재생 시간 기다림
        yield return new WaitForSeconds(1.0f);

        AudioLive.PlayFxMusic("UI_EXPbar", true);

        while (true)
        {
            t += Time.deltaTime;
            p = Mathf.Clamp01(t / time);

            _score = Mathf.Lerp(0, score, p);
            _lblScore.text = _score.ToString("N0");

            if (_score >= score)
            {
                _lblScore.text = score.ToString("N0");
                _endReward = true;
                _touchObj.SetActive(true);
                break;
            }

             yield return new WaitForSeconds(0.03f);
        }

        AudioLive.StopFxMusic();

        EventManager.dispatchEvent("OnOpenLabyrinthReward", null);
    }

    public void OnClick_Close()
    {
        // Clicks before counting ends, or with no callback set, do nothing.
        if (_endReward && On_Click!=null)
        {
            On_Click();
        }
    }
}
