// The host's `list` command (issue 20): each active label's text is printed beside its object, so a user of the
// host can read what the screen says.
using System.Reflection;
using Xunit;

namespace Game.Tests;

public class Host
{
    [Fact]
    public void ListPrintsTheMessageBoxTextBesideItsObject()
    {
        using var device = new Device();
        device.Run(game =>
        {
            game.Join("ivy", "one", "two");
            game.Wait(() => game.Popup != null, "unequal passwords gave no message box");
            var printed = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(printed);
            try { typeof(Program).GetMethod("Command", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "list" }); }
            finally { Console.SetOut(console); }
            Assert.Contains($"/{game.Popup.name}/_msg  \"{game.Popup._msg.text}\"", printed.ToString());
            Assert.Contains("/inputAgainPW  \"two\"", printed.ToString());
        });
    }
}
