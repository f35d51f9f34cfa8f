using UnityEngine;

// Run, fall and jump on platforms, driven by RInput's "Horizontal" axis and "Jump" button

public class Simple2dPlatformController : MonoBehaviour
{
	// The visible part of the player, hidden while dead
	public Transform GraphicsRoot;
	// Sound to play when jumping
	public AudioClip PlayOnJump;

	// What surfaces can we stand on?
	public LayerMask GroundLayers = 1;
	// Distance from the centre of the object down to its feet
	public float FootOffset = 0.5f;

	public float RunSpeed = 5f;
	// How quickly the run speed is reached, and pushes from other scripts die away
	public float Acceleration = 30f;
	public float JumpSpeed = 8f;
	public float Gravity = 20f;

	// Current movement; other scripts (walljumps, respawns) add to or reset it
	public Vector2 Velocity;
	public bool isGrounded;

	void Update()
	{
		Velocity.x = Mathf.MoveTowards(Velocity.x, RInput.GetAxis("Horizontal") * RunSpeed, Acceleration * Time.deltaTime);

		if (isGrounded && RInput.GetButton("Jump"))
		{
			Velocity.y = JumpSpeed;
			isGrounded = false;
			if (PlayOnJump != null)
				AudioSource.PlayClipAtPoint(PlayOnJump, transform.position);
		}
		else if (!isGrounded)
		{
			Velocity.y -= Gravity * Time.deltaTime;
		}

		transform.position += (Vector3)(Velocity * Time.deltaTime);

		// Look for ground just under our feet, only when not moving upwards
		var hit = Physics2D.Raycast(transform.position, -Vector2.up, FootOffset + 0.05f, GroundLayers);
		if (Velocity.y <= 0 && hit.collider != null)
		{
			// Stand on it, and ride along with it
			transform.position = new Vector3(transform.position.x, hit.point.y + FootOffset, transform.position.z);
			Velocity.y = 0;
			isGrounded = true;
			if (transform.parent != hit.collider.transform)
				transform.parent = hit.collider.transform;
		}
		else
		{
			isGrounded = false;
			if (transform.parent != null)
				transform.parent = null;
		}
	}
}
