/*
 * Runs a prize wheel popup in two modes: a normal spin that costs a roulette coin, and a mega spin
 * that follows it. A spin button press starts the wheel at once and sends the server request in
 * parallel. The reply sets the target slot angle and `isRecvEventItem`, which lets `Spin` hand
 * over to `ReduceSpeedSpin`, then `StopSpin`, then an optional `BoundSpin` backswing, before
 * `OnSpinFinish` shows the result popup. `isSpinning` spans the whole sequence, from the press
 * until the result popup opens, and blocks closing. `StickAnimation` runs for the popup's life and
 * bends the pointer stick from the wheel's angle within its current slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopAttendanceEvent : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Minimum seconds the wheel turns at full speed before it may slow down, even if the server
    /// has already replied.
    /// </summary>
    private const float waitSpinTime = 3.0f;

    /// <summary>
    /// Full speed is 3 turns per second, which is 1080 degrees per second in `Spin`,
    /// `ReduceSpeedSpin` and `StickAnimation`'s sources.
    /// </summary>
    private const float spinRotCountPerSecond = 3.0f;

    /// <summary>
    /// Set by a successful server reply and cleared in `OnSpinFinish`; `Spin` cannot leave full
    /// speed until it is true.
    /// </summary>
    private bool isRecvEventItem = false;

    /// <summary>
    /// Target wheel z angle, 45 degrees per slot: reward number 3 gives 90.
    /// </summary>
    private float selectedItemRotation = 0.0f;

    public GameObject normalTitle;

    public GameObject megalTitle;

    public GameObject spinPanel;

    public UIButton btnSpin;

    public UIButton btnClose;

    public UILabel reaminSpinCountLabel;

    public UILabel nextTimeLabel;

    public UILabel descLabel;

    public List<AttendanceEventItem> itemList;

    public GameObject spinStick;

    private string _reward_id = "";

    /// <summary>
    /// Token from the normal spin reply; it is sent with the mega spin request and passed to the
    /// result popup, then cleared after the mega reply.
    /// </summary>
    private string _random_str = "";

    /// <summary>
    /// Mega spin reply, kept until `OnSpinFinish` hands it to `ApplyGift`.
    /// </summary>
    private JSONObject eventData = null;

    private bool _isMega = false;

    /// <summary>
    /// True from a spin press until the result popup is shown; while true `On_BtnClose`, including
    /// the back key, does nothing.
    /// </summary>
    private bool isSpinning = false;

    #endregion Variables

    #region Method

    public static void ShowPopup()
    {
        // The player is also made to stand still in the field while the popup is open.
        NGUIScene.AddChild("Prefabs/UI/lobby/PopAttendanceEvent", true);

        PlayerHeros.Player.FieldStand();
    }

    void Awake()
    {
        // Back key and joystick are restored in `OnDestroy`, so destroying the popup is what
        // undoes both.
        BackKeyManager.Subscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);

        // 팝업창 띄워진경우 joystick 작동 못하게.
        PlayerControlManager.ActivateJoystick(false);

        InitItem(false);

        StartCoroutine(StickAnimation());

        // Starts fully transparent and fades to opaque over half a second.
        GetComponent<UIPanel>().alpha = 0;
        TweenAlpha.Begin(gameObject, 0.5f, 1.0f);
    }

    /// <summary>
    /// Fills the slots in order from `Roulette_1`, `Roulette_2`, ... (or the `MegaRoulette_` keys),
    /// one key per slot in `itemList`. Missing entries and entries of the other type are skipped
    /// and `j` packs the rest to the front, so trailing slots keep their old data if fewer keys
    /// match. The close button is disabled in mega mode.
    /// </summary>
    public void InitItem(bool isMega)
    {
        _isMega = isMega;

        if (!_isMega)
        {
            normalTitle.SetActive(true);
            megalTitle.SetActive(false);
            UI_Utill.ButtonEnable(btnClose, true);

            int j = 0;
            for (int i = 0; i < itemList.Count; i++)
            {
                string _key = "Roulette_" + (i + 1);

                DailyRewardInfo item = DailyRewardData.GetDailyReward(_key);
                if (item == null) continue;
                if (item.Type != "Normal") continue;

                itemList[j].SetData(item);

                j++;
            }
        }
        else
        {
            eventData = null;

            normalTitle.SetActive(false);
            megalTitle.SetActive(true);
            UI_Utill.ButtonEnable(btnClose, false);

            int j = 0;
            for (int i = 0; i < itemList.Count; i++)
            {
                string _key = "MegaRoulette_" + (i + 1);

                DailyRewardInfo item = DailyRewardData.GetDailyReward(_key);
                if (item == null) continue;
                if (item.Type == "Normal") continue;

                itemList[j].SetData(item);

                j++;
            }
        }

        WriteDesc(isMega);
        CheckSpinButton(isMega);
    }

    void OnDestroy()
    {
        BackKeyManager.Unsubscribe(BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose);

        // 팝업창 띄워진경우 joystick 작동 못하게. 닫으면 풀어줌.
        PlayerControlManager.ActivateJoystick(true);
    }

    /// <summary>
    /// Does nothing without a roulette coin. The wheel starts before the reply arrives, so the
    /// reply only has to supply where it stops.
    /// </summary>
    public void On_BtnSpin()
    {
        if (PlayerHeros.RouletteCoin <= 0) return;

        if (_isMega)
        {
            On_MegaBtnSpin();
            return;
        }

        isSpinning = true;
        StartCoroutine(Spin());

        EnableSpinButton(false);

        ClientNet.webServer.REQ_RouletteStart((int rcode, JSONObject data) =>
        {
            // `isSpinning` is cleared first because `On_BtnClose` refuses to close while it is
            // true.
            if (0 != rcode)
            {
                isSpinning = false;
                On_BtnClose();
                return;
            }

            // Local decrement for immediate display; a `roulette_coin` field in the reply then
            // overwrites it with the server value.
            PlayerHeros.RouletteCoin--;
            WriteDesc(false);

            _reward_id = data["reward_id"].str;
            _random_str = data["random_str"].str;

            if (data.HasField("roulette_coin"))
            {
                PlayerHeros.RouletteCoin = (int)data["roulette_coin"].n; // 룰렛코인
            }

            if (data.HasField("roulette_prog_time"))
            {
                PlayerHeros.setRouletteProgTime((int)data["roulette_prog_time"].n);
            }

            // Reward ids are parsed as prefix plus number: `Roulette_5` gives 5, so the target
            // angle is 45 × 4 = 180. An id without a numeric suffix makes `int.Parse` throw.
            string _rewardCode = _reward_id.Substring("Roulette_".Length);
            int rewardCode = int.Parse(_rewardCode);

            selectedItemRotation = 45 * (rewardCode - 1);
            isRecvEventItem = true;

            WriteDesc(false);

            // 배지 갱신
            RedDotMgr redMgr = MonoSingleton<RedDotMgr>.instance;
            redMgr.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>(false));
        });
    }

    /// <summary>
    /// Same flow as the normal spin, but it sends the saved `_random_str` and keeps the whole reply
    /// so `ApplyGift` can apply the reward amounts at the end.
    /// </summary>
    public void On_MegaBtnSpin()
    {
        isSpinning = true;
        StartCoroutine(Spin());
        EnableSpinButton(false);

        ClientNet.webServer.REQ_MegaRouletteReward(_random_str, (int rcode, JSONObject data) =>
        {
            if (0 != rcode)
            {
                isSpinning = false;
                On_BtnClose();
                return;
            }

            PlayerHeros.RouletteCoin--;
            WriteDesc(false);

            eventData = data;

            _reward_id = data["reward_id"].str;
            _random_str = string.Empty;

            if (data.HasField("roulette_coin"))
            {
                PlayerHeros.RouletteCoin = (int)data["roulette_coin"].n;
            }

            if (data.HasField("roulette_prog_time"))
            {
                PlayerHeros.setRouletteProgTime((int)data["roulette_prog_time"].n);
            }

            string _rewardCode = _reward_id.Substring("MegaRoulette_".Length);
            int rewardCode = int.Parse(_rewardCode);

            selectedItemRotation = 45 * (rewardCode - 1);
            isRecvEventItem = true;

            // 배지 갱신
            RedDotMgr redMgr = MonoSingleton<RedDotMgr>.instance;
            redMgr.UpdateRedDotMono(UI_Utill.GetComponentFromRoot<LobbyMain>(false));
        });
    }

    public void On_BtnClose()
    {
        if (isSpinning) return;

        Destroy(gameObject);
    }

    /// <summary>
    /// Speed ramps linearly from 0 to 1080 degrees per second over the first second (`Mathf.Lerp`
    /// clamps its factor at 1), then holds. It leaves only when both three seconds have passed and
    /// the reply has arrived, so a slow server keeps it spinning at full speed.
    /// </summary>
    IEnumerator Spin()
    {
        float currentSpinTime = 0f;

        while (true)
        {
            currentSpinTime += Time.deltaTime;
            if (currentSpinTime >= waitSpinTime && isRecvEventItem)
            {
                StartCoroutine(ReduceSpeedSpin());
                break;
            }

            float rotSpeed = Mathf.Lerp(0, 360 * spinRotCountPerSecond, currentSpinTime);
            spinPanel.transform.Rotate(Vector3.forward, rotSpeed * Time.deltaTime);

            yield return null;
        }
    }

    IEnumerator ReduceSpeedSpin()
    {
        float accumRot = 0.0f;
        float startRot = spinPanel.transform.eulerAngles.z;
        float destRot = selectedItemRotation;

        // Plans one extra full turn plus the gap to the target. From 300 to a target of 90, the
        // total is 1080 − 210 = 870 degrees, and 300 + 870 = 1170 is 90 modulo 360.
        float totalRot = 360 * spinRotCountPerSecond + (destRot - startRot);

        while (true)
        {
            // Speed falls linearly with progress, from 1080 degrees per second at the start to 40
            // at the planned end.
            float acc = Mathf.Lerp(360 * spinRotCountPerSecond, 40, accumRot / totalRot);
            float rot = acc * Time.deltaTime;
            accumRot += rot;

            if (accumRot >= totalRot)
            {
                spinPanel.transform.Rotate(Vector3.forward, rot);
                // `StopSpin` continues from the final speed so the slowdown has no jump, and
                // `OnSpinFinish` runs half a second after it ends.
                yield return StartCoroutine(StopSpin(acc));
                yield return new WaitForSeconds(0.5f);
                OnSpinFinish();
                break;
            }

            spinPanel.transform.Rotate(Vector3.forward, rot);

            yield return null;
        }

    }

    /// <summary>
    /// Brakes from `prevAcc` to zero in `randValue` seconds (0.8–1.3), covering about `prevAcc` ×
    /// `randValue` / 2 degrees, so the exact resting point varies from spin to spin.
    /// </summary>
    IEnumerator StopSpin(float prevAcc)
    {
        float acc = prevAcc;
        bool isBound = false;
        float randValue = Utils.RandomRange(0.8f, 1.3f);

        float boundAcc = 0;

        while (true)
        {
            acc -= (Time.deltaTime * prevAcc) / randValue;
            float rot = acc * Time.deltaTime;

            spinPanel.transform.Rotate(Vector3.forward, rot);

            float calcRot = GetCalcRotation(spinPanel.transform.localRotation.eulerAngles.z);
            // Records the speed at the first moment the wheel is 15 degrees or more into a slot,
            // the angle where `StickAnimation` starts bending the stick.
            if (calcRot >= 15f && !isBound)
            {
                boundAcc = acc;
                isBound = true;
            }

            if (acc <= 0)
            {
                if (isBound)
                {
                    // `BoundSpin` is started without waiting, so the backswing can still be moving
                    // during the half-second pause and the result popup.
                    StartCoroutine(BoundSpin(boundAcc * 0.75f * randValue));
                }

                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Turns the wheel backwards, braking linearly from `prevAcc` to zero over one second.
    /// </summary>
    IEnumerator BoundSpin(float prevAcc)
    {
        float acc = prevAcc;

        while (true)
        {
            acc -= (Time.deltaTime * prevAcc) / 1.0f;
            float rot = acc * Time.deltaTime;

            spinPanel.transform.Rotate(Vector3.forward, -rot);

            if (acc <= 0)
            {
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Normal mode re-enables the button only when another coin is held and `RouletteProgTime` is
    /// 0. Mega mode always leaves it disabled. Clearing `isRecvEventItem` makes the next `Spin`
    /// wait for a fresh reply.
    /// </summary>
    private void OnSpinFinish()
    {
        if (_isMega)
        {
            ApplyGift(eventData);
        }

        if (_isMega)
        {
            EnableSpinButton(false);
        }
        else
        {
            if (PlayerHeros.RouletteCoin > 0 && PlayerHeros.RouletteProgTime == 0) EnableSpinButton(true);
            else EnableSpinButton(false);
        }

        isRecvEventItem = false;

        DailyRewardInfo item = DailyRewardData.GetDailyReward(_reward_id);

        PopSelectedAttendanceEventItem.ShowPopup(item, _random_str, _isMega);

        // Cleared last, so the popup can only be closed after the result popup has been opened.
        isSpinning = false;
    }

    void WriteRemainSpinCount(int _spinCount)
    {
        // Shows `x3` for 3; zero or a negative count clears the label.
        if (_spinCount > 0) reaminSpinCountLabel.text = string.Format("x{0}", _spinCount);
        else reaminSpinCountLabel.text = string.Empty;
    }

    public void WriteDesc(bool isMega)
    {
        nextTimeLabel.text = LocalizeManager.Translate("소지 룰렛코인", PlayerHeros.RouletteCoin);
        if (PlayerHeros.RouletteProgTime != 0)
        {
            // Integer division gives whole minutes plus one: 90 gives 2, 120 gives 3.
            int remainMinutes = (PlayerHeros.RouletteProgTime + 60) / 60;
            nextTimeLabel.text += "\n";
            nextTimeLabel.text += string.Format("{0} mins left", remainMinutes);
        }
    }

    /// <summary>
    /// Angle within the current 45-degree slot (360 / 8 in integer math): 100 gives 100 − 45 × 2 =
    /// 10.
    /// </summary>
    private float GetCalcRotation(float originalRot)
    {
        float onceAngle = 360 / (8); // 8개 가정. (전체칸 개수)
        int division = (int)(originalRot / onceAngle);
        float rot = originalRot - onceAngle * division;

        return rot;
    }

    IEnumerator StickAnimation()
    {
        float onceAngle = 360 / (8); // 8개 가정. (전체칸 개수)

        while (true)
        {
            float rot = GetCalcRotation(spinPanel.transform.localRotation.eulerAngles.z);
            float stickRot = 0;

            // Within a slot the stick rests below 15 degrees and bends toward −80 from 15 on.
            // Inside the middle band the blend runs over 30 degrees, so 30 gives −40. From 40 to
            // 45 it springs back from −80 to 0, so 42.5 gives −40.
            if (rot < 15)
            {
                stickRot = 0;
            }
            else if (rot < 40)
            {
                stickRot = Mathf.Lerp(0, -80, (rot - 15) / (onceAngle - 15));
            }
            else if (rot <= 45)
            {
                stickRot = Mathf.Lerp(-80, 0, (rot - 40) / (onceAngle - 40));
            }

            spinStick.transform.localRotation = Quaternion.AngleAxis(stickRot, Vector3.forward);

            yield return null;
        }
    }

    /// <summary>
    /// Server values replace the local totals rather than adding to them; only a material entry is
    /// added to the inventory. `_reward_id` must name an existing reward, since its `Reward` is
    /// read for the log line.
    /// </summary>
    public void ApplyGift(JSONObject data)
    {
        DailyRewardInfo item = DailyRewardData.GetDailyReward(_reward_id);
        TELSAVAN.Log("Reward Type - " + item.Reward.RewardType);

        if (data.HasField("gold"))
        {
            PlayerHeros.Gold = (int)data["gold"].n;
        }

        if (data.HasField("crystal"))
        {
            int crystal = (int)data["crystal"].n;
            PlayerHeros.Crystal = crystal;
        }

        if (data.HasField("guild_coin"))
        {
            PlayerHeros.GuildCoin = (int)data["guild_coin"].n;
        }

        if (data.HasField("arena_point"))
        {
            MonoSingleton<ArenaManager>.instance.arena_point = (int)data["arena_point"].n;
        }

        if (data.HasField("stamina"))
        {
            PlayerHeros.CurStamina = (int)data["stamina"].n;
        }

        if (data.HasField("friend_point"))
        {
            PlayerHeros.FriendshipPoint = (int)data["friend_point"].n;
        }

        if (data.HasField("material"))
        {
            MaterialItem mItem = PlayerHeros.JsonToMaterialItem(data["material"]);
            PlayerInventory.AddItem(mItem, true);
        }

    }

    public void CheckSpinButton(bool isMega)
    {
        if (!isMega)
        {
            if (PlayerHeros.RouletteCoin > 0 && PlayerHeros.RouletteProgTime == 0) EnableSpinButton(true);
            else EnableSpinButton(false);
        }
        else
        {
            // Mega mode enables the button without checking coins or wait time.
            EnableSpinButton(true);
        }
    }

    private void EnableSpinButton(bool isEnable)
    {
        // Requires a `TweenScale` on the spin button. Disabling resets the tween to its start
        // before turning it off, so the button stays at its starting scale.
        TweenScale _ts = btnSpin.GetComponent<TweenScale>();

        if (isEnable)
        {
            btnSpin.isEnabled = true;
            _ts.enabled = true;
            _ts.PlayForward();
        }
        else
        {
            btnSpin.isEnabled = false;
            _ts.ResetToBeginning();
            _ts.enabled = false;
        }
    }

    #endregion Method
}
