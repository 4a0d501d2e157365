using UnityEngine;

/// <summary>
/// The party bar of the battle scenes: one PartySlot per formation place, children "Slot0" to
/// "Slot4", showing that member's face, HP and skill turn. A place without a member is hidden.
/// </summary>
public class DungeonParty : Panel
{
    /// <summary>The slot whose skill the player picked and has not used yet; one at a time.</summary>
    public static PartySlot ActivateSlot = null;

    PartySlot[] slots;

    public static DungeonParty Create()
    {
        GameObject go = NGUIScene.AddChild("Prefabs/Dungeon/panelDungeonParty", true);
        return go.GetComponent<DungeonParty>();
    }

    /// <summary>The slots are made with the panel, as the prefab's are, so they are awake when it is hidden at once.</summary>
    protected override void Awake()
    {
        base.Awake();
        slots = Slots;
    }

    PartySlot[] Slots
    {
        get
        {
            if (slots == null)
            {
                slots = new PartySlot[5];
                for (int i = 0; i < slots.Length; i++)
                {
                    Transform tr = transform.Find("Slot" + i);
                    slots[i] = tr.GetComponent<PartySlot>();
                    slots[i].DieDimmed = tr.Find("DieDimmed").gameObject;
                }
            }
            return slots;
        }
    }

    static CActor MemberAt(CActor[] members, int i)
    {
        return (members != null && i < members.Length) ? members[i] : null;
    }

    /// <summary>Fills the slots with the party; every member starts alive and not ready.</summary>
    public void InitData(CActor[] members)
    {
        ActivateSlot = null;
        for (int i = 0; i < Slots.Length; i++)
        {
            CActor member = MemberAt(members, i);
            Slots[i].gameObject.SetActive(member != null);
            if (member == null) continue;
            Slots[i].InitData(member);
            Slots[i].SetData(member, true);
        }
    }

    /// <summary>
    /// Ties the slots to the members that fight this battle and shows their HP and skill state.
    /// dieInit false keeps a member shown dead from an earlier battle of the same run.
    /// </summary>
    public void SetMameberStatus(CActor[] members, bool dieInit)
    {
        ActivateSlot = null;
        for (int i = 0; i < Slots.Length; i++)
        {
            CActor member = MemberAt(members, i);
            Slots[i].gameObject.SetActive(member != null);
            if (member == null) continue;
            if (Slots[i].pActor != member) Slots[i].InitData(member);
            Slots[i].SetData(member, dieInit);
        }
    }

    /// <summary>After a battle: no slot stays picked, ready or barred from its skill.</summary>
    public void RestoreMameberStatus()
    {
        ActivateSlot = null;
        foreach (PartySlot slot in Slots)
        {
            if (slot.pActor == null || !slot.gameObject.activeSelf) continue;
            slot.ShowWaitedEffect(false);
            slot.CantSkill(false);
            slot.ReadySkill(false, false);
            slot.SetActivate(false);
        }
    }

    /// <summary>Shows each member's HP and whether it is down, after HP changed outside a battle.</summary>
    public void CalcMameberHP()
    {
        foreach (PartySlot slot in Slots)
        {
            if (slot.pActor == null || !slot.gameObject.activeSelf) continue;
            CStatus status = slot.pActor.Status;
            slot.SetHP(status.PrgsHP, status.HP, status.MaxHP);
            slot.SetDie(status.IsDie);
        }
    }

    /// <summary>Marks the slots of the members as in battle.</summary>
    public void ActivateSlots()
    {
        foreach (PartySlot slot in Slots)
        {
            if (slot.pActor != null) slot.SetActivate(true);
        }
    }

    public void DeactivateSlots()
    {
        ActivateSlot = null;
        foreach (PartySlot slot in Slots)
        {
            slot.SetActivate(false);
            if (slot.pActor != null) slot.ShowWaitedEffect(false);
        }
    }
}
