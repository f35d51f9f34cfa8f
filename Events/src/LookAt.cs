/*
 * Turns this object about Z toward Target at TrackingSpeed degrees per second. The angle from up
 * is negated for targets to the right, so they give a clockwise turn.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{

    public Transform Target;
    public float TrackingSpeed = 1.0f;
    public float angle;
    public Vector3 dirVector;
    public Vector3 lookAtEuler;

    void Update()
    {
        dirVector = (Target.position - transform.position);
        angle = Vector2.Angle(Vector2.up, dirVector);
        Quaternion Rot = transform.rotation;
        Rot.eulerAngles = new Vector3(0, 0, -Mathf.Sign(dirVector.x) * angle);
        lookAtEuler = Rot.eulerAngles;
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Rot, TrackingSpeed * Time.deltaTime);
    }
}
