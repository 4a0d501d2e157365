/// <summary>
/// Inventory category of an item. Equip is another name for Equipment (weapons and armor).
/// </summary>
public enum ItemCategory
{
	Equipment = 0,
	Equip = Equipment,
	Accessory = 1,
	Material = 2,
	Skill = 3,
	Decoration = 4,
}
