using UnityEngine;
using System.Collections.Generic;

// Move the object around a defined set of points

public class PathFollower : MonoBehaviour
{
	
	public List<Vector3> Offsets;
	public List<bool> reverseScaleX;
	public float Speed = 1;
	
	private Vector3? startPosition;
	
	// Store our path length
	public float pathLength;
	[System.Serializable]
	public struct linePoint
	{
		public int index;
		public float delta;
	}
	
	// Diagnostics
	public bool debug = false;
	/// <summary>
	/// Distance travelled along the path in world units, not a 0..1 fraction.
	/// </summary>
	public float t = 0;
	
	public linePoint point;
	
	// Draw the path connections & the point we're currently at
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.magenta;
		
		for(var i = 0; i < Offsets.Count; i++)
		{
			// GetPosition wraps the index, so this also draws the closing segment from the last
			// point back to the first.
			Gizmos.DrawLine(GetPosition(i), GetPosition(i+1));
		}
		point = GetPointIndexFromDistance(t);
		
		var p0 = GetPosition(point.index);
		var p1 = GetPosition(point.index+1);
		Gizmos.DrawSphere(Vector3.Lerp(p0, p1, point.delta), 0.1f);
	}
	
	// Use this for initialization
	void Start()
	{
		// Initialise
		startPosition = transform.position;
		
		// Calc the total length of the path by adding up the lengths of all the segments in it
		pathLength = 0;
		
		for (var i = 0; i < Offsets.Count; i++)
		{
			// Includes the closing segment, so the path is always a loop.
			pathLength += (GetPosition(i) - GetPosition(i + 1)).magnitude;
		}
	}
	
	// Find out what point in the path we should be at, given a distance.
	// For example, if the full path length is 10.5 and our distance is 6, the algorhythm
	// finds out what line we're between, and what position we're at within that line (its "delta", between 0 and 1)
	linePoint GetPointIndexFromDistance(float d)
	{
	
		// Get the full length of the path
		var length = pathLength;
		
		// Needs a nonzero pathLength, so at least two distinct offsets.
		d %= pathLength;
		
		// Work backwards, subtracting the lengths of the segments from the path length
		// This means we can find the segment we're in, and our relative position within it
		for (var line = Offsets.Count - 1; line >= 0; line--)
		{
			// Example: segments 3, 4, 3.5 (total 10.5), d 6. Subtracting 3.5 leaves 7, not below
			// 6; subtracting 4 leaves 3, so index 1, delta (6-3)/4 = 0.75.
			var thisLength = (GetPosition(line) - GetPosition(line + 1)).magnitude;
			
			// Get the distance remaining, verse the distance we want
			length -= thisLength;
			if (length < d)
			{
				if(debug)
				Debug.Log(d + "," + (d - length) + ", " + thisLength + "," + (d - length) / thisLength);
				return new linePoint () {
					index = line,
					delta = (d - length) / thisLength
					};
			}
		}
		// Reached when d is 0, where no remaining length is below it: index 0, delta 0, the first
		// point.
		return new linePoint();
	}

	// Calc the position of point n on the path, cycling back to the first point if n overflows
	public Vector3 GetPosition(int n)
	{
		
		// Before Start runs (editor gizmos), offsets are taken from the current position.
		return (startPosition ?? transform.position) + Offsets[n % Offsets.Count];
	}
	
	// Update is called once per frame
	void Update()
	{
		
		
		// Add our distance to the overall t value
		
		t += Time.deltaTime * Speed;
		
		// Work out where we should be, on the path
		point = GetPointIndexFromDistance(t);
		var p0 = GetPosition(point.index);
		var p1 = GetPosition(point.index + 1);
		
		// Flip the object the right way along the path
		
		
		if(reverseScaleX != null && point.index < reverseScaleX.Count)
		{
			// One flag per segment; segments beyond the list leave the scale as it was.
			if(reverseScaleX[point.index])
			{
				// Replaces the whole local scale, so any authored scale is lost.
				transform.localScale = new Vector3(-1,1,1);
			}
			else
			{
				transform.localScale = new Vector3(1,1,1);
			}
		}
		// Actually set the object's position to the line we're on, and points along it
		transform.position = Vector3.Lerp(p0, p1, point.delta);
		
		// Wrap the t value back round to the start
		t = t%pathLength;
	}
}
