/*
 * Bundles a message type with a JSON payload and an optional character id, or, under type
 * "CallFunc", a callback with its argument.
 */
using System;
using UnityEngine;

public class RMessage
{
    public string Type;
    public JSONObject Data;
    public string CharId;
    public Action<int, JSONObject> callBackFunc;

    public RMessage(string type, JSONObject data)
    {
        Type = type;
        Data = data;
        CharId = string.Empty;
    }

    public RMessage(string type, JSONObject data, string char_id)
    {
        Type = type;
        Data = data;
        CharId = char_id;
    }

    /// <summary>
    /// Data and CharId stay null here, while the two-argument constructor sets CharId to an empty
    /// string.
    /// </summary>
    public RMessage(SimpleJson.JsonObject data, Action<int, JSONObject> callBack)
    {
        Type = "CallFunc";
        callbackArg = data;
        callBackFunc = callBack;
    }

    public SimpleJson.JsonObject callbackArg { get; set; }
}
