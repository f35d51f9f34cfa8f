using UnityEngine;
using System.Collections;

// Kill/recheckpoint player
public class PlayerHealth : MonoBehaviour
{
	public Simple2dPlatformController Player;
	// Where to respawn when you die
	public Vector3 CheckpointPosition;
	
	// Sound to play when we squish the player
	public AudioClip CrushSound;
	// Sound to play when the player dies (as opposed to being crushed)
	public AudioClip DeathSound;
	// Sound to play when the player respawns
	public AudioClip RespawnSound;


	// Optional prefab instantiated when the player is killed
	public GameObject DeathPrefab;
	// Optional prefab instantiated when the player respawns
	public GameObject RespawnPrefab;

	/// <summary>
	/// Guards Crushed and Kill, so hits during the four-second death sequence are ignored.
	/// </summary>
	private bool isDying;
	
	

	/// <summary>
	/// The request is deferred until the player is grounded while parented to something not tagged
	/// DontCheckpoint.
	/// </summary>
	private bool SetCheckpointOnGrounded=true;
	
	
	//Called from anywhere to tell this controller to checkpoint at it's own location
	public void SetCheckpoint()
	{
		SetCheckpointOnGrounded = true;
	}
	
	// Set it now!
	void doSetCheckpoint()
	{
		SetCheckpointOnGrounded = false;
		// Uses this object's position, not the Player's.
		CheckpointPosition = transform.position;
	}
	
	
	// Die!
	public void Crushed()
	{
		if (isDying)
		{
			return;
		}
		
		// Played in addition to the death sound from Kill.
		if (CrushSound != null)
		{
			AudioSource.PlayClipAtPoint(CrushSound, transform.position);
		}
		
		Kill();
	}
	
	// Die!
	public void Kill()
	{
		if (isDying)
		{
			return;
		}
		
		if (DeathSound != null)
		{
			AudioSource.PlayClipAtPoint(DeathSound, transform.position);
		}

		if (DeathPrefab != null)
		{
			Instantiate(DeathPrefab,transform.position,Quaternion.identity);
		}

		StartCoroutine( doKill() );
		
	}
	
	IEnumerator doKill()
	{
		// Set before the first yield; StartCoroutine runs up to there at once, so a second Kill in
		// the same frame already returns early.
		isDying = true;
		Player.enabled = false;
		Player.GraphicsRoot.gameObject.SetActive(false);
		// Hidden for 2 seconds before moving to the checkpoint, then 2 more before control
		// returns.
		yield return new WaitForSeconds(2f);
		// Unparented first so a moving platform cannot carry the respawn position away.
		transform.parent = null;
		transform.rotation = Quaternion.identity;
		transform.position = CheckpointPosition;
		Player.Velocity = Vector2.zero;

		if(RespawnSound != null)
		{
			AudioSource.PlayClipAtPoint(RespawnSound, transform.position);
		}

		if (RespawnPrefab != null)
		{
			Instantiate(RespawnPrefab,transform.position,Quaternion.identity);
		}

		yield return new WaitForSeconds(2f);

		Player.enabled = true;
		Player.GraphicsRoot.gameObject.SetActive(true);
		isDying = false;
	}
	
	// Use this for initialization
	void Start()
	{
		doSetCheckpoint();
	}
	
	// Update is called once per frame
	void Update()
	{
		
		// If we should be setting a checkpoint, but we're on the ground...
		if (SetCheckpointOnGrounded && Player.isGrounded && Player.transform.parent != null)
		{
			// Check that the thing we're on isn't a "DontCheckpoint" zone.
			if(Player.transform.parent.tag != "DontCheckpoint")
			{
			
				// Do!
				doSetCheckpoint();
			}
		}		
	}
}
