/*
 * Moves the camera between fixed screens on a grid. Each frame the target position is snapped to
 * the nearest cell centre. When that differs from the camera position, the game is paused with
 * timeScale 0, the screens at the destination cell are switched on, a swish clip plays and the
 * camera slides there. On arrival, screens outside the new cell are switched off and time resumes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Follow : MonoBehaviour
{
    public Transform Target;
    public Camera cam;
    public AudioClip[] Swish;
    int swishIndex = 0;
    /// <summary>
    /// The index is incremented before it wraps, so with three clips the order played is 1, 2, 0, 1
    /// and so on.
    /// </summary>
    private AudioClip nextSwish { get { return Swish[++swishIndex % Swish.Length]; } }

    [System.Serializable]
    public class ScreenShow
    {
        public Transform Screen;
        public int X;
        public int Y;
    }
    public List<ScreenShow> ScreenShowItems;
    public UnityEvent OnScreenChange;

    public int GridX = 0;
    public int GridY = 0;

    public float Aspect = (4.0f / 3.0f);
    public float Speed = 1.0f;
    public float Step = 1.0f;

    public float ortho
    {
        get
        {
            return cam.orthographicSize;
        }
    }

    void Awake()
    {
        cam.aspect = Aspect;
        Vector3 Pos = GetTargetPosition(Target.position.x, Target.position.y);
        // A cell is Step * orthographicSize * Aspect wide and Step * orthographicSize high. For
        // example, size 5, aspect 4/3 and step 1 give a 6.67 by 5 cell, so a target at x 14 rounds
        // 14/6.67 = 2.1 to column 2.
        GridX = GetGridCoords(Pos.x, Step * ortho * Aspect);
        GridY = GetGridCoords(Pos.y, Step * ortho);        
        // Only screens outside the starting cell are switched off; those inside it keep their
        // current state.
        SetupGridOff(GridX, GridY);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        for (float i = 0; i < 100; i += (Step * ortho * Aspect))
        {
            for (float j = 0; j < 40; j += (Step * ortho))
            {
                Gizmos.DrawWireCube(GetTargetPosition(i, j), new Vector3(Step * ortho * Aspect, Step * ortho, 0));
            }
        }
    }

    private Vector3 GetTargetPosition(float x, float y)
    {
        return new Vector3(
            SnapTo(x, Step * ortho * Aspect),
            SnapTo(y, Step * ortho),
            transform.position.z
        );
    }

    private float SnapTo(float t, float s)
    {
        return Mathf.RoundToInt(t / s) * s;
    }

    private int GetGridCoords(float t, float s)
    {
        return Mathf.RoundToInt(t / s);
    }

    void Update()
    {
        Vector3 Pos = GetTargetPosition(Target.position.x, Target.position.y);
        float dist = Vector3.Distance(transform.position, Pos);
        if(dist > 0)
        {
            // Only the first frame of a transition reaches this block, because the line below sets
            // timeScale to 0.
            if(Time.timeScale != 0)
            {
                OnScreenChange?.Invoke();
                GridX = GetGridCoords(Pos.x, Step * ortho * Aspect);
                GridY = GetGridCoords(Pos.y, Step * ortho);
                SetupGridOn(GridX, GridY);
                AudioSource.PlayClipAtPoint(nextSwish, transform.position);
            }
                        
            Time.timeScale = 0;
            // A t of Speed / dist moves the camera about Speed units per frame. Once Speed reaches
            // dist, Lerp clamps t to 1 and lands exactly, so dist is 0 on the next frame. The move
            // ignores deltaTime, so it keeps going while time is paused.
            transform.position = Vector3.Lerp(transform.position, Pos, Speed / dist);
        }
        else if (Time.timeScale == 0)
        {
            GridX = GetGridCoords(Pos.x, Step * ortho * Aspect);
            GridY = GetGridCoords(Pos.y, Step * ortho);
            SetupGridOff(GridX, GridY);
            Time.timeScale = 1;
        }
    }

    private void SetupGridOff(int x, int y)
    {
        if (Target.tag == "Player")
            Target.parent = null;
        foreach(ScreenShow Item in ScreenShowItems)
        {
            if(Item.X != x || Item.Y != y)
                Item.Screen.gameObject.SetActive(false);
        }
    }

    private void SetupGridOn(int x, int y)
    {
        if (Target.tag == "Player")
            Target.parent = null;
        foreach (ScreenShow Item in ScreenShowItems)
        {
            if (Item.X == x && Item.Y == y)
                Item.Screen.gameObject.SetActive(true);
        }
    }
}
