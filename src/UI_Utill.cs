using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Helpers of the NGUI screens: finding components under the UI root, sprites and labels, stat
/// texts of items, time and colour texts, and receiving rewards from server replies.
/// </summary>
public static class UI_Utill
{
	/// <summary>
	/// The equipment slots in the order of the equipment views' slot arrays.
	/// </summary>
	public enum Slot { Weapon, Armor, EarRing, Necklace, BreReace, Ring }

	#region Finding objects

	static GameObject UIRoot()
	{
		return NGUIScene.guiRoot != null ? NGUIScene.guiRoot : GameObject.Find("UI Root");
	}

	/// <summary>
	/// The first T anywhere under the UI root, hidden ones included; null when there is none
	/// (logged when bLog).
	/// </summary>
	public static T GetComponentFromRoot<T>(bool bLog = true) where T : Component
	{
		GameObject root = UIRoot();
		T[] found = root != null ? root.GetComponentsInChildren<T>(true) : new T[0];
		if (found.Length > 0)
			return found[0];
		if (bLog)
			TELSAVAN.LogWarning("GetComponentFromRoot not found : " + typeof(T).Name);
		return null;
	}

	/// <summary>
	/// The first T on go or under it, hidden ones included.
	/// </summary>
	public static T GetComponentRecursively<T>(GameObject go, bool bLog = true) where T : Component
	{
		T found = go != null ? go.GetComponentInChildren<T>(true) : null;
		if (found == null && bLog)
			TELSAVAN.LogWarning("GetComponentRecursively not found : " + typeof(T).Name);
		return found;
	}

	public static List<T> GetComponentsRecursively<T>(GameObject go, bool bLog = true) where T : Component
	{
		List<T> list = new List<T>();
		if (go != null)
			list.AddRange(go.GetComponentsInChildren<T>(true));
		if (list.Count == 0 && bLog)
			TELSAVAN.LogWarning("GetComponentsRecursively not found : " + typeof(T).Name);
		return list;
	}

