/*
 * Draws world markers on a top-down minimap camera. addMark instantiates a marker prefab under
 * this object for a MonoBehaviour or GameObject target, first removing any earlier marker for that
 * target. Every FixedUpdate, RefreshMarks copies each target's x and z onto its marker while
 * keeping the marker's own height. It also turns MonoBehaviour markers to their target's heading
 * and updates a boss arrow at the minimap edge. Init creates that arrow, so it must run before
 * SetBossMark is reached.
 */
using System.Collections.Generic;
using UnityEngine;

public class MiniMapRenderer : MonoBehaviour
{
    public Camera _miniMapCam;
    public RenderTexture _minimapTxtr;
    public Material _minimapMaterial;
    private float _offset = 5f;
    private float _size = 210f;
    private Rect rcRect;

    private GameObject _bossMarkArrow;

    /// <summary>
    /// These map markers to their targets. The keys are the marker objects, so finding a target's
    /// marker is a linear search over the values.
    /// </summary>
    private Dictionary<GameObject, MonoBehaviour> _mbMarks = new Dictionary<GameObject, MonoBehaviour>();
    private Dictionary<GameObject, GameObject> _goMarks = new Dictionary<GameObject, GameObject>();

    void FixedUpdate()
    {
        RefreshMarks();
    }

    private void RefreshMarks()
    {
        foreach (var kv in _mbMarks)
        {
            MonoBehaviour mb = kv.Value;
            // A destroyed target compares equal to null, so its marker is skipped and keeps its
            // last position until removeMark is called.
            if (mb == null) continue;
            var target = mb.gameObject;
            var mark = kv.Key;
            if (target == null) continue;

            // if 로비 and 캐릭
            if (Application.loadedLevelName == "Lobby")
            {
                // In the Lobby scene only CHero markers turn with the target, rotated 180 degrees,
                // and other markers get a yaw of 0. In every other scene all markers follow the
                // target's yaw plus 180.
                if (mb is CHero)
                {
                    var angle = target.transform.eulerAngles;
                    angle.y += 180;
                    mark.transform.eulerAngles = angle;
                }
                else
                {
                    var angle = target.transform.eulerAngles;
                    angle.y = 0;
                    mark.transform.eulerAngles = angle;
                }
            }
            else
            {
                var angle = target.transform.eulerAngles;
                angle.y += 180;
                mark.transform.eulerAngles = angle;
            }

            var targetTransform = target.transform;
            mark.transform.position = new Vector3(targetTransform.position.x, mark.transform.position.y,
                targetTransform.position.z);
        }

        // 보스마크
        SetBossMark();

        // 그냥 마크
        foreach (var kv in _goMarks)
        {
            var target = kv.Value;
            var mark = kv.Key;
            if (target == null) continue;

            var targetTransform = target.transform;
            mark.transform.position = new Vector3(targetTransform.position.x, mark.transform.position.y,
                targetTransform.position.z);
        }
    }

    private void CleanData()
    {
    }

    /// <summary>
    /// 초기화
    /// </summary>
    /// <param name="size"></param>
    /// <param name="rotY"></param>
    public void Init(int size, float rotY)
    {
        // The camera keeps its current pitch and roll and only its yaw is replaced by rotY; the
        // boss arrow starts at yaw rotY minus 180.
        _miniMapCam.orthographicSize = size;
        var r = _miniMapCam.transform.rotation.eulerAngles;
        r.y = rotY;
        Quaternion quat = new Quaternion();
        quat.eulerAngles = r;
        _miniMapCam.transform.rotation = quat;

        var prefab = (GameObject) Resources.Load("MiniMap/markBossArrow", typeof (GameObject));
        _bossMarkArrow = (GameObject) Instantiate(prefab);
        _bossMarkArrow.transform.rotation = Quaternion.Euler(0f, -180f + rotY, 0f);
    }

    public bool Zoom(bool zoom)
    {
        // Each step is (26 - 10) / 5 = 3.2 units of orthographic size, and zooming in makes the
        // size smaller.
        int level = 5;
        float minSize = 10;
        float maxSize = 26;

        var size = GetSize();

        if (zoom)
        {
            size -= (maxSize - minSize)/level;
        }
        else
        {
            size += (maxSize - minSize)/level;
        }

        // Reaching a limit clamps the size and returns false even though it changed. For example,
        // 13.2 zoomed in gives 10.0, which is set to 10 and reports false, while 16 zoomed in
        // gives 12.8 and true.
        if (size <= minSize)
        {
            SetSize(minSize);
            return false;
        }
        if (size >= maxSize)
        {
            SetSize(maxSize);
            return false;
        }

        SetSize(size);
        return true;
    }

