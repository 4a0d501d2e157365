using UnityEngine;

/// <summary>
/// Popup component that only holds the description label shown when a reinforce fails.
/// </summary>
public class ItemReinforceFail : MonoBehaviour {

	public UILabel _desc;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