	/// <summary>
	/// The nearest T on go or one of its parents.
	/// </summary>
	public static T GetComponentToParent<T>(GameObject go, bool bLog = true) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T[] found = t.gameObject.GetComponents<T>();
			if (found.Length > 0)
				return found[0];
		}
		if (bLog)
			TELSAVAN.LogWarning("GetComponentToParent not found : " + typeof(T).Name);
		return null;
	}

	/// <summary>
	/// The descendant of root with the name, at any depth, hidden ones included.
	/// </summary>
	public static GameObject findGameObjectRecursively(GameObject root, string name)
	{
		if (root == null)
			return null;
		Transform found = Utils.FindChildByName(name, root.transform);
		if (found == null)
			found = root.transform.Find(name);
		return found != null ? found.gameObject : null;
	}

	public static GameObject findGameObjectRecursivelyFromRoot(string name)
	{
		GameObject root = UIRoot();
		Transform found = root != null ? Utils.FindChildByName(name, root.transform) : null;
		return found != null ? found.gameObject : null;
	}

	/// <summary>
	/// Closes the screen T under the UI root, if one is open.
	/// </summary>
	public static void Destroy<T>() where T : Component
	{
		T found = GetComponentFromRoot<T>(false);
		if (found != null)
			UnityEngine.Object.Destroy(found.gameObject);
	}

	/// <summary>
	/// Shows or hides the screen T under the UI root and returns it (null when there is none).
	/// </summary>
	public static T SetActive<T>(bool active) where T : Component
	{
		T found = GetComponentFromRoot<T>(false);
		if (found != null)
			found.gameObject.SetActive(active);
		return found;
	}

	public static bool IsActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	#endregion

	#region Widgets

	/// <summary>
	/// Shows spriteName of the atlas named atlasName (the sprite's current atlas when the name is
	/// empty), at its own size when makePixelPerfect.
	/// </summary>
	public static void setTexture(this UISprite sprite, string atlasName, string spriteName, bool makePixelPerfect = false)
	{
		if (sprite == null)
			return;
		if (!string.IsNullOrEmpty(atlasName))
			sprite.atlas = NGUIScene.GetAtlas(atlasName);
		sprite.spriteName = spriteName;
		if (makePixelPerfect)
			sprite.MakePixelPerfect();
	}

	public static UISprite AddSprite(GameObject parent, string atlasName, string spriteName, int depth)
	{
		UISprite sprite = NGUITools.AddSprite(parent, NGUIScene.GetAtlas(atlasName), spriteName, depth);
		sprite.MakePixelPerfect();
		return sprite;
	}

	/// <summary>
	/// Sets the render queue of every material under go, so 3D effects draw in order with the UI.
	/// </summary>
	public static void setRenderQ(GameObject go, int renderQueue)
	{
		if (go == null)
			return;
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
			foreach (Material m in r.materials)
				if (m != null)
					m.renderQueue = renderQueue;
	}

	/// <summary>
	/// Enables or disables a button: its clicks, its sprites in colour or grey and, when given,
	/// the text and outline colours of its labels.
	/// </summary>
	public static void ButtonEnable(GameObject go, bool enable)
	{
		if (go == null)
			return;
		UIButton button = go.GetComponent<UIButton>();
		if (button != null)
			button.isEnabled = enable;
		foreach (UISprite sprite in go.GetComponentsInChildren<UISprite>(true))
			sprite.GrayScale(!enable);
	}

	public static void ButtonEnable(GameObject go, bool enable, Color textColor, Color effectColor)
	{
		ButtonEnable(go, enable);
		if (go == null)
			return;
		foreach (UILabel label in go.GetComponentsInChildren<UILabel>(true))
		{
			label.color = textColor;
			label.effectColor = effectColor;
		}
	}

	public static void ButtonEnable(UIButton button, bool enable)
	{
		if (button != null)
			ButtonEnable(button.gameObject, enable);
	}

	public static void ButtonEnable(UIButton button, bool enable, Color textColor, Color effectColor)
	{
		if (button != null)
			ButtonEnable(button.gameObject, enable, textColor, effectColor);
	}

	/// <summary>
	/// Puts the sprite beside the label's printed text ("front": before it, "back": after it), gap
	/// units away. Label and sprite are expected under the same parent.
	/// </summary>
	public static void AttachSpriteToLabel(UILabel label, UISprite sprite, string side, int gap = 0)
	{
		if (label == null || sprite == null)
			return;
		Vector3 lp = label.transform.localPosition;
		float textWidth = label.printedSize.x * label.transform.localScale.x;
		float left = lp.x - label.pivotOffset.x * textWidth;
		float half = sprite.width * sprite.transform.localScale.x * 0.5f;
		Vector3 sp = sprite.transform.localPosition;
		sp.x = side == "front" ? left - gap - half : left + textWidth + gap + half;
		sp.y = lp.y;
		sprite.transform.localPosition = sp;
	}

	/// <summary>
	/// Stretches a row of grade stars to count stars (each as wide as the row is high).
	/// </summary>
	public static void SpriteWidthRate(UISprite sprite, int count)
	{
		if (sprite != null)
			sprite.width = sprite.height * count;
	}

	/// <summary>
	/// A copy of go grows by scale and fades out over duration, then is removed.
	/// </summary>
	public static void AddSplashAnimation(GameObject go, float scale, float duration)
	{
		if (go == null)
			return;
		GameObject splash = NGUITools.AddChild(go.transform.parent != null ? go.transform.parent.gameObject : go, go);
		splash.transform.localPosition = go.transform.localPosition;
		splash.transform.localScale = go.transform.localScale;
		foreach (UITweener old in splash.GetComponents<UITweener>())
			UnityEngine.Object.Destroy(old);
		TweenScale.Begin(splash, duration, go.transform.localScale * scale);
		TweenAlpha.Begin(splash, duration, 0f);
		UnityEngine.Object.Destroy(splash, duration);
	}

	/// <summary>
	/// The pointer in UI units (720 high), from the centre of the screen.
	/// </summary>
	public static Vector3 GetMouseScreenPos()
	{
		Vector3 pos = Input.mousePosition;
		float unit = Screen.height > 0 ? 720f / Screen.height : 1f;
		return new Vector3((pos.x - Screen.width * 0.5f) * unit, (pos.y - Screen.height * 0.5f) * unit, 0f);
	}

	/// <summary>
	/// A grid child name that sorts by index (nine digits).
	/// </summary>
	public static string GetIndexName(int index)
	{
		return index.ToString("D9");
	}

	#endregion

	#region Colours and texts

	/// <summary>
	/// RRGGBB of the colour, as NGUI colour tags take it.
	/// </summary>
	public static string ColorToHex(Color color)
	{
		return ColorToHex((Color32)color);
	}

	public static string ColorToHex(Color32 color)
	{
		return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
	}

	/// <summary>
	/// RRGGBB or RRGGBBAA to a colour; an unreadable text gives white.
	/// </summary>
	public static Color HexToColor(string hex)
	{
		uint v;
		if (hex == null || (hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out v))
			return Color.white;
		if (hex.Length == 6)
			v = (v << 8) | 0xFF;
		return new Color(((v >> 24) & 0xFF) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
	}

	public static string MakeColorString(string text, string hex)
	{
		return "[" + hex + "]" + text + "[-]";
	}

	public static Color gradeColor(string grade)
	{
		switch (grade)
		{
			case "Magic": return new Color(0.35f, 0.65f, 1f);
			case "Rare": return new Color(1f, 0.9f, 0.2f);
			case "Unique": return new Color(1f, 0.55f, 0.1f);
			default: return Color.white;
		}
	}

	public static string translateClass(string cls) { return LocalizeManager.Translate(cls); }
	public static string translateAttr(string attr) { return LocalizeManager.Translate(attr); }
	public static string translateGrade(string grade) { return LocalizeManager.Translate(grade); }
	public static string translateMaterialType(string type) { return LocalizeManager.Translate(type); }

	/// <summary>
	/// Sprite of an attribute for a use ("rune", "rune2", "frame"), e.g. "rune_fire".
	/// </summary>
	public static string getAttrTextureName(string attr, string kind)
	{
		return kind + "_" + (string.IsNullOrEmpty(attr) ? "none" : attr.ToLower());
	}

	public static string getAttrTextureName(CActor actor, string kind)
	{
		return getAttrTextureName(actor != null ? actor.Status.ATTR : null, kind);
	}

	/// <summary>
	/// Class icon sprite, e.g. "icon_class_darkwarrior".
	/// </summary>
	public static string getClassIcon(string cls)
	{
		return "icon_class_" + (cls ?? string.Empty).ToLower();
	}

	public static string getClassSymbolTexture(string cls)
	{
		return "symbol_class_" + (cls ?? string.Empty).ToLower();
	}

	static void FindBuff(string id, out string name, out string desc, out string icon)
	{
		name = desc = icon = null;
		GuildBuffInfo guild = GuildBuffInfoListData.GetData(id);
		if (guild != null)
		{
			name = guild.Name; desc = guild.Desc; icon = guild.Icon;
			return;
		}
		VipBuff vip = VipBuffData.VipBuffInfoList.Find(b => b.Id == id);
		if (vip != null)
		{
			name = vip.Name; desc = vip.DescInfo; icon = vip.Icon;
			return;
		}
		BuffInfo buff = BuffInfoListData.GetData(id);
		if (buff != null)
		{
			name = buff.Name; desc = buff.DescInfo; icon = buff.icon;
		}
	}

	/// <summary>
	/// Name of a guild, VIP or bought buff; the id when no table knows it.
	/// </summary>
	public static string translateBuffTitle(string id)
	{
		string name, desc, icon;
		FindBuff(id, out name, out desc, out icon);
		return LocalizeManager.Translate(string.IsNullOrEmpty(name) ? id : name);
	}

	/// <summary>
	/// Description of the buff with its value as {0} and level as {1}.
	/// </summary>
	public static string GetBuffDesc(string id, int level, float value)
	{
		string name, desc, icon;
		FindBuff(id, out name, out desc, out icon);
		return string.IsNullOrEmpty(desc) ? string.Empty : LocalizeManager.Translate(desc, value, level);
	}

	public static string GetBuffIcon(string id)
	{
		string name, desc, icon;
		FindBuff(id, out name, out desc, out icon);
		return icon ?? string.Empty;
	}

	public static string DictToString(IDictionary<string, object> dict)
	{
		if (dict == null)
			return "null";
		StringBuilder sb = new StringBuilder("{");
		foreach (KeyValuePair<string, object> kv in dict)
			sb.Append(sb.Length > 1 ? ", " : string.Empty).Append(kv.Key).Append(':').Append(kv.Value);
		return sb.Append('}').ToString();
	}

	#endregion

	#region Time

	public static long toUnixTime(DateTime time)
	{
		return new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeSeconds();
	}

	/// <summary>
	/// Seconds as "hh:mm:ss" (hours may pass 24).
	/// </summary>
	public static string SecToTimeStr(double sec)
	{
		long s = Math.Max(0L, (long)sec);
		return string.Format("{0:00}:{1:00}:{2:00}", s / 3600, s / 60 % 60, s % 60);
	}

	/// <summary>
	/// Seconds as { days, hours, minutes, seconds }. roundUp counts a started minute as whole, so a
	/// time still running never shows as 0 minutes.
	/// </summary>
	public static int[] SecToTimeDim(double sec, bool roundUp = false)
	{
		long s = Math.Max(0L, (long)sec);
		if (roundUp && s % 60 != 0)
			s += 60 - s % 60;
		return new int[] { (int)(s / 86400), (int)(s / 3600 % 24), (int)(s / 60 % 60), (int)(s % 60) };
	}

	#endregion

	#region Stages

	/// <summary>
	/// "group_stage_grade" to its three numbers, e.g. "2_5_1" gives { 2, 5, 1 }.
	/// </summary>
	public static int[] getStageNums(string stage)
	{
		string[] parts = (stage ?? string.Empty).Split('_');
		int[] nums = new int[Math.Max(3, parts.Length)];
		for (int i = 0; i < parts.Length; i++)
			int.TryParse(parts[i], out nums[i]);
		return nums;
	}

	/// <summary>
	/// Orders stage ids by group, then stage, then grade.
	/// </summary>
	public static int StageCompare(string a, string b)
	{
		int[] x = getStageNums(a), y = getStageNums(b);
		for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
			if (x[i] != y[i])
				return x[i].CompareTo(y[i]);
		return x.Length.CompareTo(y.Length);
	}

	#endregion

	#region Monster experience

	static int LevelOfExp(int exp, bool thresholdInLevel, out float fValue, out int nMin, out int nMax)
	{
		LevelExpInfo info = LevelExpData.LevelExpInfoList[LevelExpData.LevelExpInfoList.Count - 1];
		foreach (LevelExpInfo l in LevelExpData.LevelExpInfoList)
			if (exp < l.Acc_Exp || (thresholdInLevel && exp == l.Acc_Exp))
			{
				info = l;
				break;
			}
		nMax = info.Acc_Exp;
		nMin = info.Acc_Exp - info.Req_Exp;
		fValue = nMax > nMin ? Mathf.Clamp01((float)(exp - nMin) / (nMax - nMin)) : 1f;
		return info.Lv;
	}

	/// <summary>
	/// Level of a total experience; nMin and nMax are the totals at the start and end of that level
	/// and fValue the share of the level done. Reaching a level's end total counts as the next level.
	/// </summary>
	public static int CaclMonsterExp(int exp, out float fValue, out int nMin, out int nMax)
	{
		return LevelOfExp(exp, false, out fValue, out nMin, out nMax);
	}

	/// <summary>
	/// As CaclMonsterExp, but a total equal to a level's end total stays in that level, full.
	/// </summary>
	public static int CaclMonsterExp2(int exp, out float fValue, out int nMin, out int nMax)
	{
		return LevelOfExp(exp, true, out fValue, out nMin, out nMax);
	}

	public static void CaclMonsterExpMinMax(int level, out int nMin, out int nMax)
	{
		LevelExpInfo info = LevelExpData.GetData(level);
		nMax = info != null ? info.Acc_Exp : 0;
		nMin = info != null ? info.Acc_Exp - info.Req_Exp : 0;
	}

	#endregion

	#region Item stats

	static readonly string[] StatTitles = { "공격력", "방어력", "체력", "회피", "치명타", "치명타 피해" };
	static readonly string[] StatKeys = { "ATK", "DEF", "HP", "EVADE", "CRI", "CRIDG" };
	static readonly string[] StatJsonKeys = { "attack", "defence", "hp", "evade", "cri", "cri_dmg" };
	static readonly bool[] StatPercent = { false, false, false, true, true, true };

	static float[] Stats(object item)
	{
		float[] v = new float[6];
		EquipItem e = item as EquipItem;
		JSONObject j = item as JSONObject;
		if (e != null)
		{
			v[0] = e.ATK; v[1] = e.DEF; v[2] = e.HP; v[3] = e.EVADE; v[4] = e.CRI; v[5] = e.CRIDG;
		}
		else if (j != null)
		{
			for (int i = 0; i < 6; i++)
				if (j.HasField(StatJsonKeys[i]))
					v[i] = j[StatJsonKeys[i]].n;
		}
		return v;
	}

	static string StatValue(float value, bool percent)
	{
		return percent ? value.ToString("0.#") + "%" : ((int)value).ToString();
	}

	static string StatDelta(float delta, bool percent)
	{
		if (delta == 0f)
			return string.Empty;
		return delta > 0f ? "[88fe08]+" + StatValue(delta, percent) + "[-]" : "[ff0000]-" + StatValue(-delta, percent) + "[-]";
	}

	/// <summary>
	/// One stat line: the title in titleLabel (or before the value when there is none), the value,
	/// and the change in deltaLabel.
	/// </summary>
	public static void SetStat(UILabel titleLabel, UILabel valueLabel, UILabel deltaLabel, float value, float delta, string title, bool isPercent = false)
	{
		if (titleLabel != null)
			titleLabel.text = title;
		if (valueLabel != null)
			valueLabel.text = (titleLabel == null ? title + " " : string.Empty) + StatValue(value, isPercent);
		if (deltaLabel != null)
			deltaLabel.text = StatDelta(delta, isPercent);
	}

	/// <summary>
	/// Fills the stat lines with the item's stats that are not 0 (an InvenItem or a server item
	/// record), one per label, and shows only the filled ones. asGain shows each value as a gain.
	/// </summary>
	public static void SetSingleStatData(object item, UILabel[] titles, UILabel[] labels, bool asGain)
	{
		FillStats(Stats(item), null, titles, labels, asGain);
	}

	/// <summary>
	/// As SetSingleStatData, each line with the change from the old item.
	/// </summary>
	public static void SetCompareStatData(object item, UILabel[] titles, UILabel[] labels, InvenItem oldItem)
	{
		FillStats(Stats(item), Stats(oldItem), titles, labels, false);
	}

	static void FillStats(float[] now, float[] old, UILabel[] titles, UILabel[] labels, bool asGain)
	{
		if (labels == null)
			return;
		int line = 0;
		for (int i = 0; i < 6 && line < labels.Length; i++)
		{
			if (now[i] == 0f && (old == null || old[i] == 0f))
				continue;
			string title = LocalizeManager.Translate(StatTitles[i]);
			string value = asGain ? StatDelta(now[i], StatPercent[i]) : StatValue(now[i], StatPercent[i]);
			if (old != null)
				value += " " + StatDelta(now[i] - old[i], StatPercent[i]);
			if (titles != null && line < titles.Length && titles[line] != null)
			{
				titles[line].text = title;
				titles[line].gameObject.SetActive(true);
			}
			else
				value = title + " " + value;
			labels[line].text = value;
			labels[line].gameObject.SetActive(true);
			line++;
		}
		for (int i = line; i < labels.Length; i++)
			if (labels[i] != null)
				labels[i].gameObject.SetActive(false);
	}

	static readonly string[] ExtTitles = { "추가 공격력", "추가 체력", "추가 방어력", "추가 회피", "추가 치명타", "추가 치명타 피해" };

	static int[] ExtStats(InvenItem item)
	{
		EquipItem e = item as EquipItem;
		return e == null ? new int[6] : new int[] { e.EXP_ATK, e.EXP_HP, e.EXP_DEF, e.EXP_EVADE, e.EXP_CRI, e.EXP_CRI_DMG };
	}

	/// <summary>
	/// The item's expansion stats that are not 0, one per title/value pair; with an old item and
	/// delta labels, the change from it too.
	/// </summary>
	public static void SetExtStatData(InvenItem item, UILabel[] titles, UILabel[] values, InvenItem oldItem, UILabel[] deltas)
	{
		if (values == null)
			return;
		int[] now = ExtStats(item), old = ExtStats(oldItem);
		int line = 0;
		for (int i = 0; i < 6 && line < values.Length; i++)
		{
			if (now[i] == 0)
				continue;
			if (titles != null && line < titles.Length)
			{
				titles[line].text = LocalizeManager.Translate(ExtTitles[i]);
				titles[line].gameObject.SetActive(true);
			}
			values[line].text = now[i].ToString();
			values[line].gameObject.SetActive(true);
			if (oldItem != null && deltas != null && line < deltas.Length)
			{
				deltas[line].text = StatDelta(now[i] - old[i], false);
				deltas[line].gameObject.SetActive(true);
			}
			line++;
		}
	}

	/// <summary>
	/// The item's six stats ("ATK", "DEF", "HP", "EVADE", "CRI", "CRIDG") and their changes from the
	/// old item ("ATK_DELTA", ...; the whole stat when there is no old item).
	/// </summary>
	public static Dictionary<string, float> CalcStatDataDelta(InvenItem item, InvenItem oldItem)
	{
		float[] now = Stats(item), old = Stats(oldItem);
		Dictionary<string, float> d = new Dictionary<string, float>();
		for (int i = 0; i < 6; i++)
		{
			d[StatKeys[i]] = now[i];
			d[StatKeys[i] + "_DELTA"] = now[i] - old[i];
		}
		return d;
	}

	#endregion

	#region Lists and popups

	/// <summary>
	/// Orders item icons as the inventory sorts their items (sort is a translated sort name).
	/// </summary>
	public static void SortInvenItemInfo(List<InvenItemInfo> list, string sort, bool ascend)
	{
		PlayerInventory.Sort(sort, ascend);
		list.Sort((a, b) => OrderOf(PlayerInventory.InvenItemList.IndexOf(a._invenItem)).CompareTo(OrderOf(PlayerInventory.InvenItemList.IndexOf(b._invenItem))));
	}

	/// <summary>
	/// Orders monster icons as the ally monster list sorts their monsters.
	/// </summary>
	public static void SortInvenCharacterList(List<InvenCharacter> list, string sort, bool ascend)
	{
		PlayerAllyMonList.Sort(sort, ascend);
		list.Sort((a, b) => OrderOf(PlayerAllyMonList.AllyMonList.IndexOf(a._allyActor)).CompareTo(OrderOf(PlayerAllyMonList.AllyMonList.IndexOf(b._allyActor))));
	}

	static int OrderOf(int index)
	{
		return index < 0 ? int.MaxValue : index;
	}

	public static PopItemInfo popItemInfo(InvenItem item, CActor actor, string tag)
	{
		return PopItemInfo.pop(item, tag, actor);
	}

	/// <summary>
	/// Where an item can be found (the stages that drop it).
	/// </summary>
	public static PopItemUpgrade popPlaceDetect(ItemBase item)
	{
		return PopItemUpgrade.popPlaceDetect(item);
	}

	public static PopItemUpgrade popPlaceDetect(string clear_type, string clear_id)
	{
		return PopItemUpgrade.popPlaceDetect(clear_type, clear_id);
	}

	#endregion

	#region Rewards

	static void ForEachEntry(JSONObject data, string key, Action<JSONObject> action)
	{
		JSONObject group = null;
		if (data.HasField(key))
			group = data[key];
		else if (data.HasField("drop_item") && data["drop_item"].HasField(key))
			group = data["drop_item"][key];
		if (group == null || group.IsNull)
			return;
		if (group.IsArray)
		{
			for (int i = 0; i < group.Count; i++)
				if (group[i] != null && !group[i].IsNull)
					action(group[i]);
		}
		else
			action(group);
	}

	/// <summary>
	/// The items and monsters of a reward reply, built from their records: materials, weapons,
	/// armour, accessories, then monsters. Each group is read from the top level, or from
	/// "drop_item" when the top level lacks it.
	/// </summary>
	public static List<object> GetRewardItemList(JSONObject data)
	{
		List<object> list = new List<object>();
		if (data == null)
			return list;
		ForEachEntry(data, "material", j => list.Add(PlayerHeros.JsonToMaterialItem(j)));
		ForEachEntry(data, "weapon", j => list.Add(PlayerHeros.JsonToWeaponItem(j)));
		ForEachEntry(data, "armor", j => list.Add(PlayerHeros.JsonToArmorItem(j)));
		ForEachEntry(data, "accessory", j => list.Add(PlayerHeros.JsonToAccessoryItem(j)));
		ForEachEntry(data, "monster", j =>
		{
			AllyMonster mon = PlayerHeros.JsonToAllyMonster(j);
			if (mon != null)
				list.Add(mon);
		});
		return list;
	}

	/// <summary>
	/// Takes a reward reply into the player's data. Currency fields hold the new totals and
	/// replace the old ones (exp not for "collect" rewards, whose exp is the collect level's);
	/// items go into the inventory (material records carry the stack's new count) and are marked
	/// new for the bag and the quests; monsters join the ally list. VIP and buff fields are left to
	/// the caller.
	/// </summary>
	public static void RecvReward(JSONObject data, string popType = "")
	{
		if (data == null || data.IsNull)
			return;
		if (data.HasField("crystal")) PlayerHeros.Crystal = (int)data["crystal"].n;
		if (data.HasField("gold")) PlayerHeros.Gold = (int)data["gold"].n;
		if (data.HasField("friend_point")) PlayerHeros.FriendshipPoint = (int)data["friend_point"].n;
		if (data.HasField("stamina")) PlayerHeros.CurStamina = (int)data["stamina"].n;
		if (data.HasField("potion")) PlayerHeros.CurPotion = (int)data["potion"].n;
		if (data.HasField("guild_coin")) PlayerHeros.GuildCoin = (int)data["guild_coin"].n;
		if (data.HasField("guild_point")) PlayerHeros.GuildPoint = (int)data["guild_point"].n;
		if (data.HasField("roulette_coin")) PlayerHeros.RouletteCoin = (int)data["roulette_coin"].n;
		if (data.HasField("arena_point")) MonoSingleton<ArenaManager>.instance.arena_point = (int)data["arena_point"].n;
		if (data.HasField("exp") && popType != "collect") PlayerHeros.EXP = (int)data["exp"].n;

		foreach (object o in GetRewardItemList(data))
		{
			InvenItem item = o as InvenItem;
			AllyMonster mon = o as AllyMonster;
			if (item != null)
				PlayerInventory.AddItemCheckQuest(item, item is MaterialItem);
			else if (mon != null)
			{
				PlayerAllyMonList.AddMon(mon);
				if (!PlayerAllyMonList.NewMonsterIdList.Contains(mon.UID))
					PlayerAllyMonList.NewMonsterIdList.Add(mon.UID);
			}
		}
	}

	#endregion

	#region Application

	/// <summary>
	/// Back to the login scene: the lobby socket is closed and the session forgotten.
	/// </summary>
	public static void LogOut()
	{
		if (ClientNet.webSocket != null)
			ClientNet.webSocket.LobbyPomeloDisconnect();
		UserAccount.USN = string.Empty;
		UserAccount.AuthToken = string.Empty;
		UserAccount.SessionID = string.Empty;
		Application.LoadLevel("Login");
	}

	public static void ApplicationQuit()
	{
		Application.Quit();
	}

	#endregion
}
