/*
 * Keeps client-side copies of the player's notifications and announcement notices, filled from web
 * server requests. Requests go through ClientNet.webServer, and their responses arrive in static
 * handlers that update the static lists and then call the caller's optional callback, but only
 * when the result code is 0. Pending callbacks and the id being deleted sit in static fields, so a
 * new request of the same kind replaces the earlier one's callback. Deleting everything triggers a
 * full list refetch, while deleting one id only removes it locally.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GMNotiInfo
{
    public int num;
    public string subject;
    public string date;
    public string msg;
    public string icon;
}

public class NotificationManager
{
    public static List<NotiInfo> notification = new List<NotiInfo>();
    public static List<GMNotiInfo> notice_list = new List<GMNotiInfo>();

    /// <summary>
    /// Held until the list response arrives; it is cleared after a successful reply but left in
    /// place when the code is nonzero.
    /// </summary>
    static System.Action<int, JSONObject> On_RecvList = null;
    public static void UpdateFromSrv(System.Action<int, JSONObject> On_RecvCall = null)
    {
        On_RecvList = On_RecvCall;
        ClientNet.webServer.REQ_Notification(OnRecvList);
    }

    static void OnRecvList(int rcode, JSONObject data)
    {
        if (rcode == 0)
        {
            updateNotiFromSrv(data);
            if (On_RecvList != null)
            {
                On_RecvList(rcode, data);
            }
            On_RecvList = null;
        }
    }

    static void updateNotiFromSrv(JSONObject data)
    {
        // The list is rebuilt from scratch, so entries missing from the response disappear; each
        // item parses itself via readFromJson.
        notification.Clear();

        JSONObject _noti = data["notification"];
        for (int ii = 0; ii < _noti.Count; ii ++)
        {
            JSONObject _one = _noti[ii];
            NotiInfo noti = new NotiInfo();
            noti.readFromJson(_one);
            notification.Add(noti);
        }
    }

    /// <summary>
    /// Holds either a single notification id or the "All" marker, which OnRecvDel reads back to
    /// choose between a refetch and a local removal.
    /// </summary>
    static string _dellNotiID = null;
    static System.Action<int, JSONObject> On_RecvDel = null;
    public static void DelAll(System.Action<int, JSONObject> On_Recv = null)
    {
        _dellNotiID = "All";
        On_RecvDel = On_Recv;
        ClientNet.webServer.REQ_NotificationDel(_dellNotiID, OnRecvDel);
    }
    public static void DelNoti(string notification_id,System.Action<int, JSONObject> On_Recv = null)
    {
        _dellNotiID = notification_id;
        On_RecvDel = On_Recv;
        ClientNet.webServer.REQ_NotificationDel(notification_id, OnRecvDel);
    }

    static void OnRecvDel(int rcode, JSONObject data)
    {
        if (rcode == 0)
        {
            if (_dellNotiID == "All")
            {
                // The delete callback is passed on to the refetch, so the caller hears back only
                // after the new list has loaded.
                UpdateFromSrv(On_RecvDel);
                On_RecvDel = null;
            }
            else
            {
                RemoveNotification(_dellNotiID);
                if (On_RecvDel != null)
                {
                    On_RecvDel(rcode, data);
                }
                On_RecvDel = null;
            }
        }
    }

    /// <summary>
    /// Linear search by id; returns the first match, or null if none matches.
    /// </summary>
    public static NotiInfo getNotification(string id)
    {
        for (int ii = 0; ii < notification.Count; ii++)
        {
            if (notification[ii].notification_id == id)
            {
                return notification[ii];
            }
        }
        return null;
    }

    public static void RemoveNotification(string id)
    {
        NotiInfo noti = getNotification(id);
        if (noti != null)
        {
            notification.Remove(noti);
        }
    }

    public static void UpdateGmNotice(Action OnEnd)
    {
        ClientNet.webServer.REQ_GmNotice((int rcode, JSONObject data) =>
        {
            if (rcode == 0)
            {
                NotificationManager ins = JSONSerializer.Deserialize<NotificationManager>(data.ToString());
                // Turns escape text in each stored message into real characters, e.g. the two
                // characters backslash and n become a newline.
                for (int i = 0; i < notice_list.Count; i++)
                {
                    notice_list[i].msg = notice_list[i].msg.Replace("/n", "\n");
                    notice_list[i].msg = notice_list[i].msg.Replace("\\n", "\n");
                    notice_list[i].msg = notice_list[i].msg.Replace("\\n", "\n");
                    notice_list[i].msg = notice_list[i].msg.Replace("\\r", "\r");
                    notice_list[i].msg = notice_list[i].msg.Replace("\\\"", "\"");
                }
                if (OnEnd != null)
                {
                    OnEnd();
                }
            }
        });
    }
}
