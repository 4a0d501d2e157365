using UnityEngine;
using System;

/// <summary>
/// The battle field's own UI: in the field the minimap, potion, option and boss auto-move
/// buttons; in a battle the auto, speed and pause buttons and the player-turn mark. The static
/// flags are read by the field and battle code of every battle scene.
/// </summary>
public class DungeonPanel : Panel
{
    public static DungeonPanel g_Inst = null;
    /// <summary>True while the pause pop-up is open.</summary>
    public static bool IsBattlePause = false;
    /// <summary>True while the hero walks the field by itself, to the drops, the monsters and last the boss.</summary>
    public static bool IsBossAutoMove = false;
    /// <summary>True while an option pop-up is open over the field.</summary>
    public static bool IsOption = false;

    public GameObject fieldUI;
    public GameObject battleUI;
    public GameObject miniMap;
    public GameObject turnIndicate;
    public GameObject PauseObj;
    public GameObject autoOn;
    public GameObject autoMoveOn;
    public UILabel speedLabel;
    public UILabel potionLabel;
    public UILabel stageLabel;
    public UILabel infoLabel;

    [HideInInspector]
    public bool isBattleUI;

    Action<bool> onAutoBattle;
    Action<float> onBattleSpeed;
    bool isAuto;
    float speed = 1f;
    int stage, maxStage;

    public static DungeonPanel Create()
    {
        GameObject go = NGUIScene.AddChild("Prefabs/Dungeon/panelDungeon", true);
        return go.GetComponent<DungeonPanel>();
    }

    protected override void Awake()
    {
        base.Awake();
        // A new battle scene starts unpaused and with auto-move off.
        g_Inst = this;
        IsBattlePause = false;
        IsBossAutoMove = false;
    }

    void OnDestroy()
    {
        if (g_Inst == this) g_Inst = null;
    }

    /// <summary>
    /// Switches between the field and the battle buttons. On entering a battle the saved auto and
    /// speed settings are handed to the battle through the callbacks, which the buttons then use.
    /// </summary>
    public void SetBattleUI(bool active, bool auto, float battleSpeed, Action<bool> onAuto, Action<float> onSpeed)
    {
        isBattleUI = active;
        fieldUI.SetActive(!active);
        battleUI.SetActive(active);
        onAutoBattle = onAuto;
        onBattleSpeed = onSpeed;
        if (!active)
        {
            turnIndicate.SetActive(false);
            return;
        }
        PauseObj.SetActive(true);
        SetAuto(auto);
        SetSpeed(battleSpeed);
    }

    void SetAuto(bool auto)
    {
        isAuto = auto;
        autoOn.SetActive(auto);
        if (onAutoBattle != null) onAutoBattle(auto);
    }

    void SetSpeed(float value)
    {
        speed = value;
        speedLabel.text = "x" + value;
        if (onBattleSpeed != null) onBattleSpeed(value);
    }

    public void OnClick_Auto()
    {
        if (onAutoBattle != null) SetAuto(!isAuto);
    }

    /// <summary>Speed goes 1x, 2x and back to 1x.</summary>
    public void OnClick_Speed()
    {
        if (onBattleSpeed != null) SetSpeed(speed >= 2f ? 1f : 2f);
    }

    public void OnClick_Pause()
    {
        if (IsBattlePause) return;
        NGUIScene.AddChild("Prefabs/UI/etc/PopBattlePause", true);
    }

    public void OnClick_Option()
    {
        IsOption = true;
        GameObject go = NGUIScene.AddChild("Prefabs/UI/Option/LobbyOptionMain", false);
        go.GetComponent<LobbyOptionMain>().SetType("dungeon");
    }

    public void ShowMiniMap(bool show)
    {
        miniMap.SetActive(show);
    }

    public void OnClick_AutoMove()
    {
        if (IsBossAutoMove)
        {
            AutoMoveOff();
            return;
        }
        if (BattleManager.IsBattle) return;
        IsBossAutoMove = true;
        autoMoveOn.SetActive(true);
        PlayerControlManager.AutoMove_ZoomIn();
        PlayerHeros.Player.AutoMoveInField();
    }

    public void AutoMoveOff()
    {
        if (!IsBossAutoMove) return;
        IsBossAutoMove = false;
        autoMoveOn.SetActive(false);
        PlayerControlManager.AutoMove_ZoomOut();
    }

    /// <summary>
    /// A potion heals the whole party; the server counts it down and sends the count left. With
    /// none left the button does nothing.
    /// </summary>
    public void OnClick_Potion()
    {
        if (PlayerHeros.CurPotion <= 0) return;
        ClientNet.webServer.REQ_PotionUse((int rcode, JSONObject data) =>
        {
            if (rcode != 0) return;
            PlayerHeros.CurPotion = (int)data["potion"].n;
            PlayerHeros.PotionRecovery();
            SetPotion(PlayerHeros.CurPotion);
        });
    }

    public void SetPotion(int count)
    {
        potionLabel.text = count.ToString();
    }

    /// <summary>Shows which of the waves of a run is being fought, as "1/5".</summary>
    public void SetBattleStage(int cur, int max)
    {
        stage = cur;
        maxStage = max;
        stageLabel.text = stage + "/" + maxStage;
    }

    public void NextBattleStage()
    {
        SetBattleStage(stage + 1, maxStage);
    }
}
