using UnityEngine;

public class Switcher : MonoBehaviour {

	public GameObject menus;

	private bool mostrar;


	// Use this for initialization
	void Start () {
		mostrar = false;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// The state starts false whatever the menus' initial active state is, so the first call always
	/// activates them.
	/// </summary>
	public void ToogleVisibilidad(){

		mostrar = !mostrar;
		menus.SetActive(mostrar);
	}



}
