/*
 * Builds the display records that the gacha result screens show for each pulled reward: a name, a
 * numeric grade, a type string and, for weapons, armor and ally monsters, a hidden 3D model
 * parented under a given transform. One entry point takes an id, a grade string and a type string
 * and dispatches to the per-type Create methods. The other takes a received InvenItem or
 * AllyMonster and fills the record from it. Each Create method reads static data by id. The
 * model-building ones call a matching Attach method and deactivate the result, so the caller
 * decides when the model appears.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plain record. recvData keeps the received item object for items and the monster's model for ally
/// monsters.
/// </summary>
public class GachaVisualData {
	public string id;
	public string name;
	public int grade;
	public string type;
	public GameObject model;
	public string key;
    public object recvData;

	private static Dictionary<string, int> bid;

	/// <summary>
	/// The type is lowercased only for matching, so "Weapon" and "WEAPON" take the same branch
	/// while gc.type keeps the caller's casing. "armor" and "armorset" both build armor, and
	/// accessory and material records get no model.
	/// </summary>
	public static GachaVisualData CreateGachaVisualData (string id, string grade, string type, Transform parent) {
		GachaVisualData gc = null;
		switch (type.ToLower ()) {
		case "weapon":
			gc = CreateWeaponData (id, grade, parent);
			break;
		case "armor":
		case "armorset":
			gc = CreateArmorData (id, grade, parent);
			break;
		case "monster":
			gc = CreateMonsterData (id, parent);
			break;
		case "accessory":
            gc = CreateAccessoryData(id, null);
			break;
		case "material":
			gc = CreateMaterialData (id, null);
			break;
		}
		gc.id = id;
		gc.type = type;
		return gc;
	}

    /// <summary>
    /// Item records built here get no model: type is set to a capitalized name and grade is
    /// converted from the item's grade string. Ally monsters go through CreateMonsterData, so they
    /// get a hidden model under parent, and recvData points at that model rather than at the
    /// received object.
    /// </summary>
    public static GachaVisualData CreateGachaVisualData(object o, Transform parent)
    {
        GachaVisualData gc = null;
        InvenItem item = null;
        AllyMonster monster = null;

        string grade = string.Empty;
        string id = string.Empty;
        if (o is InvenItem)
        {
            item = o as InvenItem;
            id = item.Id;
            grade = item.Grade;
            
            if(item is WeaponItem)
            {
                gc = new GachaVisualData();
                gc.type = "Weapon";
                gc.name = item.GetStaticInfo().Name;
                gc.grade = GachaEffectScene.ItemGradeToNumber(grade);
                gc.recvData = o;
            }
            else if(item is ArmorItem)
            {
                gc = new GachaVisualData();
                gc.type = "Armor";
                gc.name = item.GetStaticInfo().Name;
                gc.grade = GachaEffectScene.ItemGradeToNumber(grade);
                gc.recvData = o;
            }
            else if (item is AccessoryItem)
            {
                gc = new GachaVisualData();
                gc.type = "Accessory";
                gc.name = item.GetStaticInfo().Name;
                gc.grade = GachaEffectScene.ItemGradeToNumber(grade);
                gc.recvData = o;
            }
            else if(item is MaterialItem) 
            {
                gc = new GachaVisualData();
                gc.type = "Material";
                gc.name = item.GetStaticInfo().Name;
                gc.grade = GachaEffectScene.ItemGradeToNumber(grade);
                gc.recvData = o;
            }



            gc.id = item.Id;
        }
        else if(o is AllyMonster)
        {
            monster = o as AllyMonster;
            id = monster.Id;
            gc = GachaVisualData.CreateMonsterData(id, parent);
            gc.id = monster.Id;
            
            gc.recvData = gc.model;
        }
        return gc;

    }

	// 아군 몬스터의 비주얼 데이터를 생성한다
	public static GachaVisualData CreateMonsterData (string id, Transform parent) {
		GachaVisualData gc = new GachaVisualData ();
        MonsterAllyInfo info = MonsterAllyData.GetData(id);
        gc.name = info.Name;
        gc.grade = info.Grade;
        gc.model = GachaVisualData.AttachMonsterModel(id, parent);
        gc.model.SetActive(false);
		return gc;
	}

	public static GameObject AttachMonsterModel (string id, Transform parent) {
        GameObject go;
		CMonster monster = ActorManager.CreateAllyMonster (id, true);
        go = monster.gameObject;
		// Setting Transform.parent keeps the world transform and so rewrites localScale. The scale
		// read before reparenting is restored so the model keeps its own prefab scale.
		Vector3 scale = go.transform.localScale;
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
        go.transform.localScale = scale;
        return go;
	}

	// 무기데이터 생성
	public static GachaVisualData CreateWeaponData (string id, string grade, Transform parent) {
		GachaVisualData gc = new GachaVisualData ();
		WeaponInfo info = WeaponData.GetData (id);
		gc.name = info.Name;
		gc.grade = GachaEffectScene.ItemGradeToNumber (grade);
		gc.model = GachaVisualData.AttachWeaponModel (id, parent);

		gc.model.SetActive (false);
		return gc;
	}

    /// <summary>
    /// Instantiates a dummy rig chosen by the weapon's AnimType (an AnimType X loads
    /// "prefabs/Gacha/GachaWeaponDummy/X"). It then mounts the left- and right-hand weapon models
    /// on the rig's child transforms named L_hand and R_hand.
    /// </summary>
    public static GameObject AttachWeaponModel(string id, Transform parent)
    {

        GameObject go;
		

		WeaponInfo info = WeaponData.GetData (id);


		Dictionary<string, string> prefabDic = new Dictionary<string, string>
		{ 
			{ "L_hand", info.LHandPrefab }, 
			{ "R_hand", info.RHandPrefab } 
		};

		const string path = "prefabs/Gacha/GachaWeaponDummy/";
		string animType = info.AnimType;

		string prefab = path + animType;
		go = Object.Instantiate(Resources.Load(prefab)) as GameObject;
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		foreach(var item in prefabDic) {
			string key = item.Key;
			string resourcePath = item.Value;

			// A hand whose prefab path is empty gets no model.
			if(string.IsNullOrEmpty(resourcePath)) continue;
		

			GameObject modelPrefab = ResourceDB.GetInstance(resourcePath);
            modelPrefab.gameObject.layer = LayerMask.NameToLayer("Character");


			// Local rotation and scale are saved before reparenting and restored after, because
			// changing the parent rewrites them to keep the world transform.
			Quaternion rotation = modelPrefab.transform.localRotation;
			Vector3 scale = modelPrefab.transform.localScale;

			modelPrefab.transform.parent = go.transform.FindChild(key);
			modelPrefab.transform.localPosition = Vector3.zero;
			modelPrefab.transform.localRotation = rotation;
			modelPrefab.transform.localScale = scale;


		}

		return go;
    }

	// 방어구 데이터
	public static GachaVisualData CreateArmorData (string id, string grade, Transform parent) {
		GachaVisualData gc = new GachaVisualData ();
		ArmorInfo info = ArmorData.GetData (id);
		gc.grade = GachaEffectScene.ItemGradeToNumber (grade);
		gc.name = info.Name;
		gc.model = GachaVisualData.AttachArmorModel (id, parent);
		gc.model.SetActive (false);
		return gc;
	}

	/// <summary>
	/// Wraps the armor model in an empty object named after the armor, with the model at the
	/// holder's origin and unit scale.
	/// </summary>
	public static GameObject AttachArmorModel (string id, Transform parent) {

	
		ArmorInfo info = ArmorData.GetData (id);
		
		GameObject go = new GameObject(info.Name);
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;

		
        string postFix = PlayerHeros.Player.GetGenderPostFix(); 
        
        ArmorInfo armorInfo = ArmorData.GetData(id);


		// The player's gender postfix is appended to the armor's model path, so the same armor id
		// loads a different model per gender.
		string path = armorInfo.Model + postFix;
       
		GameObject model = ResourceDB.GetInstance (path);
        model.transform.parent = go.transform;

		model.transform.localPosition = Vector3.zero;
        model.transform.localScale = Vector3.one;
        return go;
	}

	/// <summary>
	/// Accessory and material records carry only name and grade, with the grade string taken from
	/// static data rather than from the caller.
	/// </summary>
	public static GachaVisualData CreateAccessoryData (string id, Transform parent) {
		GachaVisualData gc = new GachaVisualData ();
        AccessoryInfo info = AccessoryData.GetData(id);
        gc.name = info.Name;
        gc.grade = GachaEffectScene.ItemGradeToNumber(info.Grade);
		return gc;
	}

	// 재료아이템 데이터
	public static GachaVisualData CreateMaterialData (string id, Transform parent) {
		GachaVisualData gc = new GachaVisualData ();
        MaterialInfo info = MaterialData.GetData(id);
        gc.name = info.Name;
        gc.grade = GachaEffectScene.ItemGradeToNumber(info.Grade);
		return gc;
	}
}
