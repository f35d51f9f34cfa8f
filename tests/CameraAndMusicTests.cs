/*
 * Drives a small platformer scene frame by frame to check the screen-by-screen camera, its exit
 * and intro cutscenes, and the looping background music. Screens builds the pieces the camera
 * tests share: a player, a camera and three screen objects 6 units apart, all handed to Follow.
 * Each test loads its scene through EngineLoop, then advances time with Run or Hold and asserts on
 * positions, active objects, time scale and audio sources. The music tests build their own objects
 * and destroy the controller that survives them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CameraAndMusicTests : GameScene
{
    Simple2dPlatformController player;
    Follow follow;
    Transform[] screens;

    void Screens()
    {
        player = Player();
        var camera = Make("Camera");
        // Screen i sits at x = 6i, so the three screens are at 0, 6 and 12, and each ScreenShow X
        // is the grid index 0, 1 or 2 in that order.
        screens = new[] { 0, 1, 2 }.Select(i => Make("Screen" + i, i * 6).transform).ToArray();
        follow = Add<Follow>(camera, f =>
        {
            f.Target = player.transform;
            // Orthographic size 3 gives a view 6 units high.
            f.cam = Add<Camera>(camera, c => c.orthographicSize = 3);
            f.Aspect = 2;
            f.Swish = new[] { Clip("swish") };
            f.ScreenShowItems = screens.Select((s, i) => new Follow.ScreenShow { Screen = s, X = i }).ToList();
        });
    }

    [Fact]
    public void CameraMovesScreenByScreen()
    {
        EngineLoop.LoadScene(() => { Controls(); Ground(); Screens(); });
        Assert.False(screens[1].gameObject.activeSelf);
        Input.SetKey(KeyCode.RightArrow, true);
        // Steps 0.02 s frames for at most 2 s and stops as soon as the time scale drops to 0,
        // which marks a screen transition.
        for (int i = 0; i < 100 && Time.timeScale != 0; i++) Run(0.02f);
        float frozen = player.transform.position.x;
        // The player freezes just past x = 3, halfway to the next screen's origin at 6.
        Assert.InRange(frozen, 3, 3.2f);
        Run(0.04f);
        // While the time scale is 0 the player must not move as the camera slides.
        Assert.Equal(frozen, player.transform.position.x);
        Run(0.2f);
        Assert.Equal(1, Time.timeScale);
        // Once time runs again the camera sits on screen 1 at x = 6, and only that screen is
        // active.
        Assert.Equal(new Vector3(6, 0, 0), follow.transform.position);
        Assert.Equal(1, follow.GridX);
        Assert.True(screens[1].gameObject.activeSelf);
        Assert.False(screens[0].gameObject.activeSelf);
    }

    [Fact]
    public void ExitCutsceneStopsThePlayerAndShowsTheWinScreen()
    {
        ExitCutscene exit = null;
        bool won = false;
        EngineLoop.LoadScene(() =>
        {
            Controls();
            Ground();
            Screens();
            exit = Add<ExitCutscene>(Make("Exit"), e => { e.CameraFollow = follow; e.Player = player; e.WinScreen = screens[2]; });
            exit.OnCutsceneComplete.AddListener(() => won = true);
        });
        // The win screen starts hidden, and exit.Run takes control from the player at once.
        Run(0.1f);
        Assert.False(screens[2].gameObject.activeSelf);
        exit.Run();
        Assert.False(player.enabled);
        // 2.1 s covers the cutscene: by then the completion listener has fired and the win screen
        // is shown, and one more second lets the camera reach grid column 2.
        Run(2.1f);
        Assert.True(won && screens[2].gameObject.activeSelf);
        Run(1);
        Assert.Equal(2, follow.GridX);
    }

    [Fact]
    public void IntroWaitsForTheVerticalAxisThenPlaysItsScenes()
    {
        Transform[] texts = null;
        IntroCutscene intro = null;
        EngineLoop.LoadScene(() =>
        {
            Controls();
            Ground();
            Screens();
            Add<Animator>(follow.gameObject);
            var spawner = Add<Spawner>(Make("BallSpawner"), s => s.Prefab = GameObject.Prefab("Ball"));
            texts = new[] { "Instructions", "Error", "NewBall", "Ready" }.Select(n => Make(n).transform).ToArray();
            intro = Add<IntroCutscene>(Make("Intro"), i =>
            {
                i.Player = player.transform; i.FollowCamera = follow; i.BallSpawner = spawner;
                i.Instructions = texts[0]; i.Error = texts[1]; i.NewBall = texts[2]; i.Ready = texts[3];
            });
        });
        // Joins the names of the active texts with commas, so each check sees exactly which ones
        // are shown.
        string Showing() => string.Join(",", texts.Where(t => t.gameObject.activeSelf).Select(t => t.name));
        Run(3);
        Assert.Equal("Instructions", Showing());
        Assert.False(player.gameObject.activeSelf);
        // Up arrow drives the Vertical axis, and holding it starts the scenes, which show Ready
        // and spawn a clone of the Ball prefab.
        Hold(KeyCode.UpArrow, 2.1f);
        Assert.Equal("Ready", Showing());
        Assert.NotNull(GameObject.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == "Ball(Clone)"));
        Run(3);
        // From here the scenes advance on time alone: Error after 3 s, NewBall 4 s later, and
        // after 4 s more the player is back, the intro is deactivated and the camera follows the
        // player again.
        Assert.Equal("Error", Showing());
        Run(4);
        Assert.Equal("NewBall", Showing());
        Run(4);
        Assert.True(player.gameObject.activeSelf);
        Assert.False(intro.gameObject.activeSelf);
        Assert.Same(player.transform, follow.Target);
    }

    [Fact]
    public void MusicStartsLateLoopsAtItsPointAndOutlivesTheScene()
    {
        BGMController music = null;
        // Called twice, but music keeps the first controller, so the later check can see that the
        // copy from the second call is not left alongside it.
        void Scene() => EngineLoop.LoadScene(() =>
        {
            var g = Make("Music");
            Add<AudioSource>(g);
            var controller = Add<BGMController>(g, b => { b.Music = Clip("theme", 4); b.WaitBeforePlaying = 1; b.LoopBackTo = 1.5f; b.LoopFromEnd = 0.5f; b.VolumeLevel = 0.5f; });
            music = music ?? controller;
        });
        PlayerPrefs.SetFloat("MasterVolume", 0.8f);
        Scene();
        // WaitBeforePlaying is 1 s, so the music is silent at 0.9 s and playing at 1.1 s.
        Run(0.9f);
        Assert.False(music.GetComponent<AudioSource>().isPlaying);
        Run(0.2f);
        var first = music.CurrentlyPlaying;
        Assert.True(first.isPlaying);
        // The expected volume is 0.5 × 0.5 × 0.8 = 0.2, with the saved MasterVolume of 0.8 among
        // the factors.
        Assert.Equal(0.5f * 0.5f * 0.8f, first.volume, 4);
        // At 4.6 s the clip has played about 3.6 s of its 4 s. The switch comes at 4 − LoopFromEnd
        // 0.5 = 3.5 s, onto a new source started at LoopBackTo 1.5, so its time is just past 1.5.
        Run(3.5f);
        Assert.NotSame(first, music.CurrentlyPlaying);
        Assert.False(first.isPlaying);
        Assert.InRange(music.CurrentlyPlaying.time, 1.5f, 1.62f);
        Assert.Contains("SWITCH!", Support.Logs);

        // After a scene change and a rebuild, exactly one controller remains, and it is still the
        // first one and still playing.
        SceneManager.LoadScene("Next");
        Scene();
        Run(0.1f);
        Assert.Single(Object.FindObjectsOfType<BGMController>());
        Assert.True(music != null && music.CurrentlyPlaying.isPlaying);
        Object.DestroyImmediate(music.gameObject);
    }

    [Fact]
    public void MusicWithNoLoopFromEndLoopsWhenTheTrackEnds()
    {
        BGMController music = null;
        EngineLoop.LoadScene(() => music = Add<BGMController>(Make("Music"), b => { Add<AudioSource>(b.gameObject); b.Music = Clip("theme", 2); b.LoopBackTo = 0.5f; }));
        Run(2.2f);
        Assert.True(music.CurrentlyPlaying.isPlaying);
        // With no LoopFromEnd the 2 s clip plays to its end and restarts at LoopBackTo 0.5, so 0.2
        // s later its time is about 0.7.
        Assert.InRange(music.CurrentlyPlaying.time, 0.5f, 0.75f);
        Object.DestroyImmediate(music.gameObject);
    }
}
