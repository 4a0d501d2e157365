// The game data that every start rests on: downloaded from the patch server as Base64 of LZF, its tables loaded,
// kept on the device with its version so that later starts read the saved file until the server's version moves.
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests;

public class GameData
{
    /// <summary>Rows of the patch file's table, as the server has it.</summary>
    static int Rows(string table) => JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "patch", "client_game_data.json")))["data"][table].AsArray().Count;

    /// <summary>Starts the game up to the login buttons; whether it downloaded the data, and the version it kept.</summary>
    static string Load(Game game)
    {
        game.Ready();
        Assert.Equal(Rows("HeroStatInfoList"), HeroStatData.HeroStatInfoList.Count);
        Assert.Equal(Rows("VipLoginExpRewardInfoList"), VipLoginExpRewardData.VipLoginExpRewardInfoList.Count);
        return (game.Logged("client_game_data_v") ? "downloaded v" : "saved v") + ExtendPlayerPrefs.GetInt("JsonDataVersion");
    }

    [Fact]
    public void DownloadedOnceThenReadFromTheSavedFileUntilTheServerVersionChanges()
    {
        using var device = new Device();
        string data = Path.Combine(device.Root, "data");
        Assert.Equal("downloaded v1", device.Run(Load));
        Assert.True(File.Exists(Path.Combine(data, "client_game_data_v1.lzf")));
        Assert.Equal("saved v1", device.Run(Load));

        device.Server.ClientDataNumber = 2;
        Assert.Equal("downloaded v2", device.Run(Load));
        Assert.True(File.Exists(Path.Combine(data, "client_game_data_v2.lzf")));
        Assert.False(File.Exists(Path.Combine(data, "client_game_data_v1.lzf")));
    }
}
