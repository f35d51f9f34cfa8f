/*
 * A trigger area that, while IsOn, broadcasts Kill to any Player-tagged collider that enters and
 * to its children. Activate sets IsOn and raises the matching event.
 */
using UnityEngine;
using UnityEngine.Events;

public class KillZone : MonoBehaviour
{
    public bool IsOn = true;
    float EmissionRate;
    public UnityEvent OnActivate, OnDeactivate;

    public void Activate(bool isOn)
    {
        IsOn = isOn;
        if (isOn)
            OnActivate?.Invoke();
        else
            OnDeactivate?.Invoke();


    }
    void OnTriggerEnter2D(Collider2D c)
    {
        if (!IsOn)
            return;
        Debug.Log("TRIGGER ENTER");
        if (c.tag == "Player")
            c.BroadcastMessage("Kill", SendMessageOptions.DontRequireReceiver);
    }
}
