/*
 * Cycles the models array one object at a time. Start shows only the first model and subscribes
 * ClickButton to GuiManager's mouse-click action. Each click hides the current model and shows the
 * next.
 */
using UnityEngine;

[RequireComponent(typeof(GuiManager))]
public class ToggleGameObjectsActive : MonoBehaviour
{
    public GameObject[] models;
    [SerializeField]
    private int _currentIndex = 0;


    // Use this for initialization
    void Start()
    {
        GetComponent<GuiManager>().OnClickButton += ClickButton;
        if (models != null)
        {
            for (int i = 0; i < models.Length; i++)
            {
                models[i].SetActive(i == 0);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ClickButton()
    {      
        models[_currentIndex].SetActive(false);
        // Wraps to 0 after the last model. With four models, index 3 goes to 0.
        _currentIndex = (_currentIndex + 1) % models.Length;
        models[_currentIndex].SetActive(true);
    }

    /// <summary>
    /// Needs at least four models. Shows index 0, hides indices 1 to 3 and resets the cycle to the
    /// start.
    /// </summary>
    public void ResetIndext() {

        	models[1].SetActive(false);
			models[2].SetActive(false);
			models[3].SetActive(false);
			models[0].SetActive(true);
			_currentIndex = 0;
    }

    /// <summary>
    /// Also needs four models. Shows only index 2, so the next click moves on to index 3.
    /// </summary>
    public void setDemoMammo()
    {
		models[1].SetActive(false);
		models[2].SetActive(true);
		models[3].SetActive(false);
		models[0].SetActive(false);
		_currentIndex = 2;
    }
}
