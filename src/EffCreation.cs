/*
 * Activate destroys the previous effect, then instantiates the effects prefab for the given class
 * (Defender 0, DarkWarrior 1, Gunner 2, Magician 3) and activates the new instance.
 */
using UnityEngine;
using System.Collections.Generic;
public class EffCreation : MonoBehaviour
{
	GameObject go;	

	public GameObject[] effects = new GameObject[4];
	static Dictionary<string, int> bhp = null;

	public void Activate(string className)
	{
		if(go != null)
			Destroy(go);

		switch(className)
		{
		case "Defender" :
			go = (GameObject)Instantiate(effects[0]);
			break;

		case "DarkWarrior" :
			go = (GameObject)Instantiate(effects[1]);
			break;

		case "Gunner" :
			go = (GameObject)Instantiate(effects[2]);
			go.SetActive(true);
			break;

		case "Magician" :
			go = (GameObject)Instantiate(effects[3]);
			break;
		}

		if(go != null)
			go.SetActive(true);
	}
}
