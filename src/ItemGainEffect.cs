/*
 * Flies a drop effect from a world position to the matching GainItem slot, then credits that slot.
 * PlayEffect maps the type string to a GainItemType, checks that the list and slot exist,
 * instantiates the prefab and starts a position tween. When the tween finishes, EndMoveAnim calls
 * GainItemList.AddItem and fades the emitter over half a second. EndHideAnim then runs the
 * caller's callback once and destroys the object a second later. Awake destroys the previous
 * instance's child camera, so only the newest camera is kept.
 */
using UnityEngine;

public class ItemGainEffect : MonoBehaviour 
{
    [HideInInspector]
    public string type;
    [HideInInspector]
    public int count;

    public ParticleEmitter emitter;

    static int instanceCount = 0;

	// Use this for initialization
	void Awake () 
	{
		if( effectCamera != null )
		{
			Destroy( effectCamera.gameObject );
		}

        Camera eff = GetComponentInChildren<Camera>();
		
		effectCamera = eff;
        instanceCount++;
	}

	void OnDestroy()
	{
        instanceCount--;
		Camera eff = GetComponentInChildren<Camera>();
		if( eff )
		{
			effectCamera = null;
		}
	}

    public static void PlayEffect(Vector3 monPos, string type, int count = 1, System.Action On_Callback = null)
    {
		GainItemType gainType = GetGainItemType( type );

		if( gainType == GainItemType.None)
		{
			return;
		}

		if (GainItemList.instance == null || GainItemList.instance.gameObject.activeSelf == false)
		{
			return;
		}
		if (GainItemList.GetGainItem(gainType) == null)
		{
			return;
		}

		GameObject go = (GameObject)Resources.Load("Prefabs/UI/etc/Item_Drop_Effect");
		go = (GameObject)Instantiate( go );
		ItemGainEffect effect = go.GetComponent<ItemGainEffect>();
        effect.type = type;
        effect.count = count;

		Vector3 startPos = Vector3.zero;

		if( Camera.main)
		{
            // Clears the UI Upper Layer bit from the main camera's culling mask. The & 31 keeps
            // the shift within the 32 layer bits.
            Camera.main.cullingMask &= ~(1 << (LayerMask.NameToLayer("UI Upper Layer") & 31));

			startPos = Camera.main.WorldToViewportPoint( monPos );
			startPos = NGUIScene.GetCamera().ViewportToWorldPoint( startPos );			
			
			startPos.z = 0;
		}
        
        Transform trans = GainItemList.GetGainItem(gainType).transform;
        Vector3 endPos = trans.position;

        effect.PlayItemGainAnimation(startPos, endPos);
        effect.On_EndHideAnim = On_Callback;
	}

	public void PlayItemGainAnimation(Vector3 startPos, Vector3 endPos)
	{
		this.transform.localScale = Vector3.one;
		this.transform.position = startPos;
		TweenPosition tweenPos = this.gameObject.GetComponentInChildren<TweenPosition>();
		tweenPos.from = startPos;
		tweenPos.to = endPos;
        tweenPos.SetOnFinished(EndMoveAnim);
		tweenPos.PlayForward();
	}

	/// <summary>
	/// Any string not listed falls through to Material; for example, "Key" maps to Material.
	/// </summary>
	public static GainItemType GetGainItemType(string type)
	{
		GainItemType gainType = GainItemType.None;
		switch( type )
		{
		case "Gold":
			gainType = GainItemType.Gold;
			break;
		case "Weapon":
		case "Armor":
		case "Accessory":
			gainType = GainItemType.Equipment;
			break;
		case "Monster":
			gainType = GainItemType.Core;
			break;
		default:
			gainType = GainItemType.Material;
			break;
		}

		return gainType;
	}

	public void EndMoveAnim()
    {
		GainItemType gainType = GetGainItemType( type );
        if (gainType == GainItemType.None)
            return;
       
        GainItemList.AddItem(gainType, count);

        // 이펙트 알파
        TweenFunc tween = TweenFunc.Begin(gameObject, SetEmission, 0.5f, emitter.maxEmission, 0);
        // The fade drives SetEmission from the emitter's current maxEmission down to 0.
        // EndHideAnim runs only once it reaches 0.
        tween.SetOnFinished(EndHideAnim);
	}

    public void SetEmission(float value)
    {
        emitter.minEmission = value;
        emitter.maxEmission = value;
    }

    public System.Action On_EndHideAnim = null;
	public void EndHideAnim()
    {
        if (On_EndHideAnim != null)
        {
            On_EndHideAnim();
            // The callback is cleared after it runs, so a second EndHideAnim call does not fire it
            // again.
            On_EndHideAnim = null;
        }

        Destroy(gameObject, 1f);
    }

	private static Camera effectCamera = null;
}
