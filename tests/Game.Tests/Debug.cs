// The debug chat commands and the effect scenes (issue 19, jobs 3 and 4): the "/dbg" commands that an operator
// account types in the lobby chat, and the effect test and effect tool scenes a developer opens by themselves.
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests;

public class Debug
{
    [Fact]
    public void EffectSceneRunsItsTestBattleAndTheToolSceneFetchesTheGameData()
    {
        using var device = new Device();
        device.Run(game =>
        {
            Application.LoadLevel("EffectScene");
            game.Wait(() => game.Logged("Player TURN START"), "the effect test battle never started", 900);
            var heroes = Object.FindObjectsOfType<CHero>();
            Assert.Equal(new[] { "Defender", "Gunner", "Magician" }, heroes.Select(h => h.Status.ID).OrderBy(s => s));
            Assert.All(heroes, h => Assert.NotNull(h.GetActionSkill()));      // the test weapons give each class its skill
            Assert.All(heroes, h => Assert.Equal(3, h.GetAllyMembers().Count(m => m != null)));   // tied to their group
            Assert.Equal(3, Object.FindObjectsOfType<CMonster>().Length);
            game.Tap("panelDungeon", "OnClick_Auto");
            game.Wait(() => game.Logged("Monster TURN END"), "the monsters never had their turn", 1500);
            game.Wait(() => game.Log.Count(l => l == "Player TURN START") == 2, "the second round never came", 600);
        });
        device.Run(game =>
        {
            Application.LoadLevel("EffectTool");
            game.Wait(() => ResourceDB.IsLoadedAssets, "the effect tool never loaded the game data", 900);
            Assert.NotNull(WeaponData.GetData("NewbieSword"));
        });
    }
}
