// Stands in for the Pomelo .NET client (Pomelo.DotNetClient.PomeloClient): requests, notifies and
// pushes over TCP, in a plain line protocol shared with the game server stand-in's lobby part.
//
// Protocol: UTF-8 text, one JSON object per line ('\n'), both ways.
//   client -> server  request: {"id":n,"route":"gate.gateHandler.queryEntry","body":{...}}   (n >= 1)
//                     notify:  {"id":0,"route":"chat.moveToHandler.moveToTarget","body":{...}}
//   server -> client  reply:   {"id":n,"body":{...}}   (answers the request with the same id)
//                     push:    {"route":"onChatTo","body":{...}}
// There is no handshake message: connect() opens the socket and the connect callback runs with an
// empty body. When the server closes the connection (not disconnect()), the handlers registered
// with on("disconnect") run with an empty body.
// Callbacks run on the client's reader thread, as with the real client; src/WebSocket.cs queues
// what it must handle on the main thread itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SimpleJson;

namespace Pomelo.DotNetClient
{
	public class PomeloClient
	{
		readonly string host;
		readonly int port;
		TcpClient tcp;
		StreamWriter writer;
		uint reqId = 1;
		bool closing;
		readonly Dictionary<uint, Action<JsonObject>> pending = new Dictionary<uint, Action<JsonObject>>();
		readonly Dictionary<string, List<Action<JsonObject>>> handlers = new Dictionary<string, List<Action<JsonObject>>>();

		public PomeloClient(string host, int port) { this.host = host; this.port = port; }

		// Opens the connection; false when it cannot be made. The callback runs once reading starts.
		public bool connect(JsonObject user, Action<JsonObject> handshakeCallback)
		{
			try
			{
				tcp = new TcpClient();
				tcp.Connect(host, port);
				tcp.NoDelay = true;
				writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
			}
			catch (Exception)
			{
				tcp?.Close();
				tcp = null;
				return false;
			}
			var reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
			new Thread(() => Read(reader, handshakeCallback)) { IsBackground = true, Name = "PomeloClient" }.Start();
			return true;
		}

		void Read(StreamReader reader, Action<JsonObject> onConnected)
		{
			if (onConnected != null) Run(onConnected, new JsonObject());
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Trim().Length == 0) continue;
					var msg = JsonObject.Parse(line);
					if (msg == null) continue;
					var body = msg.TryGetValue("body", out object b) ? b as JsonObject ?? new JsonObject() : new JsonObject();
					if (msg.TryGetValue("id", out object idv) && Convert.ToInt64(idv) > 0)
					{
						Action<JsonObject> cb;
						lock (pending) { uint id = (uint)Convert.ToInt64(idv); if (pending.TryGetValue(id, out cb)) pending.Remove(id); }
						if (cb != null) Run(cb, body);
					}
					else if (msg.TryGetValue("route", out object route)) Emit(route as string, body);
				}
			}
			catch (Exception e)
			{
				if (!closing && !(e is IOException || e is ObjectDisposedException)) UnityEngine.Debug.LogError("PomeloClient: " + e.Message);
			}
			if (!closing) Emit("disconnect", new JsonObject());
		}

		// A callback that throws is logged and reading goes on, as the engine does for its own threads.
		static void Run(Action<JsonObject> cb, JsonObject body)
		{
			try { cb(body); }
			catch (Exception e) { UnityEngine.Debug.LogError("PomeloClient callback: " + e); }
		}

		void Emit(string route, JsonObject body)
		{
			Action<JsonObject>[] list = null;
			lock (handlers) { if (route != null && handlers.TryGetValue(route, out var l)) list = l.ToArray(); }
			if (list != null) foreach (var h in list) Run(h, body);
		}

		void Send(uint id, string route, JsonObject body)
		{
			var sb = new StringBuilder("{\"id\":").Append(id).Append(",\"route\":");
			JsonText.Quote(sb, route);
			sb.Append(",\"body\":");
			JsonText.Write(sb, body ?? new JsonObject());
			sb.Append('}');
			lock (this)
			{
				if (writer == null) throw new InvalidOperationException("PomeloClient is not connected");
				writer.WriteLine(sb.ToString());
			}
		}

		public void request(string route, JsonObject msg, Action<JsonObject> action)
		{
			uint id;
			lock (pending) { id = reqId++; pending[id] = action; }
			Send(id, route, msg);
		}

		public void notify(string route, JsonObject msg) { Send(0, route, msg); }

		public void on(string eventName, Action<JsonObject> action)
		{
			lock (handlers)
			{
				if (!handlers.TryGetValue(eventName, out var l)) handlers[eventName] = l = new List<Action<JsonObject>>();
				l.Add(action);
			}
		}

		// Closes the connection; no "disconnect" event follows. Safe to call from a callback.
		public void disconnect()
		{
			closing = true;
			lock (this) { writer = null; }
			tcp?.Close();
			tcp = null;
			lock (pending) pending.Clear();
		}
	}
}
