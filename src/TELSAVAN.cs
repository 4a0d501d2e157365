/*
 * Static logger that sends messages to the Unity console when isLog allows it and keeps a short
 * buffer of recent messages for GetLastLog.
 */
using UnityEngine;
using System.Collections.Generic;

public class TELSAVAN  {

	private static Queue < object > logQueue = new Queue < object > ();

	public static void Log( object message ) {
		addQueue(message);
		if (isLog()) {
			UnityEngine.Debug.Log(message);
		}
	}
	public static void DebugLog ( object message )
	{
	}

	public static void LogWarning( object message ) {
		addQueue(message);
		if (isLog()) {
			UnityEngine.Debug.LogWarning(message);
		}
	}
	public static void LogError( object message ) {
		addQueue(message);
		if (isLog()) {
			UnityEngine.Debug.LogError(message);
		}
	}
	private static void addQueue(object message){
		// Web replies log from a worker thread, so the queue is used under its lock.
		lock (logQueue) {
		// Drops the oldest entry once more than six are held, so at most seven remain, each cut to
		// its first 100 characters.
		if (logQueue.Count > 6) {
			logQueue.Dequeue ();
		}
		string str = message.ToString ();
		if (str.Length > 100) {
						str = str.Remove (100, str.Length - 100);
				}
		logQueue.Enqueue (str);
		}
	}
	/// <summary>
	/// Drains the buffer: returns the held messages oldest first, one per line, and leaves it
	/// empty.
	/// </summary>
	public static string GetLastLog(){
		System.Text.StringBuilder str = new System.Text.StringBuilder();
		lock (logQueue) {
		int cout = logQueue.Count;
		for(int i = 0; i < cout; i ++){
			string message = (string)logQueue.Dequeue();
            if (message !=null)
			    str.Append(message+"\n");
		}
		}
		return str.ToString();
	}
	
	/// <summary>
	/// Console output is on for lobby port 0, the internal server, or a nonzero account grade.
	/// </summary>
	public static bool isLog()
	{
		if (UserAccount.LobbyPORT == 0)
		{
			return true;
		}
		if (GameSetting.ConnectServer == ServerConnect.Internal_ZQ)
		{
			return true;
		}
		if (UserAccount.Grade != 0)
		{
			return true;
		}
		return false;
	}
}
