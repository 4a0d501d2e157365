/*
 * Popup that lists arena history. The server response is cached in static fields along with the
 * time it arrived, so reopening within 60 seconds reuses it instead of sending a new request. Rows
 * are created one at a time by a coroutine.
 */
using UnityEngine;
using System.Collections;

public class PopArenaHistory : MonoBehaviour
{
    public UIGrid Grid;
    public GameObject ArenaHistoryUnit_Prefab;

    public static JSONObject ArenaHistroyData;
    public static float ArenaHistroyResTime = 0;

    void Start()
    {
        // A stored time of 0 means nothing is cached yet. unscaledTime is used so the age check
        // ignores the time scale.
        if (ArenaHistroyResTime == 0 || Time.unscaledTime - ArenaHistroyResTime > 60)
        {
            ClientNet.webServer.REQ_ArenaHistory(Res_ArenaHistory);
        }
        else
        {
            Res_ArenaHistory((int)ERROR_CODE.NONE, ArenaHistroyData);
        }
    }

    public void Res_ArenaHistory(int rcode, JSONObject data)
    {
        if (rcode != (int)ERROR_CODE.NONE)
        {
            return;
        }

        // The cache time is also reset when cached data is replayed through this method.
        ArenaHistroyResTime = Time.unscaledTime;
        ArenaHistroyData = data;

        StartCoroutine(CreateHistoryUnit());
    }

    IEnumerator CreateHistoryUnit()
    {
        foreach (var history in ArenaHistroyData["history"].list)
        {
            GameObject go = Instantiate(ArenaHistoryUnit_Prefab) as GameObject;
            go.transform.parent = Grid.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            ArenaHistoryUnit unit = go.GetComponent<ArenaHistoryUnit>();
            unit.SetData(history);

            Grid.Reposition();
            LocalizeManager.PrefabTranslate(unit.gameObject);

            // Rows appear 0.1 seconds apart. The grid is repositioned after each row and once more
            // at the end.
            yield return new WaitForSeconds(0.1f);
        }
        Grid.Reposition();
    }

    public void OnBtnClose()
    {
        Destroy(gameObject);
    }
}