    public void SetSize(float size)
    {
        _miniMapCam.orthographicSize = size;
    }

    public float GetSize()
    {
        return _miniMapCam.orthographicSize;
    }

    public GameObject addMark(MonoBehaviour targetMo, string prefabPath)
    {
        removeMark(targetMo);

        var targetTransform = targetMo.gameObject.transform;
        var prefab = (GameObject) Resources.Load(prefabPath, typeof (GameObject));
        var mark = (GameObject) Instantiate(prefab);
        mark.transform.parent = this.gameObject.transform;

        // The player's marker sits 18 below the camera and every other marker 20 below, which puts
        // the player's marker 2 units closer to the top-down camera.
        if (PlayerHeros.Player == targetMo)
        {
            mark.transform.position = new Vector3(targetTransform.position.x, _miniMapCam.transform.position.y - 18,
                targetTransform.position.z);
        }
        else
        {
            mark.transform.position = new Vector3(targetTransform.position.x, _miniMapCam.transform.position.y - 20,
                targetTransform.position.z);
        }

        _mbMarks.Add(mark, targetMo);

        return mark;
    }

    public void removeMark(MonoBehaviour targetMo)
    {
        foreach (var kv in _mbMarks)
        {
            if (kv.Value == targetMo)
            {
                var mark = kv.Key;
                // Returning right after Remove is needed, since continuing the foreach after
                // changing the dictionary would throw.
                _mbMarks.Remove(kv.Key);
                Destroy(mark);
                return;
            }
        }
    }

    public void addMark(GameObject targetGo, string prefabPath)
    {
        // Removing first keeps one marker per target. Without it, Add would still succeed because
        // the key is the new marker, and the old marker would be left behind.
        removeMark(targetGo);

        var targetTransform = targetGo.transform;
        var prefab = (GameObject) Resources.Load(prefabPath, typeof (GameObject));
        var mark = (GameObject) Instantiate(prefab);
        mark.transform.parent = this.gameObject.transform;
        mark.transform.position = new Vector3(targetTransform.position.x, _miniMapCam.transform.position.y - 20,
            targetTransform.position.z);

        _goMarks.Add(mark, targetGo);
    }

    public void removeMark(GameObject targetGo)
    {
        foreach (var kv in _goMarks)
        {
            if (kv.Value == targetGo)
            {
                var mark = kv.Key;
                _goMarks.Remove(kv.Key);
                Destroy(mark);
                return;
            }
        }
    }

    private void SetBossMark()
    {
        if (DungeonScene.m_RandomTile != null)
        {
            var boss = DungeonScene.m_RandomTile.GetBoss();
            if (boss)
            {
                if (_bossMarkArrow.transform.parent == null)
                {
                    _bossMarkArrow.transform.parent = this.gameObject.transform;
                }

                var playerPos = PlayerHeros.Player.gameObject.transform.position;
                var bossPos = boss.gameObject.transform.position;
                var distVec = bossPos - playerPos;
                // The height difference is dropped so distance and direction are measured on the
                // ground plane.
                distVec.y = 0;

                float dist = Vector3.Magnitude(distVec);
                distVec.Normalize();

                float magRadius = 22f;

                // The arrow hides while the boss is within 18 units (22 minus 4). Farther away it
                // sits on a circle of radius 22 around the player, pulled in by half its width.
                // For example, a boss 30 units east with an arrow 2 units wide gives an arrow 21
                // units east.
                if (dist < magRadius - 4f)
                {
                    _bossMarkArrow.gameObject.SetActive(false);
                    return;
                }

                _bossMarkArrow.gameObject.SetActive(true);

                var bossArrowSize = _bossMarkArrow.gameObject.renderer.bounds.size;

                _bossMarkArrow.transform.eulerAngles = Quaternion.LookRotation(distVec, Vector3.up).eulerAngles;
                Vector3 bossArrowPos = playerPos + distVec*(magRadius - bossArrowSize.x/2);
                bossArrowPos.y = _miniMapCam.transform.position.y - 20;
                _bossMarkArrow.transform.position = bossArrowPos;
            }
            else
            {
                // Without a boss the arrow is detached from the minimap but keeps its last active
                // state; the next boss reattaches it.
                _bossMarkArrow.transform.parent = null;
            }
        }
    }
}
