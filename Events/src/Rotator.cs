using UnityEngine;

public class Rotator : MonoBehaviour
{

	public float AngularMomentum = 1;

	// Use this for initialization
	void Start()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{
		// AngularMomentum is degrees per second; negative values spin the other way.
		transform.Rotate(transform.forward,AngularMomentum*Time.deltaTime);
	}
}
