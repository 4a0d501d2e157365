/*
 * Flies one shot object per target from a point on the attacker to each target's body point, then
 * fires the hit for its key and destroys itself. Init must run first: it resolves the launch
 * point, builds the shots and starts UpdateShot, which moves them every frame. shotObjects and tos
 * are parallel lists matched by index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Projectile : MonoBehaviour
{
  string key;
  CActor pAttacker;
  List<CActor> pTargets;

  Transform from;
  float shootTime;
  List<Transform> shotObjects = new List<Transform>();
  List<Transform> tos = new List<Transform>();

  public void Init(string key, CActor attacker, List<CActor> targets)
  {
    this.key = key;
    pAttacker = attacker;
    pTargets = targets;

    ActiveSkillInfo info = pAttacker.pUseSkill.ActiveInfo;
    
    KeyInfo keyInfo = info.GetKey(key);
    // The key's single effect names the launch dummy; zero or several effects are logged and leave
    // the default.
    string dummyCount = "body";

    if (keyInfo == null) {
      TELSAVAN.LogError("keyInfo is null = " + pAttacker.Status.NAME + " - " + info.Id + " - " + key);
    } else if (keyInfo.KeyEffectList.Count == 0 || keyInfo.KeyEffectList.Count >= 2) {
      TELSAVAN.LogError("Wrong ShotDummyCount = " + keyInfo.KeyEffectList.Count);
    } else {
      dummyCount = keyInfo.KeyEffectList[0].Dummy;
    }

    from = pAttacker.GetDummy(dummyCount);
    // A missing dummy triggers one reset and retry before falling back to the attacker's transform.
    if (from == null)
    {
      pAttacker.ResetDummys();
      from = pAttacker.GetDummy(dummyCount);
      if ( from == null ) {
        TELSAVAN.Log("from is null");
        from = pAttacker.transform;
      }
    }

    // Shots are built only after from is resolved, because each one starts at its position.
    for (int i = 0; i < pTargets.Count; i++) {
      CreateInstance(info, pTargets[i]);
    }

    shootTime = info.ShootTime;
    // A zero ShootTime falls back to 0.4 seconds, so the division in UpdateShot stays defined.
    if (shootTime == 0f) {
      shootTime = 0.4f;
    }

    // start move
    StartCoroutine(UpdateShot());
  }

  GameObject CreateInstance(ActiveSkillInfo skillInfo, CActor target)
  {
    GameObject obj = null;
    if (skillInfo.ShootPrefab.IsNullOrEmpty()) {
      obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
      obj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
    } else {
      obj = ResourceDB.GetInstance(skillInfo.ShootPrefab);
      if (obj == null) {
        TELSAVAN.Log("shootPrefab is null!!! = " + skillInfo.ShootPrefab);
        obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
        obj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
      }
    }

    obj.transform.parent = transform;
    obj.transform.position = from.position;
    obj.transform.LookAt(target.transform);

    shotObjects.Add(obj.transform);
    tos.Add(target.GetDummy("body"));

    return obj;
  }

  IEnumerator UpdateShot()
  {
    float p = 0f;
    float t = 0f;
    while (true) {
      // If the launch point is destroyed, the flight ends early but the hit below still fires.
      if (from == null) {
        break;
      }

      if (p >= 1f) {
        break;
      }

      t += Time.deltaTime;

      // With shootTime 0.4 and a 0.1-second frame, p becomes 0.25, a quarter of the way.
      // from.position is read every frame, so the shots follow a moving attacker.
      p = Mathf.Clamp01(t / shootTime);

      for (int i = 0; i < shotObjects.Count; i++) {
        // A shot whose target point is gone stays where it is.
        if (tos[i] != null) {
          shotObjects[i].position = Vector3.Lerp(from.position, tos[i].position, p);
        }
      }

      yield return null;
    }

    // 데미지
    pAttacker.On_EventKey_HIT(key);

    // ShotEnd
    for (int i = 0; i < shotObjects.Count; i++) {
      Destroy(shotObjects[i].gameObject);
    }

    shotObjects.Clear();
    tos.Clear();

    Destroy(gameObject);
  }
}
