/*
 * Tells the assigned SausageControl to squish when this trigger touches a Platform or Default
 * layer object.
 */
using UnityEngine;
public class SquishyPart : MonoBehaviour {
	public SausageControl whoDoITell;
	void OnTriggerEnter (Collider other) {
		if(other.gameObject.layer == LayerMask.NameToLayer("Platform")||other.gameObject.layer == LayerMask.NameToLayer("Default")){
			whoDoITell.SquishPart();
		}
	}
}
