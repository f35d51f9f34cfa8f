/*
 * Runs the opening sequence as one coroutine. It hides the player and prompts, turns the camera
 * animator on and aims the camera at this object, then waits for vertical input. After that it
 * spawns a ball and steps through three timed prompts. Finally it hands the camera and control
 * back to the player and deactivates its own object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class IntroCutscene : MonoBehaviour
{
    public Transform Player;
    public Follow FollowCamera;
    public Spawner BallSpawner;
    public Transform Instructions;
    public Transform Error;
    public Transform NewBall;
    public Transform Ready;
    public UnityEvent OnIntroComplete;

    // Use this for initialization
    void Start()
    {
        StartCoroutine("DoIntro");
    }

    IEnumerator DoIntro()
    {
        Ready.gameObject.SetActive(false);
        yield return new WaitForSeconds(.1f);
        Ready.gameObject.SetActive(false);
        FollowCamera.GetComponent<Animator>().SetBool("On", true);
        Player.gameObject.SetActive(false);
        Error.gameObject.SetActive(false);
        NewBall.gameObject.SetActive(false);
        Instructions.gameObject.SetActive(true);
        FollowCamera.Target = transform;
        float loopCounter = 2;
        // Counts down two seconds of time during which vertical input is non-zero. The time need
        // not be continuous, because releasing the input only pauses the countdown.
        while (loopCounter > 0)
        {
            if (RInput.GetAxis("Vertical") != 0)
                loopCounter -= Time.deltaTime;
            yield return null;
        }
        
        BallSpawner.Spawn();
        Instructions.gameObject.SetActive(false);
        Ready.gameObject.SetActive(true);
        yield return new WaitForSeconds(3);
        Ready.gameObject.SetActive(false);
        Error.gameObject.SetActive(true);
        yield return new WaitForSeconds(4);
        Error.gameObject.SetActive(false);
        NewBall.gameObject.SetActive(true);
        yield return new WaitForSeconds(4);
        NewBall.gameObject.SetActive(false);        
        // With the animator off and Follow enabled, the camera tracks the player from here on.
        FollowCamera.GetComponent<Animator>().enabled = false;
        FollowCamera.enabled = true;
        FollowCamera.Target = Player;
        Player.gameObject.SetActive(true);
        gameObject.SetActive(false);
        OnIntroComplete?.Invoke();
    }

	void Update ()
    {
	}
}
