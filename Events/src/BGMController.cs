using UnityEngine;

// Play a looping bit of music at a particular time
// Even though Unity supports looping audio, only doing it at a particular amount is tricky!

public class BGMController : MonoBehaviour
{

	public AudioClip Music;
	// How long to wait before playing (it can be cumulative if lots of controllers are enabled in a chain)
	public float WaitBeforePlaying = 0;
	// Where in the track to start again when it loops
	public float LoopBackTo = 0;
	
	// Keep playing when the scene changes
	public bool KeepAlive = true;
	
	// How much before the end of the track to play the next track
	public float LoopFromEnd = 0;

	public bool firstPlay;
	
	// Set audio levels to match volume sliders
	public string[] AudioLevels = new string[]{"BGMVolume","MasterVolume"};
	
	// Let us set a different global volume for this track
	public float VolumeLevel = 1f;
	
	/// <summary>
	/// These two sources swap roles at every loop point.
	/// </summary>
	public AudioSource CurrentlyPlaying;
	public AudioSource NextPlaying;

	
	// Use this for initialization
	void Start()
	{
		
		// Play the song, after any additional delay
		if (WaitBeforePlaying > 0)
		{
			Invoke("PlayBGM", WaitBeforePlaying);
		}
		else
		{
			// Even with no wait, playback is deferred so it never starts inside Start.
			Invoke("PlayBGM", 0.01f);
		}
		
	}
	
	void PlayBGM()
	{
		// Use the existing audio source to hold our "currently playing..." AudioSource
		// The other AudioSource will be used for the song following it, then the two flip-flop
		// This lets you change the song without interrupting the flow at all
		
		if (CurrentlyPlaying == null)
		{
			CurrentlyPlaying = this.GetComponent<AudioSource>();
		}

		// Create a new object and add it as a component, this is where we'll put the tracks after the first one
		if (NextPlaying == null)
		{
			GameObject g = new GameObject("AudioSource");
			NextPlaying = g.AddComponent<AudioSource>();

			NextPlaying.playOnAwake = false;
			// Overwritten at each switch; the loop point is always applied in LateUpdate.
			NextPlaying.time = LoopBackTo;
			g.transform.parent = transform;
			g.transform.localPosition = Vector3.zero;
		}

		UpdateVolume();
		
		// Set up the first track to play...
		CurrentlyPlaying.clip = Music;
		
		// This track plays once
		CurrentlyPlaying.Play ();
		// From this point on, use our tricks to cycle between the two tracks instead
		CurrentlyPlaying.loop = false;

		// Set up the track that comes next, and make sure it doesn't interrupt us now!
		NextPlaying.clip = Music;
		// The second source stays silent until the first nears the end.
		NextPlaying.Stop();

		NextPlaying.loop = false;
		
		firstPlay = true;
	}
	
	public void UpdateVolume()
	{
		float vol=VolumeLevel;
		foreach(string type in AudioLevels)
		{
			// Each named PlayerPrefs value multiplies the volume; a missing key counts as 0.5, so
			// VolumeLevel 1 with both keys unset gives 0.25.
			vol *= PlayerPrefs.GetFloat(type,0.5f);
		}
		
		
		if (CurrentlyPlaying != null)
		{
			CurrentlyPlaying.volume = vol;
		}
		
		if (NextPlaying != null)
		{
			NextPlaying.volume = vol;
		}
	}
	
	/// <summary>
	/// Destroy takes effect at the end of the frame, so the rest of Awake still runs on a
	/// duplicate.
	/// </summary>
	void Awake()
	{
		// If we're meant to stay continuous from scene to scene...
		
		// See if there's any selves that already exist (initialised from a previous scene)
		if (FindObjectOfType(typeof(BGMController)) != this)
		{
			// If so, kill off ourselves in favour of the old version of us.
			Destroy(gameObject);
		}
		
		// And make sure we'll keep going when the scene we're running in changes
		if (KeepAlive)
			DontDestroyOnLoad(gameObject);
	}
	
	void LateUpdate()
	{
		

		if (CurrentlyPlaying != null)
		{
			
			// If we're on the first loop, make sure the end flipover is happening BEFORE the start of the song
			// Otherwise it'll just sort of play too far through the song!
			if (firstPlay && CurrentlyPlaying.time > LoopBackTo)
			{
				firstPlay = false;
			}
			
			// Example: a 120 s track with LoopFromEnd 2 switches once time passes 118; with LoopFromEnd 0
			// the source stops at the end, resetting its time, so a stopped source switches too.
			if (CurrentlyPlaying.time > Music.length-LoopFromEnd || (NextPlaying != null && !CurrentlyPlaying.isPlaying))
			{
				var backup = CurrentlyPlaying;
				
				// Play the next bit of music
				NextPlaying.Play();
				// Stop this bit, so the two switch over at once
				CurrentlyPlaying.Stop();
				
				// Chuck the old one out, this one is now the one that's currently playing, shift the start time on to be at the looping-back part
				CurrentlyPlaying = NextPlaying;
				// The stopped source is kept and reused for the following switch.
				NextPlaying = backup;
				// Set after Play, so the new source jumps straight to the loop point.
				CurrentlyPlaying.time = LoopBackTo;
				
				Debug.Log("SWITCH!");
			}
		}
	}
}
