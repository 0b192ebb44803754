/*
 * Makes the Escape key (the Android back key) click the Button on this object, if there is one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AndroidBack : MonoBehaviour {

	private Button myButton;	
    void Start()
    {
        myButton = GetComponent<Button>();
    }

    void Update () 
	{
        if (Input.GetKeyDown(KeyCode.Escape)) 
		{  
            if(myButton)
                myButton.onClick.Invoke();
		}
	}
}
