/*
 * Builds a grid with one CostumeIcon per entry in CostumeData.CostumeInfoList, reusing cells
 * matched by id on each refresh, and tracks the single selected cell. Any selection, by click or
 * by id, highlights the cell and reports its CostumeInfo through On_Select.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CostumeList : MonoBehaviour
{
    public UIGrid grid;
    public UIScrollView scrollView;
    public GameObject iconPrefab;

    private List<CostumeIcon> costumeIconList = new List<CostumeIcon>();
    private CostumeIcon selectedIcon;

    public Action<CostumeInfo> On_Select;


	void Start ()
    {
	}

    void Update()
    {
    }

    public void SetData()
    {
        foreach(var item in CostumeData.CostumeInfoList)
        {
            CostumeInfo costume = item;

            // Existing cells are found by costume id, so repeated calls refresh cells instead of
            // adding duplicates.
            CostumeIcon icon = costumeIconList.Find((CostumeIcon findicon) => { return findicon.info.Id == costume.Id; });
            if( icon == null )
            {
                GameObject node = NGUITools.AddChild(grid.gameObject, iconPrefab);
                icon = node.GetComponent<CostumeIcon>();
                icon.On_Select += OnSelectCostume;

                costumeIconList.Add(icon);
            }

            icon.SetData(costume);
        }

        grid.Reposition();
        // Deactivating then reactivating the grid makes Unity run OnDisable and OnEnable on its
        // children.
        grid.gameObject.SetActive(false);
        grid.gameObject.SetActive(true);
    }

    public void SelectFirstIcon()
    {
        // Throws on an empty list, so SetData must have run first.
        OnSelectCostume(costumeIconList[0]);
    }

    public void SelectIcon( CostumeIcon icon )
    {
        if (selectedIcon) 
            selectedIcon.SetSelected(false);

        selectedIcon = icon;

        if (selectedIcon) 
            selectedIcon.SetSelected(true);
    }

    public void OnSelectCostume( CostumeIcon icon )
    {
        SelectIcon(icon);
        // On_Select must be assigned before any selection happens.
        On_Select(icon.info);
    }

    public void UpdateIcon( string id )
    {
        CostumeIcon icon = FindIcon(id);
        if (icon) 
            icon.UpdateData();
    }

    /// <summary>
    /// Unknown ids are ignored.
    /// </summary>
    public void Select( string id )
    {
        CostumeIcon icon = FindIcon(id);
        if (icon) 
            OnSelectCostume(icon);
    }

    public CostumeIcon FindIcon( string id )
    {
        foreach (CostumeIcon icon in costumeIconList)
        {
            if (icon.info.Id == id)
            {
                return icon;
            }
        }
        return null;
    }
    
}
