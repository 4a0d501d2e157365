/*
 * Holds references to a hero panel, five buttons, a static hero shared by all instances, and saved
 * camera position, rotation and parent.
 */
using UnityEngine;

public class LobbyFriendInfo : MonoBehaviour
{
    public MyHeroInfo _myHeroInfo;
    public UIButton _btnGo;
    public UIButton _btnWhisper;
    public UIButton _btnMsg;
    public UIButton _btnDel;
    public UIButton _btnAdd;

    static CHero _actor;    

    Vector3 _saveCamPos;
    Quaternion _saveCamRot;

    Camera _camera;
    Transform _cameraParent;

    GameObject _tmpCameraRoot;
}
