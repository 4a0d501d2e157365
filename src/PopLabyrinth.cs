/*
 * One stage node on the labyrinth map. It shows its Id and forwards clicks to LabyrinthScene
 * behind level gates. LabyrinthMap sets its clear, player and friend markers after InitData has
 * reset them.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopLabyrinth : MonoBehaviour
{
    [HideInInspector]
    public LabyrinthInfo Info;

    public UISprite _sprBg;
    public UISprite _sprClear;
    public UISprite _sprFriends;
    public UITexture _sprMy;

    public UILabel _LabyrinthNum;

    CActor _Player;

    /// <summary>
    /// Set by Deactivate on the boss node; it turns selection into the end message.
    /// </summary>
    bool IsLast;

    List<CActor> _playOnfriendList = new List<CActor>();

    // Use this for initialization
    void Start()
    {
        // A missing Info or negative Id leaves the number blank.
        if (Info != null && Info.Id >= 0)
        {
            _LabyrinthNum.text = Info.Id.ToString();
        }
        else
        {
            _LabyrinthNum.text = string.Empty;
        }
	}

    //Action
    public void OnClick_Selected()
    {
        if (IsLast)
        {
            popMsgBox.Pop(LocalizeManager.Translate("maze_end"), "MT_OK");
            return;
        }

        if (Info.Id >= 0)
        {
            // Ids above 20 need "Labyrinth3" open, and Ids 11 to 20 need "Labyrinth2"; Ids up to
            // 10 have no gate. A locked stage returns without any message.
            if (Info.Id > 20)
            {
                if (LevelLimitData.IsOpen("Labyrinth3") == false)
                    return;
            }
            else if (Info.Id > 10)
            {
                if (LevelLimitData.IsOpen("Labyrinth2") == false)
                    return;
            }

            LabyrinthScene.instance.OnSelected(Info);
        }
    }

    public void Deactivate()
    {
        IsLast = true;
    }

    public void InitData()
    {
        _playOnfriendList.Clear();
        _sprClear.gameObject.SetActive(false);
        _sprFriends.gameObject.SetActive(false);
        _sprMy.gameObject.SetActive(false);
    }

    public void LabyrinthClear()
    {
        _sprClear.gameObject.SetActive(true);
    }

    public void PlayOnPlayer(CActor actor)
    {
        _Player = actor;

        // The face texture arrives through a callback, so the player marker appears only once the
        // texture is delivered.
        _Player.GetFaceTexture(delegate(Texture2D tex)
        {
            _sprMy.mainTexture = tex;
            _sprMy.gameObject.SetActive(true);
        });
    }

    public void FriendOnPlay(CActor actor)
    {
        // The icon depends on the friend count after adding: one shows icon_human3 and two shows
        // icon_human4. A third or later friend leaves the icon as it was. InitData resets the
        // count.
        _playOnfriendList.Add(actor);

        if (_playOnfriendList.Count == 0)
        {
            _sprFriends.gameObject.SetActive(false);
        }
        else if (_playOnfriendList.Count == 1)
        {
            _sprFriends.gameObject.SetActive(true);
            _sprFriends.spriteName = "icon_human3";
            _sprFriends.MakePixelPerfect();
        }
        else if (_playOnfriendList.Count == 2)
        {
            _sprFriends.gameObject.SetActive(true);
            _sprFriends.spriteName = "icon_human4";
            _sprFriends.MakePixelPerfect();
        }
    }
}
