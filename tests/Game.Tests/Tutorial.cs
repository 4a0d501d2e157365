// The tutorial (issue 13): a new character whose tutorial is not done goes through its chapters into the lobby.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Tutorial
{
    /// <summary>Touches the tutorial's talk, or the control its focus step points at, until the condition holds.</summary>
    static void Through(Game game, Func<bool> done, string what) => game.Wait(() =>
    {
        var dialog = Object.FindObjectOfType<TutorialDialog>();
        if (dialog != null && dialog.gameObject.activeSelf && TutorialManager.PrgsConvType == "text") dialog.OnTouch();
        var focus = Object.FindObjectOfType<TutorialFocus>();
        if (focus != null && focus.gameObject.activeSelf && TutorialFocus.IsFocus) focus.SendMessage("OnBtnTouched");
        return done();
    }, what, 3000);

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
            Through(game, () => Application.loadedLevelName == "Lobby" && game.Logged("Tutorial Start = 2"), "chapter 1 never led to the lobby's chapter");
            Assert.False(ClientNet.webSocket.LobbyIsCompleteEntry);
            Through(game, () => TutorialManager.ms_State == TutorialState.Complete, "chapter 2 never ended");
            game.Wait(() => game.Reply("/quest_end")?.Contains("crystal") == true, "the last chapter's quest never ended");
            // The chapter's last step loads the lobby again, which is now entered as usual.
            game.Wait(() => ClientNet.webSocket.LobbyIsCompleteEntry && !AutoFade.isFading, "the lobby was never entered after the tutorial", 900);
        });
    }
}
