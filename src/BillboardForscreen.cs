/*
 * Every LateUpdate, while a battle camera exists, turns this object to face along that camera's
 * forward direction.
 */
using UnityEngine;

public class BillboardForScreen : MonoBehaviour
{
  void LateUpdate()
  {
    if (PlayerControlManager.BattleCamera != null) {
      Vector3 vecLookAt = transform.position - PlayerControlManager.BattleCamera.transform.forward * -1;
      transform.LookAt(vecLookAt);
    }
  }
}
