using UnityEngine;

// Move the children of this object in a direction at a defined speed
// This can be used for things like conveyor belts, escalators, etc

public class MoveChildren : MonoBehaviour
{
	
	public Vector3 Speed;
	
	// Use this for initialization
	public void Start()
	{
		// Animation speed follows only the horizontal belt speed; Speed.x of 4 or -4 gives
		// animator speed 2.
		GetComponent<Animator>().speed = Mathf.Abs(Speed.x) / 2;
	}
	
	// Update is called once per frame
	void Update()
	{
		for (var c = 0; c < transform.childCount; c++)
			transform.GetChild(c).Translate(Speed * Time.deltaTime);
		
	}
}
