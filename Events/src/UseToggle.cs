/*
 * Flips a stored on/off state on each Use. It sends the new value to OnToggle and its opposite to
 * OnInverseToggle, mirrors it into an animator bool, and plays the sound for the new state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UseToggle: MonoBehaviour
{
    // Preferences
    public bool IsOn;
    public BooleanEvent OnToggle;
    public BooleanEvent OnInverseToggle;
    public AudioClip OnSound;
    public AudioClip OffSound;

    // Cached Components
    private Animator _animator;
    public string AnimatorParameter = "On";

    // Properties
    private Animator animator
    {
        get
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            return _animator;
        }
    }

    // Public Methods
    public void Start()
    {
        // Syncs the animator to the starting IsOn value before any Use.
        animator.SetBool(AnimatorParameter, IsOn);
    }

    public void Use()
    {
        IsOn = !IsOn;

        if (OnToggle != null)
        {
            OnToggle.Invoke(IsOn);
        }
        if (OnInverseToggle != null)
        {
            // Turning on sends true to OnToggle and false here.
            OnInverseToggle.Invoke(!IsOn);
        }

        animator.SetBool(AnimatorParameter, IsOn);
        // OnSound plays when switched on and OffSound when switched off, never both.
        if(IsOn)
        {
            AudioSource.PlayClipAtPoint(OnSound, transform.position);
            return;
        }

        AudioSource.PlayClipAtPoint(OffSound, transform.position);
    }
}
