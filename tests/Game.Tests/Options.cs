// The options: sound and push choices kept across starts, coupons, logout, retiring the account, and
// the reminders scheduled when the game pauses; each through the game's own option popups.
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests;

public class Options
{
    /// <summary>The lobby's option button, then its game options popup, set up after its short delay.</summary>
    static void GameOptions(Game game)
    {
        // The first tap opens the lobby's options and the second opens its game options. The five
        // counts after them let the popup finish its delayed setup before any of its buttons is
        // tapped.
        game.Tap("LobbyMain", "OnClick_Option");
        game.Tap("LobbyOptionMain", "OnClickGameOption");
        game.Until(() => false, 5);
    }

    /// <summary>Opens the coupon popup, types the code on the device keyboard and sends it; the popup's reply.</summary>
    static JsonNode Coupon(Game game, string code)
    {
        GameOptions(game);
        game.Tap("GameOptionLobby", "OnClickCoupon");
        game.Tap("PopCoupon", "On_ClickInput");
        // Typing must report success, or the test stops before the code is sent.
        Assert.True(EngineLoop.TypeOnKeyboard(code));
        game.Until(() => false, 2);
        // The served count is read before sending. The wait therefore ends only on a reply after
        // this tap, not on an earlier /coupon_use reply. The popup must also have closed.
        int before = game.Served.Count;
        game.Tap("PopCoupon", "On_BtnOK");
        game.Wait(() => game.Served.Count > before && game.Reply("/coupon_use") != null && GameObject.Find("PopCoupon") == null, "the coupon was never answered");
        return JsonNode.Parse(game.Reply("/coupon_use"));
    }

    static void Ok(Game game)
    {
        // Closes the next message box and lets two counts pass, so the following tap meets no box.
        game.Wait(() => game.Popup != null, "no message box");
        game.Popup.gameObject.SendMessage("OnOK");
        game.Until(() => false, 2);
    }

