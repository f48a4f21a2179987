/*
 * Marks an item collected on its first player trigger, plays its collect animation and sound, and
 * hands its transform to the player's SausageControl.
 */
using UnityEngine;

public class Collectible : MonoBehaviour
{
	private bool hasBeenCollected= false;
	
	void OnTriggerEnter(Collider other)
	{
		// Ignore when already triggered, or impact doesn't come from player.
		if(hasBeenCollected || other.tag != "Player")
			return;
		
		GetCollected();
		other.GetComponent<SausageControl>().CollectItem(transform);
	}
	
	void GetCollected()
	{
		// Setting this before other work stops repeat triggers.
		hasBeenCollected = true;
		transform.GetComponent<Animator>().CrossFade("GetCollected", .1f);
		audio.Play();
	}
	
	public void DestroyMe()
	{
		Destroy(gameObject);
	}
}
