/*
 * Each frame, sets the rotation of the currently chosen object to the inverse of the head camera's
 * rotation, built with y scaled by 0.33 and z negated, and writes debug text. setFaces, setDemos
 * and setNull choose that object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class RotationManager : MonoBehaviour {

	public GameObject CamaraHead;
	private GameObject rotado;
	public GameObject simMbody;
	public GameObject nullrot;
	public GameObject faceDemo;
	public Text debugtex;

	void Start () {
	
	}

	void Update ()
    {
        rotado.transform.rotation = Quaternion.Inverse(new Quaternion( CamaraHead.transform.rotation.x, CamaraHead.transform.rotation.y * 0.33f, -CamaraHead.transform.rotation.z, CamaraHead.transform.rotation.w));
		string debugString = CamaraHead == null ? "NULL" : CamaraHead.name + ": " + CamaraHead.activeSelf + "\n" + CamaraHead.transform.rotation.eulerAngles;
		debugtex.text = isActiveAndEnabled + "\n" + rotado.name + "\n" + debugString + "\n" + rotado.transform.rotation.eulerAngles;
	}

	void OnGUI()
	{
	}

	IEnumerator SetDemosAfter(float time)
	{
		yield return new WaitForSeconds(time);

		rotado = faceDemo;
	}

	void EsperaYCambia()
	{
		// Switches the target to faceDemo after 3 seconds instead of immediately.
		StartCoroutine(SetDemosAfter(3f));
	}

	public void setFaces()
	{
		rotado = simMbody;
	}

	public void setDemos()
	{
		rotado = faceDemo;
	}

	public void setNull()
	{
		rotado = nullrot;
	}
}
