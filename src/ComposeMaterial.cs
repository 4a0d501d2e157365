/// <summary>
/// One ingredient of a compose recipe: Count of item Id, whose kind is MaterialType ("Weapon",
/// "Armor", an accessory slot name, or a material type).
/// </summary>
public class ComposeMaterial
{
	public string Id;
	public string MaterialType;
	public int Count;
}
