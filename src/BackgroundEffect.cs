/*
 * Fades the battle background between a restored grey level of 250 and a dimmed level of 35
 * through one shared instance. Reset finds the camera, background and water, and paints the
 * background at 250. The static BeginEffect, EndEffect and EffectOnce start Effect, which sets the
 * camera clear mode and water visibility, then BackgroundFade tweens c_color. Each fade starts
 * from the current c_color, and nothing fades until Reset has filled renderers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class BackgroundEffect : MonoBehaviour
{
    Camera m_camera;
    GameObject bgObj = null;

    GameObject water;

    Renderer[] renderers = null;

    float c_from, c_to;
    float c_color;

    /// <summary>
    /// Set in Awake; the static entry points do nothing while it is null.
    /// </summary>
    static BackgroundEffect instance;

    /// <summary>
    /// Kept so WaitOnce can wait for the dimming fade that EffectOnce started.
    /// </summary>
    Coroutine dimFade;

    public void Awake()
    {
        instance = this;
    }

    public void Reset()
    {
        c_color = 250;
        c_from = 250;
        c_to = 35;

        if (PlayerControlManager.BattleCamera != null)
        {
            m_camera = PlayerControlManager.BattleCamera.GetComponent<Camera>();

            if (m_camera != null)
            {
                // Black shows only while Effect has switched the camera to SolidColor; the skybox
                // hides it otherwise.
                m_camera.backgroundColor = Color.black;
            }
        }

        FindEffectObjs();

        if (bgObj != null)
        {
            // Inactive children are included, so background parts that are hidden now are still
            // tinted.
            renderers = bgObj.GetComponentsInChildren<Renderer>(true);
            BackgroundColor(renderers, c_color);
        }
    
    }

    void FindEffectObjs()
    {
        // Each lookup runs only while its field is null, so repeated Reset calls keep what was
        // found before.
        if (bgObj == null)
        {
            GameObject battle = GameObject.Find("Battle");

            if (battle == null)
            {
                TELSAVAN.Log("Battle Obj not found!");
                return;
            }

            // A root-level "Battle" keeps the background in a child of the same name, while a
            // nested one is itself the background. A failed lookup returns early and also skips
            // the water search.
            if (battle.transform.parent == null)
            {
                Transform battleBackground = battle.transform.FindChild("Battle");

                if (battleBackground == null)
                {
                    TELSAVAN.Log("Background not found!");
                    return;
                }

                bgObj = battleBackground.gameObject;
            }
            else
            {
                bgObj = battle;
            }
        }

        if (water == null)
        {
            water = GameObject.Find("Water");

            if (water == null)
            {
                TELSAVAN.Log("Water not found!");
                return;
            }
        }
    }

    void BackgroundColor(Renderer[] renderers, float color)
    {
        Material[] mats;

        for (int i = 0; i < renderers.Length; ++i)
        {
            // Shared materials are edited, so every renderer using those material assets changes
            // and no copies are made.
            mats = renderers[i].sharedMaterials;

            for (int j = 0; j < mats.Length; ++j)
            {
                if (mats[j] == null)
                    continue;

                mats[j].SetColor("_Color", Utils.ColorInt(color, color, color));
            }
        }
    }

    IEnumerator BackgroundFade(float time)
    {
        if (renderers == null)
            yield break;

        float t = 0;
        while (true)
        {
            // For example, time 2 with 1 s elapsed gives fraction 0.5, so a fade from 250 to 35 is
            // at 142.5.
            c_color = Mathf.Lerp(c_from, c_to, Mathf.Clamp01((t += Time.deltaTime) / time));

            BackgroundColor(renderers, c_color);

            if (c_color == c_to)
                break;

            yield return null;
        } 
    }

    protected IEnumerator Effect(bool active, float time)
    {
        if (active)
        {
            // Starting from c_color lets an interrupted fade reverse from where it stopped.
            c_from = c_color;
            c_to = 35;

            if (m_camera)
            {
                m_camera.clearFlags = CameraClearFlags.SolidColor;
            }

            if (water)
            {
                water.SetActive(false);
            }
        }
        else
        {
            c_from = c_color;
            c_to = 250;

            if (m_camera)
            {
                m_camera.clearFlags = CameraClearFlags.Skybox;
            }

            if (water)
            {
                water.SetActive(true);
            }
        }

        // Yielding on the nested fade makes Effect end only when the fade ends, which is what
        // WaitOnce waits for through dimFade.
        yield return StartCoroutine(BackgroundFade(time));
    }

    public static void BeginEffect(float time)
    {
        if (instance == null)
            return;

        // Stops any running fade so two fades never write colours at once; EndEffect does the
        // same.
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.Effect(true, time));
    }

    public static void EndEffect(float time)
    {
        if (instance == null)
            return;

        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.Effect(false, time));
    }

    public static void EffectOnce(CActor _attacker, float time)
    {
        if (instance == null)
            return;

        instance.StopAllCoroutines();
        // Stopping all coroutines also cancels any WaitOnce left by an earlier call. The sequence
        // dims over time, holds 1.2 s in ReleaseEffect, then restores over time.
        instance.dimFade = instance.StartCoroutine(instance.Effect(true, time));
        instance.StartCoroutine(instance.WaitOnce(_attacker, time));
    }

    protected IEnumerator WaitOnce(CActor _attacker, float time)
    {
        yield return dimFade;
        yield return StartCoroutine(ReleaseEffect(_attacker));
        StartCoroutine(Effect(false, time));
    }

    protected IEnumerator ReleaseEffect(CActor _attacker)
    {
        yield return new WaitForSeconds(1.2f);
    }
}
