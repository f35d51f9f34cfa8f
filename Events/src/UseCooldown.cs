/*
 * Gates a repeatable action behind a cooldown. Use starts the DoUse coroutine, which marks the
 * object in use, sets the animator bool to false, fires OnUse and plays OnSound. After
 * CooldownTime seconds it clears the flag, sets the bool back to true, fires OnCooldownExpired and
 * plays OffSound.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UseCooldown: MonoBehaviour
{
    // Preferences
    public float CooldownTime;
    public AudioClip OnSound;
    public AudioClip OffSound;
    public UnityEvent OnUse;
    public UnityEvent OnCooldownExpired;

    // Cached Components
    private Animator _animator;
    public string AnimatorParameter = "On";


    // Internal State
    private bool inUse;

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
    public void Use()
    {
        // Calls made during the cooldown are ignored, so at most one DoUse runs at a time.
        if (inUse)
        {
            return;
        }

        StartCoroutine(DoUse());
    }

    // Private Methods
    void OnDisable()
    {
        StopAllCoroutines();

        // Stopping the coroutine mid-wait would leave inUse set, so this silent reset lets Use
        // work again after re-enabling without firing events or sounds.
        NotInUse(Silently: true);
    }
    
    void OnEnable()
    {
        NotInUse(Silently: true);
    }

    System.Collections.IEnumerator DoUse()
    {
        InUse(Silently: false);

        // Scaled game time, so with CooldownTime 2 the two events fire about 2 seconds apart.
        yield return new WaitForSeconds(CooldownTime);

        NotInUse(Silently: false);
    }

    void InUse(bool Silently = false)
    {
        inUse = true;
        // The parameter reads false while cooling down and true while ready.
        animator.SetBool(AnimatorParameter, false);
        if(Silently)
        {
            return;
        }

        if (OnUse != null)
        {
            OnUse.Invoke();
        }
        AudioSource.PlayClipAtPoint(OnSound, transform.position);
    }

    void NotInUse(bool Silently = false)
    {
        inUse = false;
        animator.SetBool(AnimatorParameter, true);

        if (Silently)
        {
            return;
        }

        if (OnCooldownExpired != null)
        {
            OnCooldownExpired.Invoke();
        }
        AudioSource.PlayClipAtPoint(OffSound, transform.position);
    }
}
