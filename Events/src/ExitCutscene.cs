/*
 * Plays the level-end sequence. Run starts a coroutine that raises the start event, disables the
 * player controller and waits two scaled seconds. It then shows the win screen that Start hid,
 * points the camera at it and raises the completion event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class ExitCutscene : MonoBehaviour
{
    public Follow CameraFollow;
    public Simple2dPlatformController Player;
    public Transform WinScreen;
    public UnityEvent OnCutsceneComplete;
    public UnityEvent OnCutsceneStart;



	void Start ()
    {
        WinScreen.gameObject.SetActive(false);
	}
	
    public void Run()
    {
        StartCoroutine(doRun());
    }

    private IEnumerator doRun()
    {
        OnCutsceneStart?.Invoke();
        Player.enabled = false;
        yield return new WaitForSeconds(2);
        WinScreen.gameObject.SetActive(true);
        CameraFollow.Target = WinScreen;
        OnCutsceneComplete?.Invoke();
    }

}
