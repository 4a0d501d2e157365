/*
 * Stand-alone effect test scene: Awake sets up settings, UI panels and networking, then starts a
 * test asset download and polls it each frame. Once assets report loaded, the scene fills the
 * inventory with every weapon and armor from the data tables and asks the EffectTestBattle
 * component to prepare a battle. LogCallback formats log messages into loglist.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// 이펙트 테스트!!!!!!!!!!!!!!!!!!!!!!!!!!!!
public class EffectTestScene : Scene
{
    DungeonPanel panelDungeon;
    DungeonParty panelDungeonParty;

    public List<string> loglist = new List<string>();

    public EffectTestScene()
    {
    }

    void Awake()
    {
        GameSetting.Init();

        AutoResolution.ResolutionView();
        NGUIScene.ResetNGUI();

        ClientNet.InitNet();

        panelDungeon = DungeonPanel.Create();
        panelDungeon.ShowMiniMap(false);

        panelDungeonParty = DungeonParty.Create();
        // A developer opens this scene by itself: the game data is fetched first and InitScene runs
        // once it is loaded.
        ResourceDB.TestDownload();
        StartCoroutine(WaitForAssetDownload());
    }

    IEnumerator WaitForAssetDownload()
    {
        while (true)
        {
            // Shows download progress on the dungeon panel every frame until loading finishes.
            panelDungeon.infoLabel.text = "Data Loading.... " + ResourceDB.LoadingPrgsPage;
            if (ResourceDB.IsLoadedAssets)
            {
                panelDungeon.infoLabel.text = string.Empty;
                InitScene();
                // Breaking ends the coroutine, so InitScene runs only once.
                break;
            }
            yield return null;
        }
    }

    void InitScene()
    {
        GameSetting.IsEffectToolScene = true;

        // Clearing first leaves only the table items added below.
        PlayerInventory.Clear();
        for (int i = 0; i < WeaponData.WeaponInfoList.Count; i++)
        {
            WeaponInfo data = WeaponData.WeaponInfoList[i];
            // The list index becomes the item's second argument, so weapon and armor numbering
            // both start at "0".
            WeaponItem item = new WeaponItem(data.Id, i.ToString(), ItemCategory.Equipment, "Weapon", data.Id);

            item.AttackId = data.AttackID;
            // Uses each table's minimum values for attack, defence and crit.
            item.ATK = data.AttackMin;
            item.DEF = data.DefenceMin;
            item.CRI = data.CriMin;

            PlayerInventory.AddItem(item, false);
            TELSAVAN.LogWarning(item.ToString());
        }

        for (int i = 0; i < ArmorData.ArmorInfoList.Count; i++)
        {
            ArmorInfo data = ArmorData.ArmorInfoList[i];
            ArmorItem item = new ArmorItem(data.Id, i.ToString(), ItemCategory.Equipment, "Armor", data.Id);
            PlayerInventory.AddItem(item, false);
        }

        // EffectTestBattle must sit on this same GameObject; otherwise the scene logs an error and
        // no battle is prepared.
        EffectTestBattle battle = GetComponent<EffectTestBattle>();
        if (battle == null)
        {
            TELSAVAN.LogError("Battle Manager is Null!!!");
            return;
        }

        battle.PrepareBattle();
    }

    void LogCallback(string condition, string stackTrace, LogType type)
    {
        // Warnings get a "Warning" prefix; every other log type, errors included, is tagged "Log".
        if (type == LogType.Warning)
            loglist.Add("CB(Warning) =  " + condition + " @@@@@ " + type.ToString());
        else
            loglist.Add("CB(Log) =  " + condition + " @@@@@ " + type.ToString());
    }
}
