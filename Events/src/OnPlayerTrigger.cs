using UnityEngine;
using UnityEngine.Events;

// Called when something with a particular tag touches this Object

public class OnPlayerTrigger : MonoBehaviour
{
	public string Tag = "Player";
	
	public UnityEvent OnTriggerEnter;
	
	
	public void OnTriggerEnter2D(Collider2D c)
	{
		// Exact tag match only; other colliders never fire the event.
		if(c.tag==Tag)
		{
			if(OnTriggerEnter!=null)
			OnTriggerEnter.Invoke();
		}
	}
}
