/*
 * Pulses the rim colour of toon-shaded materials. StartEffect collects per-renderer material
 * copies whose shader name contains "Toon" and keeps the first one's rim colour. Update swings
 * "_RimColor" between that colour and the given one, and EndEffect restores it along with a rim
 * power of 8.
 */
using UnityEngine;
using System.Collections.Generic;


public class OutlineEffect : MonoBehaviour
{
    Renderer[] mr;
    List<Material> mat = new List<Material>();

    float ft = 0.5f;

    int dir = 1;

    float dt, t;
    Color color;
    Color s_color, t_color;
    
    void Update ()
    {
        // Each leg lasts ft seconds; for example, ft 0.5 gives the halfway colour at 0.25 s. When
        // t reaches 1, the next frame resets the timers and reverses dir.
        if (t >= 1.0f)
        {
            dt = t = 0.0f;

            if (dir == 1)
                dir = -1;
            else
                dir = 1;
        }

        dt += Time.deltaTime;
        t = Mathf.Clamp01(dt / ft);
        
        if (dir == 1)
            color = Color.Lerp(s_color, t_color, t);
        else
            color = Color.Lerp(t_color, s_color, t);

        if (mat != null)
        {
            for (int i = 0; i < mat.Count; ++i)
            {
                mat[i].SetColor("_RimColor", color);
            }
        }
    }

    public void StartEffect(float t, Color color)
    {
        if (mr == null)
        {
            mr = GetComponentsInChildren<Renderer>();
            if (mr == null)
            {
                TELSAVAN.LogError("renderer is null");
                return;
            }
        }

        for (int i = 0; i < mr.Length; ++i)
        {
            // Reading material gives each renderer its own copy, so rim changes stay on this
            // object.
            if (mr[i].renderer.material.shader.name.Contains("Toon"))
            {
                mat.Add(mr[i].renderer.material);
            }
        }

        if (mat.Count > 0)
        {
            // Only this first colour is kept, and EndEffect restores it on every material.
            s_color = mat[0].GetColor("_RimColor");

            t_color = color;
            ft = t;

            dir = 1;

            for (int i = 0; i < mat.Count; ++i)
            {
                mat[i].SetFloat("_RimPower", 0.5f);
            }
        }
    }

    public void EndEffect()
    {
        if (mat != null)
        {
            for (int i = 0; i < mat.Count; ++i)
            {
                mat[i].SetColor("_RimColor", s_color);
                mat[i].SetFloat("_RimPower", 8f);
            }
        }
    }
}
