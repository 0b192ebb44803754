/*
 * Saves a PNG of the screen when the configured key is pressed, upscaled by sizeMultiplier, named
 * from the current date and time, and placed under persistentDataPath outside the editor.
 */
using UnityEngine;

public class Screenshot : MonoBehaviour
{
	[SerializeField]
	private KeyCode key = KeyCode.S;

	[Range(0, 80)]
	[SerializeField]
	private int sizeMultiplier = 4;

	void Update()
    {
		if (Input.GetKeyDown(key))
        {
			CaptureScreenshot();
		}
	}

	public void CaptureScreenshot()
    {
		string fileName = "Screenshot_";
		string date = System.DateTime.Now.ToShortDateString().Replace("/", string.Empty);
		string time = System.DateTime.Now.ToLongTimeString().Replace(":", string.Empty);
		// Cuts everything from the first space, e.g. "30405 PM" becomes "30405".
		int space = time.IndexOf(" ");
		if (space >= 0)
			time = time.Remove(space);
		fileName += date + "_" + time + ".png";
		if (!Application.isEditor)
			fileName = System.IO.Path.Combine(Application.persistentDataPath, fileName);
		Debug.Log("Screenshot saving to: " + fileName);

		ScreenCapture.CaptureScreenshot(fileName, sizeMultiplier);
	}
}
