using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Attach to an object to destroy it after a period
/// </summary>
public class DestroyAfter : MonoBehaviour
{
    public float Seconds = 1f;
    public UnityEvent OnDeath;
    private void Start()
    {
        Invoke("DoDestroy", Seconds);        
    }

    private void DoDestroy()
    {
        OnDeath?.Invoke();
        Destroy(gameObject);
    }
}
