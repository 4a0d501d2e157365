/*
 * Builds the labyrinth stage map inside a scrolling NGUI grid. It creates one PopLabyrinth node
 * per map data entry plus a boss node. A helper transform walks the layout: it turns by each
 * node's NextDir, steps 200 units, and leaves a connector line for every step. A background is
 * then sized to reach the last node. InitData scrolls the grid toward the player's next stage and
 * marks cleared stages, the player and friends on the nodes. Clear runs first on every rebuild
 * because nodes, lines and nextDirList are all regenerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LabyrinthMap : Panel
{
    public UIScrollView _scrollView;
    public UIGrid _scrollGrid;

    /// <summary>
    /// Invoked once when InitData finishes and then set to null, so a listener must register again
    /// to hear about a later rebuild.
    /// </summary>
    public Action On_EndInitData;

    /// <summary>
    /// Scratch transform used as a drawing cursor during layout; it is created on demand and
    /// destroyed at the end of InitData.
    /// </summary>
    GameObject node;

    /// <summary>
    /// Index i holds the node whose data was fetched for Id i + 1; the final entry is the boss
    /// node.
    /// </summary>
    List<PopLabyrinth> PopLabyrinthList = new List<PopLabyrinth>();
    List<GameObject> LineList = new List<GameObject>();
    /// <summary>
    /// Refilled during layout with each regular node's NextDir, in node order; the boss has no
    /// entry.
    /// </summary>
    public List<int> nextDirList = new List<int>();

    void Update()
    {
        // Pressing Z writes nextDirList back into the current nodes' Info.NextDir, for every node
        // but the boss, and then runs InitData again.
        if (Input.GetKeyDown(KeyCode.Z))
        {
            for (int i = 0; i < PopLabyrinthList.Count - 1; ++i)
                PopLabyrinthList[i].Info.NextDir = nextDirList[i];
            StartCoroutine(InitData());
        }
    }

    // Use this for initialization
    void Start()
    {
		StartCoroutine(InitData());
    }

    public IEnumerator InitData()
    {
        // 정보초기화
        Clear();

        // 맵데이터를 받아와서 Prefab으로 생성
        for (int i = 0; i < LabyrinthMapData.LabyrinthMapInfoList.Count; ++i)
            CreateLabyrinth(i);

        // 보스.
        CreateLabyrinth(-1);
        // 노드
        if (node ==null)
        {
            node = new GameObject();
            node.layer = LayerMask.NameToLayer("NGUI");
        }
        // The first node is pinned at (200, 350), and every later position is derived from it.
        PopLabyrinthList[0].transform.localPosition = new Vector3(200, 350, 0);
        node.transform.rotation = PopLabyrinthList[0].transform.rotation;
        node.transform.localPosition = PopLabyrinthList[0].transform.localPosition;

        for (int i = 1; i < PopLabyrinthList.Count; ++i)
        {
            nextDirList.Add(PopLabyrinthList[i - 1].Info.NextDir);

            // Worked example: a NextDir of 0 places the next node 200 units along +x. A NextDir of
            // 90 turns the cursor a quarter turn about z, so from an unrotated node the step goes
            // 200 units along +y.
            node.transform.Rotate(0, 0, PopLabyrinthList[i - 1].Info.NextDir);
            node.transform.localPosition += node.transform.right * 200;
            PopLabyrinthList[i].transform.localPosition = node.transform.localPosition;

            // The line is anchored at the previous node and takes the cursor's rotation, so it
            // points toward the node just placed.
            DrawLine(PopLabyrinthList[i - 1].transform.localPosition, node.transform.rotation);

            // The cursor resets to the new node's own rotation, so each NextDir turns relative to
            // that node instead of adding up along the path.
            node.transform.rotation = PopLabyrinthList[i].transform.rotation;
            node.transform.localPosition = PopLabyrinthList[i].transform.localPosition;
        }

        // The boss node is flagged as last, so selecting it shows the end message instead of
        // entering.
        PopLabyrinthList[PopLabyrinthList.Count - 1].Deactivate();

        // The background width follows the last node's x; a boss at x 3000 gives a width of 3196.
        int bgWidth = DrawBg(PopLabyrinthList[PopLabyrinthList.Count - 1].transform.localPosition);

        int start_x = -640;
        int clear_stage = 0;
        // The focus is the next unplayed stage, except where that would reach the boss; there it
        // stays on LabyrinthClear. With 21 nodes, LabyrinthClear 5 focuses index 6, while
        // LabyrinthClear 19 focuses index 19.
        if (PlayerHeros.LabyrinthClear + 2 >= PopLabyrinthList.Count)
        {
            clear_stage = PlayerHeros.LabyrinthClear;
        }
        else
            clear_stage = PlayerHeros.LabyrinthClear + 1;

        int offset_x = (int)( PopLabyrinthList[clear_stage].transform.localPosition.x - PopLabyrinthList[0].transform.localPosition.x);
        TELSAVAN.LogWarning(offset_x);

        // Scrolling only begins from index 6. The net result is start_x = -offset_x, clamped so
        // the view does not pass the background's end. Example: offset_x 1400 and bgWidth 2000
        // give -1400, which is clamped to bg_x -1360.
        if(clear_stage >= 6)
        {
            start_x -= offset_x - 640;
            int bg_x = (bgWidth - 1280 + 640) * -1;
            if (start_x < bg_x)
                start_x = bg_x;
        }

        // The grid is placed first; nodes are marked only after that.
        yield return StartCoroutine(UpdateGrid(start_x));

        UpdateLabyrinthInfo();

        if ( node != null )
            GameObject.Destroy( node );
            // The cursor is nulled so the next InitData creates a fresh one.
            node = null;

        yield return new WaitForSeconds(0.1f);

        if (On_EndInitData != null)
        {
            On_EndInitData();
            On_EndInitData = null;
        }
    }

    void Clear()
    {
        for (int i = 0; i < PopLabyrinthList.Count; ++i )
            GameObject.Destroy( PopLabyrinthList[i].gameObject );
        PopLabyrinthList.Clear();

        for (int i = 0; i < LineList.Count; ++i)
            GameObject.Destroy(LineList[i]);
        LineList.Clear();

        nextDirList.Clear();
    }

    void CreateLabyrinth(int idx)
    {
        // Each call instantiates a new node under the grid; regular nodes get data by 1-based Id,
        // so idx 0 reads Id 1.
        GameObject popLabyrinthPref = (GameObject)Resources.Load("Prefabs/Labyrinth/PopLabyrinth", typeof(GameObject));
        popLabyrinthPref = NGUITools.AddChild(_scrollGrid.gameObject, popLabyrinthPref);

        PopLabyrinth popLabyrinth = popLabyrinthPref.GetComponent<PopLabyrinth>();

        if (idx >= 0)
        {
            int id = idx + 1;
            popLabyrinth.Info = LabyrinthMapData.GetData(id);
            PopLabyrinthList.Add(popLabyrinth);
        }
        else //보스 스테이지
        {
            // The boss has no map data entry, so it gets a fresh info with no turn and the Id
            // after the last regular stage. That Id is only correct if the boss is created after
            // all regular nodes.
            popLabyrinth.Info = new LabyrinthInfo();
            popLabyrinth.Info.NextDir = 0;
            popLabyrinth.Info.Id = PopLabyrinthList.Count + 1;
            PopLabyrinthList.Add(popLabyrinth);
        }

        // The Id replaces "Clone" in the instance name, and the node waits at (-100, -100) until
        // InitData positions it.
        popLabyrinthPref.gameObject.name = popLabyrinthPref.gameObject.name.Replace("Clone", popLabyrinth.Info.Id.ToString());
        popLabyrinthPref.transform.localPosition = new Vector3(-100, -100, 0);
    }

    int DrawBg(Vector3 endPos)
    {
        GameObject popLabyrinthBg = (GameObject)Resources.Load("Prefabs/Labyrinth/LabyrinthBg", typeof(GameObject));
        popLabyrinthBg = NGUITools.AddChild(_scrollGrid.gameObject, popLabyrinthBg);
        popLabyrinthBg.gameObject.name = "bg";
        popLabyrinthBg.transform.localPosition = new Vector3(0, 360, 0);

        UISprite bgSprite = popLabyrinthBg.GetComponent<UISprite>();
        bgSprite.depth = 0;
        bgSprite.width = (int)endPos.x + 196;

        return bgSprite.width;
    }

    void DrawLine(Vector3 localPosition, Quaternion rotation)
    {
        GameObject prefab = (GameObject)Resources.Load("Prefabs/Labyrinth/LabyrinthLine", typeof(GameObject));
        prefab = NGUITools.AddChild(_scrollGrid.gameObject, prefab);
        prefab.gameObject.name = "line";

        prefab.transform.rotation = rotation;
        prefab.transform.localPosition = localPosition;

        LineList.Add(prefab);
    }

    /// <summary>
    /// Maps a 1-based stage Id to its node; 0 yields null, and an Id above the node count throws.
    /// </summary>
    PopLabyrinth GetLabyrinth(int id)
    {
        if (id == 0)
            return null;

        return PopLabyrinthList[id - 1];
    }

    IEnumerator UpdateGrid(int start_x)
    {
        // Waits one frame, then moves the grid to start_x and resets the scroll view position and
        // its clip offset so the map shows from there.
        yield return null;
        _scrollGrid.transform.localPosition = new Vector3(start_x, -360, 0);
        _scrollView.transform.localPosition = Vector3.zero;
        _scrollView.GetComponent<UIPanel>().clipOffset = Vector2.zero;
    }

    /// <summary>
    /// Resets every node, marks the first LabyrinthClear nodes as cleared, puts the player's face
    /// on the stage after them and adds a friend marker on each friend's next stage. Example:
    /// LabyrinthClear 3 clears indices 0 to 2 and places the player on Id 4.
    /// </summary>
    public void UpdateLabyrinthInfo()
    {
        for (int i = 0; i < PopLabyrinthList.Count; ++i)
            PopLabyrinthList[i].InitData();

        //주인공
        for (int i = 0; i < PlayerHeros.LabyrinthClear; ++i)
        {
            PopLabyrinthList[i].LabyrinthClear();
        }

        PopLabyrinth label = GetLabyrinth(PlayerHeros.LabyrinthClear + (1));
        if (label)
            label.PlayOnPlayer(PlayerHeros.Player);

        //친구들
        for(int i = 0; i < PlayerFriends.FriendList.Count; ++i)
        {
            label = GetLabyrinth(PlayerFriends.FriendList[i].Status.LabyrinthClear + (1));
            if (label)
                label.FriendOnPlay(PlayerFriends.FriendList[i]);
        }
    }
}
