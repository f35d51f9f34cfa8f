using UnityEngine;
using System.Collections;

// Allow the player to do double-jumps off particularly aligned surfaces (cheekily called "walljumping")

public class WallJump : MonoBehaviour
{
	
	public Simple2dPlatformController Controller;
	// What surfaces are allowed for us to jump off in the air?
	public LayerMask WallJumpableSurfaces;
	
	// Velocity adjustments to apply for a walljump;
	public Vector2 WallJumpForce;

	// Can the player spam jump, forcing an indefinite climb?
	public bool RepeatableJump;

	// How long should we check for near-walls when jumping? (can be really hard to time well)
	public float WallJumpTestDistance=0.2f;

	/// <summary>
	/// Cleared on takeoff, so a jump button still held from the ground must be released before a
	/// walljump can fire.
	/// </summary>
	bool JumpEnabled = true;
	
	/// <summary>
	/// Last seen grounded state, used to detect the frame the player leaves the ground.
	/// </summary>
	bool isGrounded = true;
	
	RaycastHit2D lastHitResult = new RaycastHit2D();

	public void EnableRepeatableJump()
	{
		RepeatableJump = true;
	}
	

	public void EnableSuperWallJump()
	{
		// Changes only the vertical push; the horizontal push is kept.
		WallJumpForce.y = 10;
	}

	void Awake()
	{
		if (Controller == null)
		{
			// Try and find the Controller attached to this object
			Controller = this.GetComponent<Simple2dPlatformController>();

		}
	}
	
	
	
	// Update is called once per frame
	void Update()
	{
		// If we've just left the ground...
		if (isGrounded && !Controller.isGrounded)
		{
			// "Debounce" so that pressing the jump button whilst in the air doesn't instant-jump
			JumpEnabled = false;
			
			// We've left the ground!
			isGrounded = false;
			
			// One watcher per takeoff; it ends on landing.
			StartCoroutine( checkJumpButton() );
		}
		
		// We're ON the ground!
		if (Controller.isGrounded)
			isGrounded = true;
	}
	
	IEnumerator checkJumpButton()
	{
		// Short grace period so the ground jump itself is not read as a walljump press.
		yield return new WaitForSeconds(0.1f);
		
		// Don't check for collisions whilst falling UNTIL landed. This will cause us to jump on landing
		while (true)
		{
			if (!Controller.isGrounded)
			{
				// If they've pressed the jump button...
				if (RInput.GetButton("Jump") && JumpEnabled)
				{
					// Stop us jumping repeatedly
					JumpEnabled = false;
					
					// See if we're doing a walljump
					StartCoroutine( CheckWallJump() );

					// If not repeatable, we're done
					if (!RepeatableJump)
					{
						break;
					}
					else
					{
						// Repeatable mode keeps at least 0.1 s between walljump attempts.
						yield return new WaitForSeconds(0.1f);
					}
				}
				
				// Reenable jumping when the jump button is released
				if (!RInput.GetButton("Jump") && !JumpEnabled)
				{
					JumpEnabled = true;
				}
			}
			
			yield return null;
			
			// Reads the field set in Update, so the loop ends the frame after landing.
			if(isGrounded)
				break;
		}
	}
	
	public IEnumerator CheckWallJump()
	{
		
		// Walls are tested for only about 0.1 s after the press.
		float timer = 0f;
		
		// Only check for a while - don't allow infinite walljumps
		while(timer < 0.1f)
		{	
			yield return new WaitForEndOfFrame();
			
			// If we've landed, instant jump happens instead
			if(JumpEnabled)
				break;
			
			
			if (WallTest())
				break;
			
			timer +=Time.deltaTime;
		}
		
	}
	
	/// <summary>
	/// Casts from the object's centre, reaching only WallJumpTestDistance.
	/// </summary>
	public bool Raycast(Vector2 Direction,LayerMask mask)
	{
		// Cast out in the given direction, looking for a wall
		lastHitResult = Physics2D.Raycast(transform.position,Direction, WallJumpTestDistance, mask);
		
		// If we hit one, report it
		if (lastHitResult.collider != null)
		{
			return true;
		}
		return false;
	}
	
	public bool WallTest()
	{
		// Right is tested first, so with walls on both sides the push always goes left.
		if (Raycast(Vector2.right, WallJumpableSurfaces))
		{
			// Played at the listener's position so distance does not quiet it.
			AudioSource.PlayClipAtPoint(Controller.PlayOnJump ,UnityEngine.Object.FindObjectOfType<AudioListener>().transform.position);
			// Added to the current velocity rather than replacing it; falling at -3 with a push of
			// 10 gives 7.
			Controller.Velocity.x -= WallJumpForce.x;
			Controller.Velocity.y += WallJumpForce.y;
			return true;
		}
		if (Raycast(-Vector2.right, WallJumpableSurfaces))
		{
			AudioSource.PlayClipAtPoint(Controller.PlayOnJump ,UnityEngine.Object.FindObjectOfType<AudioListener>().transform.position);
			Controller.Velocity.x += WallJumpForce.x;
			Controller.Velocity.y += WallJumpForce.y;
			return true;
		}
		
		
		return false;
	}
}
