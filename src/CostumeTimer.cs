/*
 * Counts down rental time for every limited costume in the inventory on one persistent object.
 * When a costume's time reaches zero, it marks the costume as timed out and reports its id through
 * the static costumeEndCallback.
 */
using UnityEngine;
using System;

public class CostumeTimer : MonoBehaviour 
{
    public static Action<string> costumeEndCallback;

    public static CostumeTimer __Instace = null;

    public static void Create()
    {
        // Does nothing on a second call; DontDestroyOnLoad keeps the timer across scene loads.
        if (__Instace == null)
        {
            GameObject node = new GameObject("_CostumeTimer");
            DontDestroyOnLoad(node);
            __Instace = node.AddComponent<CostumeTimer>();
        }
    }

    void Update()
    {
        // Unscaled delta so rental time runs on real time, even when the game is slowed.
        float dt = Time.unscaledDeltaTime;
        foreach (CostumeItem item in PlayerInventory.CostumeItemList)
        {
            if (item.isTimeOver || item.isUnlimited)
            {
                continue;
            }

            item.ExtraTime -= dt;
            // Fires once per item, because timed-out items are skipped on later frames.
            if (item.ExtraTime <= 0)
            {
                item.isTimeOver = true;

                if (costumeEndCallback != null)
                {
                    costumeEndCallback(item.Id);
                }
            }
        }
    }
}
