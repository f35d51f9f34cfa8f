using UnityEngine;

public class RandomVelocity : MonoBehaviour
{

	public Vector3 rStart;
	public Vector3 rEnd;

	// Use this for initialization
	void Start()
	{
		// One random factor for all axes, so the result lies on the line from rStart to rEnd.
		transform.GetComponent<Rigidbody2D>().velocity = Vector3.Lerp(rStart,rEnd,Random.Range(0f,1f));
	}
	
	// Update is called once per frame
	void Update()
	{
	}
}
