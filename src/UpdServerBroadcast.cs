using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class UpdServerBroadcast : MonoBehaviour
{
	UdpClient _broadcast;
	IPEndPoint _remoteEndPoint;
	public int _remotePort = 843;
	public string _remoteAddress = IPAddress.Broadcast.ToString();
	private Coroutine _broadcastCoroutine;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	/// <summary>
	/// The null check keeps a second call from opening another socket or coroutine.
	/// </summary>
	public void StartBroadcasting(string ipAddress)
	{
		if (_broadcastCoroutine == null)
		{
			try
			{
				_broadcast = new UdpClient(AddressFamily.InterNetwork);
				// Not connected: a connected socket fails its next Send once a unicast target refuses one.
				_remoteEndPoint = new IPEndPoint(IPAddress.Parse(_remoteAddress), _remotePort);
				_broadcastCoroutine = StartCoroutine(BroadcastAsync(ipAddress));
			}
			catch (Exception e)
			{
                Debug.LogError(e.Message);
			}
		}
	}

	public void StopBroadcasting()
	{
		// The socket is closed only when a broadcast coroutine exists.
		if (_broadcastCoroutine != null)
		{
			StopCoroutine(_broadcastCoroutine);
			_broadcastCoroutine = null;
			_broadcast.Close();
			_broadcast = null;
		}
	}

	/// <summary>
	/// Sends "CalvotroUnityServer " followed by the given address, in ASCII, once per second until
	/// StopBroadcasting stops the coroutine.
	/// </summary>
	IEnumerator BroadcastAsync(string ipAddress)
	{
		// En este punto enviamos la IP del servidor en un paquete UDP por broadcast
		var message = "CalvotroUnityServer "+ipAddress;
		var bytes = Encoding.ASCII.GetBytes(message);
		while (true)
		{
			_broadcast.Send(bytes, bytes.Length, _remoteEndPoint);
			yield return new WaitForSeconds(1);
		}
	}

	private void OnDestroy()
	{
		StopBroadcasting();
	}

}
