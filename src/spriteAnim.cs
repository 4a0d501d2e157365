/*
 * Flips a UISprite through named frames at a set rate while started, and calls a callback on each
 * wrap to the first frame.
 */
using UnityEngine;
using System;

public class spriteAnim : MonoBehaviour
{
    string[] _frameNames = { "ani_reinforcement1", "ani_reinforcement2"
                        , "ani_reinforcement3", "ani_reinforcement4" };

    public UISprite _spr;

    int _frameNum = 0;
    float _deltaFrame = 0;
    float _fps = 8f;        // 초당 프레임
    bool _isStart = false;
    Action _onLoop = null;

    void Start()
    {

    }

    void Update()
    {
        if (!_isStart)
            return;

        // The default 8 fps gives 0.125 s per frame.
        float delay = 1 / _fps;

        _deltaFrame += Time.deltaTime;
        if (_deltaFrame > delay)
        {
            // Any time past the delay is discarded.
            _deltaFrame = 0;
            ++_frameNum;

            if (_frameNum >= _frameNames.Length)
            {
                _frameNum = 0;
                if (_onLoop != null)
                    _onLoop();
            }
            UI_Utill.setTexture(_spr, null, _frameNames[_frameNum], true);
        }
    }

    public void SetFrame(string[] frames, int fps, Action OnLoop = null)
    {
        // An fps of 0 makes the delay infinite, so frames never advance.
        _fps = fps;
        _frameNames = frames;
        _onLoop = OnLoop;
    }

    public void start(bool isStart = true)
    {
        _isStart = isStart;
    }
}
