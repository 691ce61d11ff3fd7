// Stand-in for Unity's legacy networking: one program per process, TCP on loopback, RPCs by name with
// string and byte[] arguments. Socket threads post their messages to the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public enum NetworkConnectionError
	{
		NoError,
		RSAPublicKeyMismatch,
		InvalidPassword,
		ConnectionFailed,
		TooManyConnectedPlayers,
		ConnectionBanned,
		AlreadyConnectedToServer,
		AlreadyConnectedToAnotherServer,
		CreateSocketOrThreadFailure,
		IncorrectParameters,
		EmptyConnectTarget,
		InternalDirectConnectFailed,
		NATTargetNotConnected,
		NATTargetConnectionLost,
		NATPunchthroughFailed,
	}

	public enum NetworkDisconnection
	{
		LostConnection,
		Disconnected,
	}

	public enum RPCMode
	{
		Others,
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute
	{
	}

	public struct NetworkPlayer
	{
		internal int index;
		public string ipAddress;
		public int port;
		public override string ToString() => index.ToString();
	}

	public class NetworkView : Behaviour
	{
		public void RPC(string name, RPCMode mode, params object[] args) => Network.Send(name, args);
	}

	public static class MasterServer
	{
		/// <summary>Nothing here registers with a master server, so there is nothing to unregister.</summary>
		public static void UnregisterHost()
		{
		}
	}

	public static class Network
	{
		sealed class Peer
		{
			public TcpClient tcp;
			public BinaryWriter writer;
			public NetworkPlayer player;
			public bool closed;
		}

		static TcpListener _listener;
		static int _maxConnections, _nextIndex;
		static readonly List<Peer> _peers = new List<Peer>();

		public static NetworkPlayer player => new NetworkPlayer { ipAddress = "127.0.0.1" };
		public static bool HavePublicAddress() => false;

		public static NetworkPlayer[] connections
		{
			get { lock (_peers) return _peers.Select(p => p.player).ToArray(); }
		}

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			var listener = new TcpListener(IPAddress.Loopback, listenPort);
			try
			{
				listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				listener.Start();
			}
			catch (SocketException)
			{
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			_listener = listener;
			_maxConnections = connections;
			Run(() =>
			{
				try
				{
					while (true) Accept(listener.AcceptTcpClient());
				}
				catch (Exception) { } // the listener was stopped
			});
			Engine.Post(() => Engine.Send("OnServerInitialized"));
			return NetworkConnectionError.NoError;
		}

		static void Accept(TcpClient tcp)
		{
			if (connections.Length >= _maxConnections)
			{
				tcp.Close();
				return;
			}
			var peer = Add(tcp);
			Engine.Post(() => Engine.Send("OnPlayerConnected", peer.player));
			Run(() => Read(peer, true));
		}

		public static NetworkConnectionError Connect(string ip, int remotePort)
		{
			Run(() =>
			{
				var tcp = new TcpClient();
				try
				{
					tcp.Connect(ip, remotePort);
				}
				catch (Exception)
				{
					tcp.Close();
					Engine.Post(() => Engine.Send("OnFailedToConnect", NetworkConnectionError.ConnectionFailed));
					return;
				}
				var peer = Add(tcp);
				Engine.Post(() => Engine.Send("OnConnectedToServer"));
				Read(peer, false);
			});
			return NetworkConnectionError.NoError;
		}

		static Peer Add(TcpClient tcp)
		{
			var remote = (IPEndPoint)tcp.Client.RemoteEndPoint;
			var peer = new Peer { tcp = tcp, writer = new BinaryWriter(tcp.GetStream()) };
			lock (_peers)
			{
				peer.player = new NetworkPlayer { index = ++_nextIndex, ipAddress = remote.Address.ToString(), port = remote.Port };
				_peers.Add(peer);
			}
			return peer;
		}

		/// <summary>
		/// Reads RPCs until the peer closes. An empty name is the other side's disconnect notice; a peer
		/// that this side dropped itself is no longer listed and raises no message here.
		/// </summary>
		static void Read(Peer peer, bool onServer)
		{
			var reader = new BinaryReader(peer.tcp.GetStream());
			bool notified = false;
			try
			{
				while (true)
				{
					string name = reader.ReadString();
					if (name.Length == 0)
					{
						notified = true;
						break;
					}
					var args = new object[reader.ReadInt32()];
					for (int i = 0; i < args.Length; i++)
					{
						args[i] = reader.ReadBoolean() ? reader.ReadBytes(reader.ReadInt32()) : reader.ReadString();
					}
					Engine.Post(() => Receive(name, args));
				}
			}
			catch (Exception) { } // closed by either side
			peer.tcp.Close();
			bool listed;
			lock (_peers) listed = _peers.Remove(peer);
			if (!listed) return;
			if (onServer) Engine.Post(() => Engine.Send("OnPlayerDisconnected", peer.player));
			else Engine.Post(() => Engine.Send("OnDisconnectedFromServer", notified ? NetworkDisconnection.Disconnected : NetworkDisconnection.LostConnection));
		}

		/// <summary>Runs the [RPC] method of that name on the scripts beside each active NetworkView.</summary>
		static void Receive(string name, object[] args)
		{
			foreach (var mb in Engine.Scripts().Where(mb => mb.GetComponent<NetworkView>() != null))
			{
				var method = Engine.Method(mb.GetType(), name);
				if (method != null && method.GetCustomAttribute<RPC>() != null) Engine.Call(mb, name, args);
			}
		}

		internal static void Send(string name, object[] args)
		{
			foreach (var peer in Peers()) Write(peer, name, args);
		}

		static void Write(Peer peer, string name, object[] args)
		{
			try
			{
				lock (peer.writer)
				{
					peer.writer.Write(name);
					peer.writer.Write(args.Length);
					foreach (var arg in args)
					{
						var bytes = arg as byte[];
						peer.writer.Write(bytes != null);
						if (bytes != null)
						{
							peer.writer.Write(bytes.Length);
							peer.writer.Write(bytes);
						}
						else peer.writer.Write((string)arg);
					}
					peer.writer.Flush();
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				Debug.Log("RPC " + name + " not sent: " + e.Message);
			}
		}

		static void Close(Peer peer, bool sendDisconnectionNotification)
		{
			if (peer.closed) return;
			peer.closed = true;
			if (sendDisconnectionNotification) Write(peer, string.Empty, new object[0]);
			peer.tcp.Close();
		}

		public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
		{
			foreach (var peer in Peers().Where(p => p.player.index == target.index)) Close(peer, sendDisconnectionNotification);
		}

		/// <summary>
		/// A server stops listening and closes every connection; a client drops its connection and gets
		/// OnDisconnectedFromServer at once.
		/// </summary>
		public static void Disconnect(int timeout)
		{
			if (_listener != null)
			{
				_listener.Stop();
				_listener = null;
				foreach (var peer in Peers()) Close(peer, true);
				return;
			}
			Peer[] dropped;
			lock (_peers)
			{
				dropped = _peers.ToArray();
				_peers.Clear();
			}
			foreach (var peer in dropped) Close(peer, true);
			if (dropped.Length > 0) Engine.Post(() => Engine.Send("OnDisconnectedFromServer", NetworkDisconnection.Disconnected));
		}

		/// <summary>Nothing is buffered or network-instantiated here, so a player leaves nothing behind.</summary>
		public static void RemoveRPCs(NetworkPlayer target)
		{
		}

		/// <summary>Nothing is buffered or network-instantiated here, so a player leaves nothing behind.</summary>
		public static void DestroyPlayerObjects(NetworkPlayer target)
		{
		}

		static Peer[] Peers()
		{
			lock (_peers) return _peers.ToArray();
		}

		static void Run(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();
	}
}
