/*
 * Five seconds after Start, launches the ball at six units per second in a random direction, then
 * restores that speed every frame; hitting a Gremlin-tagged collider broadcasts Spawn.
 */
using UnityEngine;

public class PongBall : MonoBehaviour
{
	Rigidbody2D rb;
	// Use this for initialization
	void Start()
	{
		rb = GetComponent<Rigidbody2D>();
		Invoke("Go",5f);
		
	}
	
	void Go()
	{
		rb.velocity = (Quaternion.Euler(0,0,Random.Range(10,40)) * Vector3.right) * (Random.Range(-1f,1f) > 0f ? 1 : -1) * 6;
	}
	
	// Update is called once per frame
	void Update()
	{
		rb.velocity = rb.velocity.normalized * 6f;
		
	}
	
	public void OnCollisionEnter2D(Collision2D c)
	{
		
		if(c.collider.tag == "Gremlin")
		{
			c.collider.BroadcastMessage("Spawn");
		}
	}
}
