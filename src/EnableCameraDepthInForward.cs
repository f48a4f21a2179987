/*
 * On start, gives the attached camera a depth texture if it has no depth mode.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnableCameraDepthInForward : MonoBehaviour {
	void Start () {
		Set ();
	}
	void Set () {
		
		if (camera.depthTextureMode == DepthTextureMode.None)
			camera.depthTextureMode = DepthTextureMode.Depth;
	}
}
