using UnityEngine;

// Check if we're close to an obhect the player might want to use (eg doors), then send it instructions

public class PlayerUse : MonoBehaviour
{
	// What objects should the player be able to use?
	public LayerMask UseableLayers;
	
	// What button to press in the Input manager
	public string UseButton = "Use";
	// How far from us should we be able to check
	public float UseRadius = 1.0f;
	
	// What to send to other objects in the vicinity
	public string BroadcastUseMessage = "Use";

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireSphere(transform.position,UseRadius);
	}

	// Update is called once per frame
	void Update()
	{
		
		// If they've pressed the button
		if(RInput.GetButtonDown(UseButton))
		{
			
			// Only one collider is returned even when several are in range. BroadcastMessage
			// reaches that object and all its children, and a missing receiver is not an error.
			var overlap = Physics2D.OverlapCircle(transform.position, UseRadius,UseableLayers);
			
			// If we've found something
			if(overlap!=null)
			{
				// Send a message to that object, telling them we want to use them
				overlap.BroadcastMessage(BroadcastUseMessage,SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
