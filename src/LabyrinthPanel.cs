/*
 * Panel hosting the labyrinth screen. Awake publishes it as the static instance and announces
 * "OnOpenLabyrinth"; OnDestroy clears the instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LabyrinthPanel : Panel
{
    public GameObject _Bg;

    public static LabyrinthPanel instance;

    public float scrollTime = 4.0f;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        EventManager.dispatchEvent("OnOpenLabyrinth", null);
    }

    void OnEnable()
    {
        
    }

	void OnDestroy () 
    {
        instance = null;
	}

    public override void Open()
    {
        gameObject.SetActive(true);
    }

    public override void Close()
    {
        gameObject.SetActive(false);
        // Closing the panel also closes chat if it is open.
        if (ChatObject.IsOpened)
            ChatObject.CloseChat();
    }

    /// <summary>
    /// Glides _Bg from its current spot to a random point within ±90 on x and y over scrollTime
    /// seconds, then starts itself again, so it wanders without end.
    /// </summary>
    IEnumerator BgScroll()
    {
        Vector3 from = _Bg.transform.localPosition;
        Vector3 to = new Vector3(Utils.RandomRange(-90, 90), Utils.RandomRange(-90, 90), 0);
        float t = 0.0f;
        float p = 0.0f;
        while (p < 1.0f)
        {
            _Bg.transform.localPosition = Vector3.Lerp(from, to, p);
            t += Time.deltaTime;
            p = Mathf.Clamp01(t / scrollTime);

            yield return null;
        }

        this.StartCoroutine(this.BgScroll());
    }
}
