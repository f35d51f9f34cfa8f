using UnityEngine;

// Allow the player to move the wall horizontally or vertically
public class PlayerMoveableWall : MonoBehaviour
{

	// In what directions is the wall allowed to move?
	public bool MoveHoriz=false;
	public bool MoveVert=false;
	
	// Bounds for movement, when FromCenter isn't true, negative numbers of clamping should be used to restrict movement in that direction 
	public Vector3 Bounds;
	
	// speed of movement
	public float Speed = 4f;

	// Store the starting position in here
	Vector3 StartPos;

	// Keep how far we've gone from the start
	Vector3 Offset;

	// If set, the wall will move back and forwards along each axis (keeping it in the centre of the area it can cover)
	public bool FromCenter = true;
	

	/// <summary>
	/// Captured at load, so Bounds are offsets from where the wall was placed.
	/// </summary>
	void Awake()
	{
		// Remember where we started
		StartPos = transform.position;
		
		// Reset our offset, so that the X and Y values are initialised to 0.
		Offset = new Vector3();
	}

	// Update is called once per frame
	void Update()
	{
		
		// If we can move horizontally...
		if(MoveHoriz)
		{
			
			// See if we're being told to move in a particular direction
			var move = RInput.GetAxis("Horizontal");
			
			// If so...
			if(move != 0)
			{
				// Add that direction, times our movement speed and the amount of time passed
				Offset.x += Time.deltaTime * Speed * move;
			}
		}
		// If we can move vertically...
		if(MoveVert)
		{
			
			// See if we're being told to move in a particular direction
			var move = RInput.GetAxis("Vertical");
			
			// If so...
			if(move != 0)
			{
				// Add that direction, times our movement speed and the amount of time passed
				Offset.y += Time.deltaTime * Speed * move;
			}
		}
		
		// Clamp on X and Y
		if(Bounds.x < 0)
		{
			// Negative bound allows movement one way only; -3 permits Offset.x from -3 to 0.
			Offset.x = Mathf.Clamp(Offset.x, Bounds.x, 0);
		}
		else
		{
			// Bound 2 gives -2..2 with FromCenter, else 0..2; a zero bound locks the axis.
			Offset.x = Mathf.Clamp(Offset.x, FromCenter ? -Bounds.x : 0, Bounds.x);
		}
		
		if(Bounds.y < 0)
		{
			Offset.y = Mathf.Clamp(Offset.y, Bounds.y, 0);
		}
		else
		{
			Offset.y = Mathf.Clamp(Offset.y, FromCenter ? -Bounds.y : 0, Bounds.y);
		}
		
		// Set the wall away from its starting position
		transform.position = StartPos + Offset;
	}
}
