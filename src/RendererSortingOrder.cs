/*
 * Sets this object's renderer sorting layer and order from inspector fields at start, edit mode
 * included.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RendererSortingOrder : MonoBehaviour {
	
	public int layerOrder = 0;
	public string layer = "Default";
	
	// Use this for initialization
	void Start () {
		renderer.sortingLayerName = layer;
		renderer.sortingOrder = layerOrder;
	}
}
