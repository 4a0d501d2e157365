/*
 * Builds the crusade route as 16 stage nodes on a horizontal scroll grid and sets each node as
 * disabled, open or cleared. InitData runs from Start, so SetOpenStage has nodes to work on only
 * after that. InitData creates the nodes with fixed ids and positions, adds the background and
 * fires On_EndInitData once. SetOpenStage records the last id and clear flag so the one-argument
 * overload can reapply them, then scrolls the view by the id.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CrusadeMap : Panel
{
    public TELSAVANScrollView _scrollView;
    public UIGrid _scrollGrid;

    public Action On_EndInitData;

    /// <summary>
    /// Set in Awake to the most recently woken map; CrusadeManager.Reset reaches the map through
    /// it.
    /// </summary>
    public static CrusadeMap instance;


    /// <summary>
    /// Last id and clear flag given to SetOpenStage, reused by the one-argument overload.
    /// </summary>
    private float _crusade_id;
    private bool _crusade_clear;

    private List<CrusadeStage> CrusadeStageList = new List<CrusadeStage>();

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        InitData();
    }

    public void InitData()
    {
        // Sixteen nodes: stages 1 to 13 plus chest nodes 4.1, 8.1 and 12.1, each placed right
        // after stage 4, 8 or 12. The list index therefore differs from the stage id: stage 1 sits
        // at index 0, stage 9 at index 10 and stage 13 at index 15.
        for (int i = 0; i < 16; ++i)
        {
            GameObject obj = (GameObject)Resources.Load( "Prefabs/Crusade/CrusadeStage", typeof( GameObject ) );
            obj = NGUITools.AddChild( _scrollGrid.gameObject, obj );
            obj.name = "stage " + i;
            CrusadeStageList.Add( obj.GetComponent<CrusadeStage>() );
        }

        CrusadeStageList[0].Init(1, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3( 165.4f, -477.6f, 0f ) );
        CrusadeStageList[1].Init(2, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3( 307.0f, -393.7f, 0f ) );
        CrusadeStageList[2].Init(3, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3(389.8f, -243.1f, 0f ) );
        CrusadeStageList[3].Init(4, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3(542.0f, -171.0f, 0f ) );
        CrusadeStageList[4].Init(4.1f, CrusadeStage.StageType.chest, CrusadeStage.StageState.Disable, new Vector3(677.3f, -260.3f, 0f ) );
        CrusadeStageList[5].Init(5, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3(704.4f, -431.4f, 0f ) );
        CrusadeStageList[6].Init(6, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3(763.1f, -573.5f, 0f ) );
        CrusadeStageList[7].Init(7, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3(924.0f, -599.3f, 0f ) );
        CrusadeStageList[8].Init(8, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3(1049.5f, -514.8f, 0f ) );
        CrusadeStageList[9].Init(8.1f, CrusadeStage.StageType.chest, CrusadeStage.StageState.Disable, new Vector3(1107.9f, -368.5f, 0f ) );
        CrusadeStageList[10].Init(9, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3(1157.4f, -228.0f, 0f ) );
        CrusadeStageList[11].Init(10, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3(1303.0f, -189.0f, 0f ) );
        CrusadeStageList[12].Init(11, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3(1435.0f, -310.0f, 0f ) );
        CrusadeStageList[13].Init(12, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3(1578.0f, -397.0f, 0f ) );
        CrusadeStageList[14].Init(12.1f, CrusadeStage.StageType.chest, CrusadeStage.StageState.Disable, new Vector3(1744.0f, -435.0f, 0f ) );
        CrusadeStageList[15].Init(13, CrusadeStage.StageType.Stage, CrusadeStage.StageState.Disable, new Vector3(1744.0f, -1000.0f, 0f ) );

        GameObject objBg = (GameObject)Resources.Load( "Prefabs/Crusade/CrusadeMapBg", typeof( GameObject ) );
        objBg = NGUITools.AddChild( _scrollGrid.gameObject, objBg );
        objBg.gameObject.name = "bg";
        objBg.transform.localPosition = new Vector3( 0, 0, 0 );
        UISprite bgSprite = objBg.GetComponent<UISprite>();
        bgSprite.depth = 0;
        bgSprite.width = 1880;

        InitScrollGrid();

        // Fired once and then cleared, so a listener is not called again.
        if (On_EndInitData != null)
        {
            On_EndInitData();
            On_EndInitData = null;
        }
    }

    /// <summary>
    /// Reapplies the last id and clear flag, using get_reward as the chest flag.
    /// </summary>
    public void SetOpenStage( bool get_reward )
    {
        SetOpenStage( _crusade_id, _crusade_clear, get_reward );
    }
    
    /// <summary>
    /// Stages after 4, 8 and 12 hold a chest node. With id 4 and clear set, the chest opens; if
    /// chest is also set, stage 5 opens. Clearing stage 13 opens no further node.
    /// </summary>
    public int SetOpenStage(float id, bool clear, bool chest)
    {
        // Every node is reset to Disable first. The node matching id is then set by the flags, and
        // every node with a lower id is marked Clear. Example: id 8 with clear and chest marks
        // index 8 and chest 8.1 Clear, opens stage 9 and clears all earlier nodes, including chest
        // 4.1.
        _crusade_id = id;
        _crusade_clear = clear;

        for (int i = 0; i < CrusadeStageList.Count; ++i)
        {
            CrusadeStageList[i].stageState = CrusadeStage.StageState.Disable;
        }

        for (int i = 0; i < CrusadeStageList.Count; ++i)
        {
            // Exact float equality matches because the ids come from the same float literals used
            // in InitData.
            if (CrusadeStageList[i].CrusadeId == id)
            {
                if (id == 4.0f || id == 8.0f || id == 12.0f)
                {
                    if (!clear && !chest)
                    {
                        CrusadeStageList[i].stageState = CrusadeStage.StageState.Open;
                    }
                    else if (clear && !chest)
                    {
                        CrusadeStageList[i].stageState = CrusadeStage.StageState.Clear;
                        CrusadeStageList[i + 1].stageState = CrusadeStage.StageState.Open;
                    }
                    else if(clear && chest)
                    {
                        CrusadeStageList[i].stageState = CrusadeStage.StageState.Clear;
                        CrusadeStageList[i + 1].stageState = CrusadeStage.StageState.Clear;
                        CrusadeStageList[i + 2].stageState = CrusadeStage.StageState.Open;
                    }
                }
                else
                {
                    if (clear)
                    {
                        CrusadeStageList[i].stageState = CrusadeStage.StageState.Clear;
                        if (i + 1 < CrusadeStageList.Count)
                            CrusadeStageList[i + 1].stageState = CrusadeStage.StageState.Open;
                    }
                    else
                    {
                        CrusadeStageList[i].stageState = CrusadeStage.StageState.Open;
                    }
                }
            }
            else if (CrusadeStageList[i].CrusadeId < id)
            {
                CrusadeStageList[i].stageState = CrusadeStage.StageState.Clear;
            }
        }

        // Truncates the id, so chest ids such as 4.1 become 4 both for scrolling and in the return
        // value.
        UpdateGridPos( (int)id );

        return (int)id;
    }

    /// <summary>
    /// Stage 1 resets the grid to its start. Any other id is used directly as a list index, and
    /// that node's x is mapped to a drag amount as (x - 640) / 600. For id 5, index 5 sits at x =
    /// 704.4, giving about 0.107; for id 9, the node read is chest 8.1 at index 9.
    /// </summary>
    private void UpdateGridPos(int id)
    {
        if (id == 1)
        {
            InitScrollGrid();
            return;
        }

        Vector3 pos = CrusadeStageList[id].gameObject.transform.localPosition;
        float dragAmount = (pos.x - 640.0f) / 600.0f;
        _scrollView.SetDragAmount( dragAmount, 0, false );
    }

    /// <summary>
    /// Returns the map to its starting view: the grid goes back to (-640, 360), and the scroll view
    /// position and the panel's clip offset are zeroed.
    /// </summary>
    private void InitScrollGrid()
    {
        _scrollGrid.transform.localPosition = new Vector3( -640f, 360f, 0f );
        _scrollView.transform.localPosition = Vector3.zero;
        _scrollView.GetComponent<UIPanel>().clipOffset = Vector2.zero;
    }
}
