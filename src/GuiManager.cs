using UnityEngine;
using System;

public class GuiManager : MonoBehaviour {

	public Action OnClickButton;

	// Update is called once per frame
	void Update () {
		// Fires on any left mouse press anywhere on screen, not only on a UI element.
		if (Input.GetMouseButtonDown(0) && OnClickButton != null) {
			OnClickButton.Invoke();
			
		}
	}
}
