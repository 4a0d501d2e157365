/*
 * Shows one boss-name panel at a time, kept in a static instance that Remove destroys and clears.
 */
using UnityEngine;

public class BossEffect : Panel
{
	private static BossEffect g_Instance = null;
	public UILabel	m_BossName;
	public static BossEffect Create(string bossName)
	{
		TELSAVAN.Log("boss effect created!!!!");
		// A repeat Create returns the open panel and ignores the new name.
		if (g_Instance != null)
			return g_Instance;
		GameObject aInstance = NGUIScene.AddChild ("Prefabs/dungeon/BossEffect", true);
		
		g_Instance = aInstance.GetComponent ("BossEffect") as BossEffect;

		g_Instance.m_BossName.text = bossName;
		g_Instance.Open();
		return g_Instance;
	}
	public static void Remove()
	{
		if(g_Instance)
		{
			TELSAVAN.Log("boss effect remove");
			MonoBehaviour.Destroy(g_Instance.gameObject);
			g_Instance = null;
		}
		else
		{
			TELSAVAN.Log ("boss effect is gone!!!");
		}
	}
}
