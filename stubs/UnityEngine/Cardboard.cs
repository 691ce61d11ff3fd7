// Stand-in for the Cardboard VR SDK's Cardboard component: no device; the host turns the head and
// presses the back button (Escape).
using System;

namespace UnityEngine
{
	public class Cardboard : MonoBehaviour
	{
		public static Cardboard SDK { get; private set; }

		/// <summary>The head camera that the host turns and Recenter resets.</summary>
		public Transform head;
		public event Action OnBackButton;
		bool _vrModeEnabled;

		public bool VRModeEnabled
		{
			get => _vrModeEnabled;
			set
			{
				if (value != _vrModeEnabled) Debug.Log("Cardboard VR mode " + (value ? "on" : "off"));
				_vrModeEnabled = value;
			}
		}

		void Awake()
		{
			SDK = this;
		}

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape) && OnBackButton != null) OnBackButton();
		}

		public void Recenter()
		{
			head.rotation = Quaternion.identity;
			Debug.Log("Cardboard head recentered");
		}
	}
}
