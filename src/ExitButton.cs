/*
 * Quits the application or opens a fixed web page, on click depending on makesQuit, or on the
 * Escape and Space keys.
 */
using UnityEngine;

public class ExitButton : MonoBehaviour {
	public bool makesQuit;
	
	// Use this for initialization
	void Start () {
		// Quit buttons are removed in the web player.
		if(makesQuit && Application.isWebPlayer)
			Destroy(gameObject);
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
			Application.Quit();
		if(Input.GetKeyDown(KeyCode.Space))
			Application.OpenURL("https://www.facebook.com/sample.studio.page");
	}
	
	void OnMouseDown()
	{
		if(makesQuit)
			Application.Quit();
		else
			Application.OpenURL("https://www.facebook.com/sample.studio.page");
	}
}
