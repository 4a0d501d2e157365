/*
 * Popup comparing both teams of a history entry: each side's name, combat power and up to five
 * faces. Awake gathers each side's labels and face array into a TeamData, so SetTeamData fills
 * both sides the same way.
 */
using UnityEngine;

public class PopArenaHistory_Detail : MonoBehaviour
{
    public UILabel Name_Me;
    public UILabel Power_Me;

    public UILabel Name_Rival;
    public UILabel Power_Rival;

    private TeamData MyTeam;
    private TeamData RivalTeam;

    public InvenCharacter[] Actors_Me = new InvenCharacter[5];
    public InvenCharacter[] Actors_Rival = new InvenCharacter[5];

    /// <summary>
    /// Passed by value to SetTeamData, but it holds references, so writes to its labels and faces
    /// still reach the scene objects.
    /// </summary>
    private struct TeamData
    {
        public UILabel name;
        public UILabel power;
        public InvenCharacter[] faces;
    }

    void Awake()
    {
        MyTeam.name = Name_Me;
        MyTeam.power = Power_Me;
        MyTeam.faces = Actors_Me;

        RivalTeam.name = Name_Rival;
        RivalTeam.power = Power_Rival;
        RivalTeam.faces = Actors_Rival;
    }

    /// <summary>
    /// data["char_info"] 가 나의 팀
    /// data["target_info"] 가 상대팀
    /// </summary>
    /// <param name="data"></param>
    public void SetData(JSONObject data)
    {
        JSONObject me = data["char_info"];
        SetTeamData(me,MyTeam);

        JSONObject rival = data["target_info"];
        SetTeamData(rival,RivalTeam);
    }

    private void SetTeamData(JSONObject data,TeamData team)
    {
        // Power is shown with group separators after a localized label.
        int Power = (int)data["battle_point"].n;
        team.power.text = LocalizeManager.Translate("전투력") + " : " + Power.ToString("#,0");

        JSONObject charData = data["char"];
        team.name.text = charData["nick_name"].str;

        int idx = 0;
        // Members fill slots in list order, and idx counts the slots used so far.
        foreach (var member in data["monster"].list)
        {
            CStatus status = new CStatus();
            string id = member["id"].str;
            // A member with id "player" is the team's own character. It is built from the char
            // data as a temporary hero and destroyed once its icon is set.
            if (id == "player")
            {
                CHero hero = ArenaManager.CreateSimpleHero(charData);
                hero.Status.LeaderSkillId = charData["leader"].str;
                team.faces[idx++].SetActor(hero,this.gameObject);
                Destroy(hero.gameObject);
                continue;
            }

            status.ID = member["id"].str;
            status.GRADE = (int)member["grade"].n;
            status.LV = (int)member["level"].n;
            // The class comes from the ally data looked up by id.
            MonsterAllyInfo mData = MonsterAllyData.GetData(status.ID);
            status.CLASS = mData.Class;

            var invenChar = team.faces[idx++];
            // Monster slots show the monster icon, its grade and its level as top text.
            invenChar.SetMonsterData(status.ID);
            invenChar.setGrade(status.GRADE);
            invenChar.setTopString(status.LV.ToString());
        }

        //몬스터 멤버 수가 덜 들어옴 비워주어야 이상한 것이 표시되지 않는다.
        for (int i = idx; i < team.faces.Length; i++)
        {
            team.faces[i].setEmpty();
        }
    }

    public void OnBtnClose()
    {
        Destroy(gameObject);
    }
}
