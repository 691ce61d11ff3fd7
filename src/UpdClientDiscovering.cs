using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;


/// <summary>
/// Listens for UDP datagrams on discoveringPort until a server is found. Then it reports the
/// sender's IP to OnReceivedServerIp on the main thread.
/// </summary>
public class UpdClientDiscovering : MonoBehaviour
{
	public Action<String> OnReceivedServerIp;
	public int discoveringPort = 5100;
	private UdpClient _updDiscovering;
	private AsyncCallback _asyncCallback;
	private String _receivedString = String.Empty;
	private string _ipAddress = String.Empty;

	public void StartDiscovering()
	{
		if (_updDiscovering == null)
		{
			try
			{
				_updDiscovering = new UdpClient(discoveringPort);
				_asyncCallback = new AsyncCallback(ReceiveData);
				_updDiscovering.BeginReceive(_asyncCallback, null);
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
		}
	}

	public void StopDiscovering()
	{
		if (_asyncCallback != null)
		{
			_asyncCallback = null;
		}

		// Cleared before the socket is closed, so the receive callback that closing ends sees null.
		if (_updDiscovering != null)
		{
			UdpClient updDiscovering = _updDiscovering;
			_updDiscovering = null;
			updDiscovering.Close();
		}
	}

	/// <summary>
	/// The socket invokes this callback off the main thread, so the result is stored in fields and
	/// Update raises the event.
	/// </summary>
	private void ReceiveData(IAsyncResult result)
	{
		// StopDiscovering may already have closed and cleared the socket before this callback
		// runs.
		if (_updDiscovering == null)
		{
			return;
		}
		
		var remoteEndpoint = new IPEndPoint(IPAddress.Any, discoveringPort);
		var receivedBytes = _updDiscovering.EndReceive(result, ref remoteEndpoint);
		bool isDiscovering = true;


		// Aquí obtenemos la IP del servidor, la transmitimos a _receivedString
		// En Update, lo manejamos de forma normal
		if (receivedBytes != null)
		{
			// The server IP comes from the datagram's sender endpoint, not from the payload. It is set
			// before _receivedString, which Update reads from the main thread to raise the event.
			_ipAddress = remoteEndpoint.Address.ToString();
			_receivedString = Encoding.ASCII.GetString(receivedBytes);
			if (_receivedString.StartsWith("CalvotroUnityServer "))
			{
				Debug.Log("Received data from server: " + remoteEndpoint.ToString());
				StopDiscovering();
				isDiscovering = false;
			}
			else
			{
				Debug.Log("Listened: " + _receivedString);
			}
		}

		// Rearms the listener so exactly one receive is outstanding until a server is found.
		if (isDiscovering)
		{
			_asyncCallback = new AsyncCallback(ReceiveData);
			_updDiscovering.BeginReceive(_asyncCallback, null);
		}

		

	}

	private void Update()
	{
		// Resetting after notification makes each discovery fire the event only once.
		if (_receivedString.StartsWith("CalvotroUnityServer "))
		{
			// Le decimos a los observadores que hemos encontrado la IP del servidor
			if (OnReceivedServerIp!=null)
			{
				OnReceivedServerIp(_ipAddress);
			}
			_receivedString = string.Empty;
		}
	}


	private void OnDestroy()
	{
		StopDiscovering();
	}
}
