/*
 * Any key press fades the screen out, waits 0.75 seconds, then loads the level named "1".
 */
using UnityEngine;
using System.Collections;

public class Home : MonoBehaviour {
	
	// Update is called once per frame
	void Update () {
		if(Input.anyKeyDown)
			StartCoroutine(Exit());
	}
	
	IEnumerator Exit()
	{
		transform.GetComponent<Animator>().CrossFade("Fade out", .2f);
		yield return new WaitForSeconds(.75f);
		Application.LoadLevel("1");
	}
}
