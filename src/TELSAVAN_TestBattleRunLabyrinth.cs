using UnityEngine;
using System.Collections;

/// <summary>
/// Labyrinth test run driven by a chat cheat command: from the given labyrinth on, selects each
/// one, enters it with the current party and auto battle on, and goes on to the next after a
/// clear, until a run is not cleared.
/// </summary>
public class TELSAVAN_TestBattleRunLabyrinth : MonoSingleton<TELSAVAN_TestBattleRunLabyrinth>
{
    public void RuntoEndStart(string labyrinthId)
    {
        StopAllCoroutines();
        StartCoroutine(Run(int.Parse(labyrinthId)));
    }

    static IEnumerator WaitScene(string sceneName)
    {
        while (Application.loadedLevelName != sceneName || (sceneName == "Labyrinth" && LabyrinthScene.instance == null))
        {
            yield return null;
        }
    }

    IEnumerator Run(int id)
    {
        GameSetting.Battle_Auto = true;
        ExtendPlayerPrefs.SetBool("Battle_Auto", true);     // the battles read the saved choice
        if (Application.loadedLevelName != "Labyrinth") AutoFade.LoadLevelAdditive("Labyrinth", Color.black);
        while (true)
        {
            yield return StartCoroutine(WaitScene("Labyrinth"));
            yield return new WaitForSeconds(1f);
            // Only the labyrinth after the highest one cleared can be entered.
            if (id > PlayerHeros.LabyrinthClear + 1) break;
            LabyrinthScene.instance.OnSelected(LabyrinthMapData.GetData(id));
            while (GameObject.FindObjectOfType<PopLabyrinthInfo>() == null) yield return null;
            LabyrinthScene.instance.OnEnter(id);
            // The party popup opens behind a fade; a scene change asked for during a fade is dropped.
            while (PopLabyrinthParty.g_Inst == null || AutoFade.isFading) yield return null;
            PopLabyrinthParty.g_Inst.OnClickEnter();
            yield return StartCoroutine(WaitScene("LabyrinthBattle"));
            yield return StartCoroutine(WaitScene("Labyrinth"));
            if (LabyrinthBattleScene.Labyrinth_Random_String != "Clear") break;
            id++;
        }
    }
}
