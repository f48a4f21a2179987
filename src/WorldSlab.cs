/*
 * Recycles this slab around the player: once it is over 60 units (6 slabs of 10) away on x or z,
 * it jumps 120 units to the player's other side.
 */
using UnityEngine;

public class WorldSlab : MonoBehaviour {
	static int worldWidth = 6;
	static int worldLength = 6;
	static int slabWidth = 10;
	static int slabLength = 10;
	static int slabHeight = 2;
	Transform playerT;
	void Awake () {
		playerT = GameObject.FindGameObjectWithTag ("Player").transform;
	}
	void Update () {
		if(Mathf.Abs (transform.position.x - playerT.position.x) > worldWidth * slabWidth){
			if(transform.position.x > playerT.position.x){
				transform.Translate (new Vector3 (worldWidth * slabWidth * -2, 0, 0), Space.World);
			}else{
				transform.Translate (new Vector3 (worldWidth * slabWidth * 2, 0, 0), Space.World);
			}
		}
		if(Mathf.Abs (transform.position.z - playerT.position.z) > worldLength * slabWidth){
			if(transform.position.z > playerT.position.z){
				// Each 120-unit z jump also shifts y by 12 (6 times height 2), up when moving back
				// and down when moving forward.
				transform.Translate (new Vector3 (0, worldLength * slabHeight, worldLength * slabLength * -2), Space.World);
			}else{
				transform.Translate (new Vector3 (0, -worldLength * slabHeight, worldLength * slabLength * 2), Space.World);
			}
		}
	}
}
