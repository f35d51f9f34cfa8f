using UnityEngine;

// Move the owner along their local down axis at a defined speed.

public class Mover : MonoBehaviour
{
	public float Speed = 0f;
	/// <summary>
	/// When set, entering any trigger destroys this object, whatever the other collider's tag.
	/// </summary>
	public bool DestroyOnCollision=false;
	
	void Update()
	{
		transform.Translate(-Vector3.up * Time.deltaTime * Speed);
	}
	
	void OnTriggerEnter2D(Collider2D c)
	{
		Debug.Log("Mover trigger");
		if(DestroyOnCollision)
			Destroy(this.gameObject);
	}
}	
