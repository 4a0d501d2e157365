// The tutorial: a new character whose tutorial is not done goes through its chapters into the lobby.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Tutorial
{
    /// <summary>Touches the tutorial's talk, or the control its focus step points at, until the condition holds; ready
    /// holds back touching the talk until the screen its next step points at is there.</summary>
    static void Through(Game game, Func<bool> done, string what, Func<bool> ready = null) => Assert.True(game.Until(() =>
    {
        if (AutoFade.isFading) return done();
        var dialog = Object.FindObjectOfType<TutorialDialog>();
        if (dialog != null && dialog.gameObject.activeSelf && TutorialManager.PrgsConvType == "text" && (ready == null || ready())) dialog.OnTouch();
        var focus = Object.FindObjectOfType<TutorialFocus>();
        if (focus != null && focus.gameObject.activeSelf && TutorialFocus.IsFocus)
        {
            string step = TutorialManager.PrgsEvent;
            focus.SendMessage("OnBtnTouched");
            // The placeholder controls carry no click wiring: the touched control's own handler, as its button runs it.
            switch (step)
            {
                case "DungeonButton": LobbyMain.instance.OnClick_Dungeon(); break;
                case "DungeonInfo_Enter": Object.FindObjectOfType<DungeonInfoDialog>().OnEnter(); break;
                case "DungeonEnter": Object.FindObjectOfType<PopDungeonParty>().OnClickEnter(); break;
                case "TalkToToby": Object.FindObjectOfType<NPCDialogBox>().OnClick_Func2(); break;
                case "RareItem": Object.FindObjectOfType<LotteryItem>().OnClickRare(); break;
                case "CristalMirror": Object.FindObjectOfType<LotteryUnit>().OnClickRare(); break;
                case "OKBtn": game.Popup.OnOK(); break;
                case "CloseBtn": Object.FindObjectOfType<LotteryUnit>().OnClickBackBtn(); break;
            }
        }
        return done();
    }, 3000), what + " (at " + TutorialManager.PrgsEvent + "); the game logged last:\n" + string.Join("\n", game.Log.Where(l => !l.Contains("Atlas")).TakeLast(25)));

    [Fact]
    public void ANewCharacterGoesThroughTheTutorialIntoTheLobby()
    {
        using var device = new Device();
        device.Server.Tutorial = true;
        device.Run(game =>
        {
            game.Join("tuto1", "pw1234");
            game.Enter("Create");
            game.Wait(() => game.Logged("Selected Class"), "no class selected");
            game.Tap("panelNewCreate", "OnClick_OK");
            game.Wait(() => Application.loadedLevelName == "Tutorial" && game.Logged("Tutorial Start = 1"), "the tutorial scene never started chapter 1", 900);
            // Chapter 1: the battle of the allies the tutorial lends, fought to its end, then the lobby's equipment draw, its
            // menu, the world map's first stage and its party popup into the stage.
            Through(game, () => Application.loadedLevelName == "Lobby" && TutorialManager.IsPrgsEvent("RareItem"), "the battle never led to the lobby");
            Assert.All(TutorialScene.EnemyTeam, e => Assert.True(e.Status.IsDie));
            // The lobby's talk asks for Toby's equipment summon, whose rare draw is the tutorial's free one (/tutorial_item).
            game.Tap("LobbyMain", "OnClick_SummonItem");
            Through(game, () => Application.loadedLevelName == "GachaEffect", "the tutorial's item draw never ran");
            Assert.StartsWith("{\"rcode\":0,", game.Reply("/tutorial_item"));
            game.Wait(() => !AutoFade.isFading, "the draw's scene never faded in", 900);
            game.Tap("GachaEffectScene", "OnBtnSkip");
            Through(game, () => Application.loadedLevelName == "Lobby" && TutorialManager.IsPrgsEvent("MainButton"), "the draw never led back to the lobby's chapter");
            Through(game, () => Application.loadedLevelName == "Dungeon_Forest" && TutorialManager.ms_TutorialId == 2, "chapter 1 never led into the first stage",
                () => Object.FindObjectOfType<PopDungeonParty>() != null || (GameObject.Find("Concepts/1/1") != null && Object.FindObjectOfType<DungeonInfoDialog>() == null));
            Assert.Equal(25, PlayerHeros.CurStamina);
            // Out of the stage by the options, back to the lobby by the world map's town button: its chapter starts.
            game.Wait(() => !AutoFade.isFading && game.Logged("DUNGEON ENTER!!!"), "the stage never started", 900);
            game.Tap("panelDungeon", "OnClick_Option");
            game.Tap("LobbyOptionMain", "OnClickExitDungeon");
            game.Popup.OnOK();
            game.Wait(() => Application.loadedLevelName == "Worldmap" && !AutoFade.isFading, "the options never led out of the stage", 900);
            Object.FindObjectOfType<WorldmapScene>().OnBtnTown();
            game.Wait(() => Application.loadedLevelName == "Lobby" && game.Logged("Tutorial Start = 2"), "the lobby's chapter never started", 900);
            Assert.False(ClientNet.webSocket.LobbyIsCompleteEntry);
            // Chapter 2: Toby's summon button, then the crystal mirror's free draw (/tutorial_monster).
            Through(game, () => TutorialManager.IsPrgsEvent("TalkToToby"), "the chapter never asked for Toby");
            LobbyScene.GetNpc("Toby").TalkButton.GetComponentInChildren<UIButton>(true).onClick.ForEach(d => d.Execute());
            game.Wait(() => Object.FindObjectOfType<NPCDialogBox>()?.lalDialog.text.Length > 0 && !AutoFade.isFading, "Toby never talked");
            Func<bool> mirror = () => Object.FindObjectOfType<LotteryUnit>() != null;
            Through(game, () => mirror() && !AutoFade.isFading && TutorialManager.PrgsConvType == "text", "Toby's summon button never opened the mirror", () => false);
            // Touched before its step asks for it, the mirror draws nothing: in the tutorial only that step draws.
            Object.FindObjectOfType<LotteryUnit>().OnClickRare();
            game.Until(() => false, 10);
            Assert.Null(game.Popup);
            Through(game, () => Application.loadedLevelName == "GachaEffect", "the tutorial's draw never ran", mirror);
            Assert.StartsWith("{\"rcode\":0,\"data\":{\"monster\":[", game.Reply("/tutorial_monster"));
            game.Until(() => false, 30);
            game.Tap("GachaEffectScene", "OnBtnSkip");
            game.Wait(() => Application.loadedLevelName == "Lobby" && !AutoFade.isFading && Object.FindObjectOfType<popItemGetList>() != null, "the draw never led back to the lobby's list of it", 900);
            Object.FindObjectOfType<popItemGetList>().OnClickConfirm();
            Through(game, () => TutorialManager.IsPrgsEvent("MainButton"), "the mirror was never closed", mirror);
            Through(game, () => TutorialManager.ms_State == TutorialState.Complete, "chapter 2 never ended");
            game.Wait(() => game.Reply("/quest_end")?.Contains("crystal") == true, "the last chapter's quest never ended");
            // The chapter's last step loads the lobby again, which is now entered as usual.
            game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry && !AutoFade.isFading, "the lobby was never entered after the tutorial", 900);
        });
    }
}
