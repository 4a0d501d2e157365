using UnityEngine;

/// <summary>
/// 코스튬에 기간제 아이템이 있는 경우 기간 체크 하는 타이머 컴포넌트
/// </summary>
public class LobbyCostumeTimer : MonoBehaviour {

    public static System.Action<string> costumeEndCallback = null;

    /// <summary>
    /// Holds the single timer; Create only builds one and keeps it across scene loads.
    /// </summary>
    public static LobbyCostumeTimer __Instace = null;

    static public void Create()
    {
        if (__Instace == null)
        {
            GameObject obj = new GameObject("_LobbyCostumeTimer");
            GameObject.DontDestroyOnLoad(obj);
            __Instace = obj.AddComponent<LobbyCostumeTimer>();
        }
    }

    void Update()
    {
        // Unscaled frame time is real seconds, so costume time keeps running while the game is
        // slowed or paused.
        float fFrame = Time.unscaledDeltaTime;

        foreach (CostumeItem costumeItem in PlayerInventory.CostumeItemList)
        {
            /// 기간이 만료되었거나, 무제한 아이템은 건너뛰기
            if (costumeItem.isTimeOver || costumeItem.isUnlimited) 
                continue;

            /// 기간이 지난 아이템 체크
            costumeItem.ExtraTime -= fFrame;
            // Once isTimeOver is set the item is skipped in later frames, so the callback fires at
            // most once per item.
            if (costumeItem.ExtraTime <= 0d)
            {
                costumeItem.isTimeOver = true;

                if (costumeEndCallback != null)
                    costumeEndCallback(costumeItem.Id);

            }   ///~ end check time
        }   ///~ end foreach
    }   /// ~end Update
}
