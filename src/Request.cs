/*
 * Looks up a surgeon's server IP and port from a web service, and maps legacy network connection
 * errors to readable text. GetSurgeonLanSettingsAsync is a coroutine: it builds the URL from
 * Settings, posts the surgeon id together with a SHA-256 hash, waits for the reply, and parses
 * JSON for "ip_address" and "port". It reports exactly once through onFinish, passing an eError
 * code and the values it found.
 */
using UnityEngine;
using System.Collections;
using System;
using SimpleJSON;

public static class Request
{
	private const string TAG_IP_ADDRESS = "ip_address";
	private const string TAG_PORT = "port";

	/// <summary>
	/// Request means the web call reported an error. Json means a response arrived but was empty,
	/// could not be parsed, or lacked a non-empty ip_address or port.
	/// </summary>
	public enum eError
	{
		None	= 0,
		Request = 1,
		Json 	= 2,
	}

	public static IEnumerator GetSurgeonLanSettingsAsync(bool inProduction, string doctorId, Action<eError,string,int> onFinish )
	{

		string doctor_lan_settings_url = (inProduction? Settings.kCalvotroProduction : Settings.kCalvotroSandbox ) + Settings.kApiPathUnityLanProperties;

		string error = null;

		string doctor_ip_address = string.Empty;
		int doctor_remote_port = 0;
		// Starts at Request, moves to Json once the HTTP call succeeds, and reaches None only when
		// both fields are read, so the final code shows which step stopped the lookup.
		eError outError = eError.Request;
		// The hash input is Settings.kUnity3DKey followed directly by doctorId, with no separator.
		string keyToSha256 = Settings.kUnity3DKey + doctorId;
		string sha_256 = SHA.ComputeHashSha256(keyToSha256);

		Debug.Log("Sha 256 computed (" + sha_256.Length + " bytes)");

		WWWForm form = new WWWForm();
		form.AddField("surgeon_id", doctorId);
		form.AddField("sha_256", sha_256);

		WWW request = new WWW(doctor_lan_settings_url, form);

		// Suspends the coroutine until the request completes.
		yield return request;

		error = request.error;

		Debug.Log("Url: " + doctor_lan_settings_url);

		if (error != null) 
		{
			Debug.LogError(error);
		} 
		else 
		{
			outError = eError.Json;

			string jsonText = request.text;

			if(!string.IsNullOrEmpty(jsonText) )
			{
				Debug.Log(jsonText);

				try
				{	
					var jsonData = JSON.Parse(jsonText);

					// Both keys must be present and non-empty; a "port" value of "25000" is
					// converted with AsInt to 25000.
					if(jsonData[TAG_IP_ADDRESS] != null && jsonData[TAG_PORT]!=null)
					{
						if(string.IsNullOrEmpty(jsonData[TAG_IP_ADDRESS].Value) || string.IsNullOrEmpty(jsonData[TAG_PORT].Value))
						{	
							error = "Error: No ip_address/port at json: " + jsonText;
						}
						else
						{
							doctor_ip_address = jsonData[TAG_IP_ADDRESS].Value;
							doctor_remote_port = jsonData[TAG_PORT].AsInt;
							outError = eError.None;
						}
					}
					else
					{
						error = "Error: No ip_address/port at json: " + jsonText;
					}
				}
				catch (Exception e) 
				{
					error = e.Message;
				}
			}
			else
			{
				error = "Error: Empty json";
			}
		}

		// Finishing
		request.Dispose();
		if(onFinish != null)
		{
			onFinish(outError,doctor_ip_address,doctor_remote_port);
		}
	}


	/// <summary>
	/// Maps each listed NetworkConnectionError to a message; any other value returns an empty
	/// string, which appears as blank error text.
	/// </summary>
	public static string GetError(NetworkConnectionError error)
	{
		switch (error)
		{
		case NetworkConnectionError.NoError:
			return "No error";
		case NetworkConnectionError.AlreadyConnectedToAnotherServer:
			return "Cannot connect to two servers at once. Close the connection before connecting again.";
		case NetworkConnectionError.CreateSocketOrThreadFailure:
			return "Internal error while attempting to initialize network interface. Socket possibly already in use.";
		case NetworkConnectionError.IncorrectParameters:
			return "Incorrect parameters given to Connect function.";
		case NetworkConnectionError.EmptyConnectTarget:
			return "No host target given in Connect.";
		case NetworkConnectionError.InternalDirectConnectFailed:
			return "Client could not connect internally to same network NAT enabled server.";
		case NetworkConnectionError.AlreadyConnectedToServer:
			return "We are already connected to this particular server (can happen after fast disconnect/reconnect).";
		case NetworkConnectionError.ConnectionBanned:
			return "We are banned from the system we attempted to connect to (likely temporarily).";
		case NetworkConnectionError.ConnectionFailed:
			return "Connection attempt failed, possibly because of internal connectivity problems.";
		case NetworkConnectionError.InvalidPassword:
			return "The server is using a password and has refused our connection because we did not set the correct password.";
		case NetworkConnectionError.NATPunchthroughFailed:
			return "NAT punchthrough attempt has failed. The cause could be a too restrictive NAT implementation on either endpoints.";
		case NetworkConnectionError.NATTargetConnectionLost:
			return "Connection lost while attempting to connect to NAT target.";
		case NetworkConnectionError.NATTargetNotConnected:
			return "The NAT target we are trying to connect to is not connected to the facilitator server.";
		case NetworkConnectionError.RSAPublicKeyMismatch:
			return "We presented an RSA public key which does not match what the system we connected to is using.";
		case NetworkConnectionError.TooManyConnectedPlayers:
			return "The server is at full capacity, failed to connect.";
		default:
			return string.Empty;
		}
	}
}
