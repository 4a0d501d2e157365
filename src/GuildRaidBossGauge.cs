/*
 * Draws a guild raid boss's HP as a stacked bar of ten colored segments. The boss's HP fraction
 * picks a foreground and background color pair from an eleven-entry table, and the slider shows
 * how full the current segment is. Create keeps one shared instance. SetData fills the color table
 * and binds the boss, and Update redraws whenever the boss's HP changes.
 */
using UnityEngine;

public class GuildRaidBossGauge : Panel {

    public UISprite _sprBossFace;
    public UISlider _sldBossGauge;
    public UISprite _sprBackground;
    public UISprite _sprForeground;
    private CActor bossMonster;
    private static GuildRaidBossGauge bossGauge;
    

	public static GuildRaidBossGauge Create() 
	{
        // Created once at a fixed screen offset and reused on later calls.
        if (bossGauge == null) 
		{
            GameObject panelGo = NGUIScene.AddChild("Prefabs/GuildRaid/GuildRaidBossGauge", true);
            panelGo.transform.localPosition = new Vector3(-157f, 300f ,0);
            bossGauge = panelGo.GetComponent<GuildRaidBossGauge>();
        }

        bossGauge.Open();
		return bossGauge;
	}

	void Update()
	{
        if (bossMonster != null)
        {
            CalcBoassGauge();
        }
        if (bossMonster != null && Input.GetKeyDown(KeyCode.P)) 
		{
			// The P key takes 40 HP from the boss once a boss is set.
			bossMonster.Status.HP -= 40;
		}
	}

    /// <summary>
    /// Last HP drawn. The gauge is recomputed only when the boss's HP differs from it.
    /// </summary>
    int curHP;
    public void SetData(CActor boss) 
    {
        gaugeColors[0] = Utils.ColorInt(255f, 0, 0);    // 红
        gaugeColors[1] = Utils.ColorInt(255f, 255f, 0); // 黄
        gaugeColors[2] = Utils.ColorInt(128f, 255f, 0); // 均为浅黄带绿
        gaugeColors[3] = Utils.ColorInt(0, 255f, 64f);  // 均为浅黄带绿
        gaugeColors[4] = Utils.ColorInt(0f, 255f, 255f);// 亮兰
        gaugeColors[5] = Utils.ColorInt(0, 128f, 192f); // 浅蓝发灰
        gaugeColors[6] = Utils.ColorInt(0, 64f, 64f);   // 浅蓝偏深
        gaugeColors[7] = Utils.ColorInt(0, 0, 128f);    // 深蓝
        gaugeColors[8] = Utils.ColorInt(0f, 0f, 64f);   // 深蓝偏深
        gaugeColors[9] = Utils.ColorInt(64f, 0f, 128f); // 深蓝紫
        gaugeColors[10]= Utils.ColorInt(64f, 0, 64f);   // 深蓝紫偏深

        bossMonster = boss;
        string str = "boss_" + bossMonster.Status.ID;
        _sprBossFace.spriteName = str;
    
        if (bossMonster != null)
        {
            CalcBoassGauge();
        }
        else
        {
            TELSAVAN.LogError("boss is null!!!");
        }
    }

    void CalcBoassGauge()
    {
        if (curHP != bossMonster.Status.HP)
        {
            curHP = bossMonster.Status.HP;
            // PrgsHP is clamped to 0..1 before use, and the colors are set before the slider
            // value.
            fvalue = bossMonster.Status.PrgsHP;

            fvalue = Mathf.Clamp(fvalue, 0f, 1f);
            SetGaugeColor(fvalue);
            SetGaugeValue(fvalue);
        }
    }

    void SetGaugeValue(float _fvalue)
    {
        // Splits the fraction into ten segments and keeps the part within the current one. For
        // example, 0.37 gives 3.7, so the slider shows 0.7. An exact boundary such as 0.5 gives 0,
        // which is shown as a full bar of 1.
        float value = _fvalue * (float)(gaugeColors.Length-1);
        int ivalue = (int)value;
        value -= ivalue;
        if (value <= 0)
        {
            value = 1f;
        }
        _sldBossGauge.value = value;
    }

    float fvalue;
    Color[] gaugeColors = new Color[11];
    void SetGaugeColor(float _fvalue) 
    {

        // Rounds up so a partial segment uses the upper color: 0.37 gives index 4, foreground
        // color 4 over background color 3. At index 0 the foreground is hidden and only the first
        // color shows.
        int index = Mathf.CeilToInt(_fvalue * (float)(gaugeColors.Length-1));
        if (index <= 0)
        {
            index = 0;
        }
        else if (index >= (gaugeColors.Length-1))
        {
            index = (gaugeColors.Length- 1);
        }

        if (index > 0)
        {
            _sprForeground.gameObject.SetActive(true);
            _sprForeground.color = gaugeColors[index];
            _sprBackground.color = gaugeColors[index - 1];
        }
        else
        {
            _sprForeground.color = gaugeColors[1];
            _sprForeground.gameObject.SetActive(false);
            _sprBackground.color = gaugeColors[0];
        }
    }
       
}
