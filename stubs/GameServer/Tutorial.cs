// Stand-in for the game server: the tutorial's free draws (/tutorial_item, /tutorial_monster) and its progress, which the
// game reports by finishing each chapter's quest (QuestInfoList rows of Type "Tutorial", /quest_end).
using System.Text.Json.Nodes;

namespace GameServer;

public sealed partial class Server
{
    /// <summary>New characters start the tutorial (tutorial 1, tutorial_clear 0), as a real server makes them; off, they
    /// are made with it done.</summary>
    public bool Tutorial = true;

    void AddTutorialRoutes()
    {
        routes["/tutorial_item"] = r => OnChar(r, c => TutorialDraw(c, "Equip", 1));
        routes["/tutorial_monster"] = r => OnChar(r, c => TutorialDraw(c, "Monster", 1));
    }

    /// <summary>The tutorial's draw: free, once of each kind, and only while the character's tutorial is not done.</summary>
    JsonNode TutorialDraw(JsonObject c, string kind, int count)
    {
        if ((int)c["info"]["tutorial_clear"] != 0) return Error(403, "the tutorial is done");
        if (c["tutorial_draw_" + kind] != null) return Error(403, "the tutorial's draw is taken");
        if (NoRoom(c, kind == "Monster" ? "Monster" : "Weapon", count) is JsonNode full) return full;
        c["tutorial_draw_" + kind] = true;
        var reply = new JsonObject();
        reply["gacha_list"] = Draw(c, kind, count, reply);
        return Ok(reply);
    }

    /// <summary>A finished tutorial quest moves the character to the next chapter; the last one marks the tutorial done.</summary>
    void TutorialQuestEnd(JsonObject c, JsonObject row)
    {
        var info = c["info"];
        info["tutorial"] = (int)info["tutorial"] + 1;
        if (((string)row["Next"] ?? "") == "") info["tutorial_clear"] = 1;
    }
}
