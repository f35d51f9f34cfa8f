using UnityEngine;
using System.Collections;
using UnityEngine.Events;

// Spawn in an object when activated
public class Spawner : MonoBehaviour
{
	// Delay before instantiating
	public float InitialWait = 0;
	
	// Time between instantiation
	public float Cooldown = -1;
	
	// What to instantiate
	public GameObject Prefab;
	
	// Optional spawn sound to play
	public AudioClip PlayOnSpawn;
	
	// Dump it somewhere else in the tree
	public bool AttachToParent = false;
	
	// For animating post-spawning
	public UnityEvent OnSpawn;
	
	// When you can spawn something (generally for particle effects, any extra instantiation happens in the scripts on Prefab)
	public void Spawn()
	{
		if (PlayOnSpawn != null)
		{
			AudioSource.PlayClipAtPoint(PlayOnSpawn,transform.position);
		}

		// Uses this spawner's position and rotation; AttachToParent makes the copy a sibling of
		// the spawner.
		GameObject spawned = (GameObject)Instantiate(Prefab, transform.position, transform.rotation);
		if (AttachToParent)
			spawned.transform.parent = transform.parent;

		if(OnSpawn != null)
		OnSpawn.Invoke();
	}
	
	// If the script is enabled, start spawning
	void OnEnable()
	{
		// A Cooldown of zero or below (default -1) disables automatic spawning; Spawn then runs
		// only when called.
		if (Cooldown > 0)
		{
			StartCoroutine(DoSpawn());
		}
	}
	
	// If we're disabled, stop spawning
	void OnDisable()
	{
		// Stops every coroutine on this component, so re-enabling restarts the cycle, including
		// InitialWait.
		StopAllCoroutines();
	}
	
	// Loop away
	IEnumerator DoSpawn()
	{
		if (InitialWait > 0)
		{
			// InitialWait applies only before the first spawn of each enable.
			yield return new WaitForSeconds(InitialWait);
		}
		
		while (true)
		{
			Spawn();
			yield return new WaitForSeconds(Cooldown);
			
			
		}
	}
}
