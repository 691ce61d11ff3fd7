using UnityEngine;
using System.Net.Sockets;
using UnityEngine.UI;

public class Prefs : MonoBehaviour
{





	string ipp = "192.168.1.52";
	public Text laIP;

	// Use this for initialization
	void Start ()
	{
		Application.runInBackground = true;

		// Get IP
		laIP.text = PlayerPrefs.GetString ("ip", ipp);
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	public void getprefs ()
	{
		// Clears every saved key, not only the address; next Start shows the default.
		PlayerPrefs.DeleteAll ();
	}

}