    [Fact]
    public void SoundAndPushChoicesAndTheVolumesAreKeptAcrossStarts()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("sound", "pw");
            GameOptions(game);
            // Music starts unmuted. The toggle's own click and the popup's handler are both
            // tapped, and the music is then muted.
            Assert.False(AudioLive.muteBgm);
            game.Tap("_toggleBgm", "OnClick");
            game.Tap("GameOptionLobby", "OnClickBgmToggle");
            Assert.True(AudioLive.muteBgm);
            // The slider values are set directly. The second start reads 0.5 and 0.25 back as the
            // volumes, so these slider changes must reach what is stored.
            GameObject.Find("_bgmSlider").GetComponent<UISlider>().value = 0.5f;
            GameObject.Find("_sfxSlider").GetComponent<UISlider>().value = 0.25f;
            game.Tap("GameOptionLobby", "OnClickPush");
            // Only the full-stamina push is switched off. The second start checks that it reads
            // false while the skill point push keeps its default of true.
            game.Tap("pushStaminaMax", "OnClick");
            game.Tap("PopPushOption", "OnClickClose");
            game.Tap("GameOptionLobby", "OnClickClose");
        });
        // A second start on the same device. Every check here reads what the first start stored
        // when its popups closed.
        device.Run(game =>
        {
            game.Ready();
            Assert.True(AudioLive.muteBgm);
            Assert.Equal((0.5f, 0.25f), (AudioLive.bgmVolume, AudioLive.fxVolume));
            Assert.False(ExtendPlayerPrefs.GetBool("pushStaminaMax", true));
            Assert.True(ExtendPlayerPrefs.GetBool("pushSkillPointMax", true));
        });
    }

    [Fact]
    public void PauseSchedulesTheRemindersThatAreOnAndResumeClearsThem()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("pause", "pw");
            EngineLoop.Pause(true);
            game.Until(() => false, 1);
            // A pause with full stamina logs no "LocalPush 555" line.
            Assert.False(game.Logged("LocalPush 555"));     // stamina is full: nothing to remind of

            // With stamina three below its maximum, the next pause must log the stamina reminder
            // with its delay.
            PlayerHeros.CurStamina = PlayerHeros.MaxStamina - 3;
            EngineLoop.Pause(true);
            game.Until(() => false, 1);
            Assert.True(game.Logged("LocalPush 555 in 10"));   // three points of 360 s each

            // Resuming first and clearing the log means the checks below see only what the next
            // pause logs.
            EngineLoop.Pause(false);
            game.Log.Clear();
            GameOptions(game);
            game.Tap("GameOptionLobby", "OnClickPush");
            // The full-stamina push is switched off here. The next pause then logs a clear and no
            // 555 reminder, although stamina is still three short.
            game.Tap("pushStaminaMax", "OnClick");
            game.Tap("PopPushOption", "OnClickClose");
            EngineLoop.Pause(true);
            game.Until(() => false, 1);
            Assert.True(game.Logged("LocalPush cleared"));
            Assert.False(game.Logged("LocalPush 555"));
        });
    }

    [Fact]
    public void CouponGivesItsRewardOnceAndRefusesEmptyUnknownOrUsedCodes()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("coupon", "pw");
            // Even an empty code is sent. The refusal is the message field of the server's reply.
            Assert.Equal("enter a coupon code", (string)Coupon(game, "")["message"]);
            Ok(game);
            Assert.Equal("unknown coupon code", (string)Coupon(game, "NOPE-NOPE-NOPE-NOPE")["message"]);
            // The box shows the server's message unchanged.
            Assert.Equal("unknown coupon code", game.Popup._msg.text);
            Ok(game);
            int gold = PlayerHeros.Gold;
            // The reply has rcode 0, and its data.gold is the gold read before plus 500.
            JsonNode used = Coupon(game, "GIFT-GOLD-0000-0001");
            Assert.Equal(0, (int)used["rcode"]);
            Assert.Equal(gold + 500, (int)used["data"]["gold"]);
            Ok(game);
            // The same code typed without dashes is refused as already used, so it counts as the
            // same coupon.
            Assert.Equal("this coupon was already used", (string)Coupon(game, "GIFTGOLD00000001")["message"]);
        });
    }

    [Fact]
    public void LogoutGoesBackToLoginAndTheSavedLoginWorksAgain()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("logout", "pw");
            string charId = PlayerHeros.Player.Status.CHARID;
            GameOptions(game);
            game.Tap("GameOptionLobby", "OnClickLogout");
            game.Wait(() => Application.loadedLevelName == "Login", "logout never went back to Login");
            // Logout clears USN. The saved login then reaches the lobby with the same CHARID as
            // before.
            Assert.Equal("", UserAccount.USN);
            game.Ready();
            game.Tap("LoginScene", "OnBtnLogin");
            game.Tap("PopIDAndPW", "OnBtnLogin");
            game.Enter("Lobby");
            Assert.Equal(charId, PlayerHeros.Player.Status.CHARID);
            // The achievements answer an account that is not a Google one with the text table's line.
            game.Tap("LobbyMain", "OnClick_Option");
            game.Tap("LobbyOptionMain", "OnBtnAchievement");
            Assert.Equal("구글 계정으로 로그인해야 업적을 볼 수 있습니다.", game.Popup._msg.text);
        });
    }

    [Fact]
    public void RetiringRemovesTheAccountAndItsIdIsThenRefused()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.NewPlayer("retire", "pw");
            GameOptions(game);
            game.Tap("GameOptionLobby", "OnClickRetire");
            // Three boxes are confirmed in order: two before /user_secede is sent and one after
            // its reply. Only after the last one does the game ask to quit.
            Ok(game);
            Ok(game);
            game.Wait(() => game.Reply("/user_secede") != null, "the retirement was never sent");
            Ok(game);
            Assert.True(EngineLoop.QuitRequested);
        });
        device.Run(game =>
        {
            // The second start tries the retired id with its old password. The box must show the
            // server's refusal text.
            game.Ready();
            game.Tap("LoginScene", "OnBtnLogin");
            game.Type("inputID", "retire");
            game.Type("inputPW", "pw");
            game.Tap("PopIDAndPW", "OnBtnLogin");
            game.Wait(() => game.Popup != null, "the old id was not refused");
            Assert.Equal("no such account", game.Popup._msg.text);
        });
    }
}
