/*
 * Moves the object from its start position toward start plus Offset along Curve, repeating the
 * cycle every AnimationTime seconds.
 */
using UnityEngine;

public class Podoboo : MonoBehaviour
{

	public Vector3 Offset;
	private Vector3 StartPos;
	public AnimationCurve Curve;
	public float t = 0;
	public float AnimationTime = 1;
	void Start()
	{
		StartPos = transform.position;
	}
	
	void Update()
	{
		
		t += Time.deltaTime/AnimationTime;
		while (t>1f)
			t -=1f;
		
		// Use a curve to ease in & out of the animation
		transform.position = Vector3.Slerp(StartPos,StartPos+Offset,Curve.Evaluate(t)); 
		
		// From 35% of each cycle onward, the object is drawn flipped vertically.
		if(t >= 0.35)
			transform.localScale =  new Vector3(1,-1,1);
		else
			transform.localScale = Vector3.one;
	}
}
