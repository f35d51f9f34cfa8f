/*
 * Base for every test class here. The constructor resets the engine loop, the time scale, player
 * prefs and the captured log before a test builds anything. Dispose releases all keys, destroys
 * every root object and deletes the scratch prefs folder. Its static helpers create objects and
 * components, a standard input map, a player and ground, and advance simulated time in 0.02 s
 * frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A scene built in code for each test, stepped at 50 frames a second, and emptied after it.</summary>
public abstract class GameScene : IDisposable
{
    protected const int Walls = 9, Useable = 11;
    // Player prefs are kept under HOME: each scene starts from none
    readonly string home = Support.Scratch();

    protected GameScene()
    {
        EngineLoop.UnloadScene();
        // A camera transition leaves the time scale at 0 while it slides, so each test starts with
        // time running.
        Time.timeScale = 1;
        // HOME is set before DeleteAll so that the wipe acts on this test's folder.
        Environment.SetEnvironmentVariable("HOME", home);
        PlayerPrefs.DeleteAll();
        Support.Logs.Clear();
    }

    public void Dispose()
    {
        // Keys set through Input stay pressed into the next test unless they are released here.
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode))) Input.SetKey(key, false);
        // Only root objects are destroyed here, and their children go with them.
        foreach (var g in UnityEngine.Object.FindObjectsOfType<Transform>()) if (g.parent == null) UnityEngine.Object.DestroyImmediate(g.gameObject);
        System.IO.Directory.Delete(home, true);
    }

    protected static GameObject Make(string name, float x = 0, float y = 0, int layer = 0, string tag = "Untagged")
    {
        var g = new GameObject(name) { layer = layer, tag = tag };
        g.transform.position = new Vector3(x, y, 0);
        return g;
    }

    protected static T Add<T>(GameObject g, Action<T> set = null) where T : Component
    {
        var c = g.AddComponent<T>();
        // The setter runs right after AddComponent, so the component is configured before the
        // caller continues; a null setter is skipped.
        set?.Invoke(c);
        return c;
    }

    protected static BoxCollider2D Box(GameObject g, float width, float height, bool trigger = false) =>
        Add<BoxCollider2D>(g, b => { b.size = new Vector2(width, height); b.isTrigger = trigger; });

    /// <summary>
    /// The clip is mono at 1000 samples a second, so the sample count is seconds × 1000 and the
    /// clip lasts the given seconds; for example, 4 s gives 4000 samples.
    /// </summary>
    protected static AudioClip Clip(string name, float seconds = 0.5f) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    /// <summary>
    /// Passes when the two points lie less than 0.001 apart.
    /// </summary>
    protected static void Near(Vector3 expected, Vector3 actual) => Xunit.Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    /// <summary>
    /// Steps time in fixed 0.02 s frames, 50 for each simulated second.
    /// </summary>
    protected static void Run(float seconds) => EngineLoop.Run(seconds, 0.02f);

    protected static void Hold(KeyCode key, float seconds)
    {
        Input.SetKey(key, true);
        Run(seconds);
        Input.SetKey(key, false);
    }

    protected static RInput Controls()
    {
        var input = Add<RInput>(new GameObject("RInput"));
        // Horizontal is bound both to the arrow keys and to the engine's Horizontal axis, while
        // Vertical uses keys only.
        input._InputAxes = new List<RInput.InputAxis>
        {
            new RInput.InputAxis { Name = "Horizontal", Positive = KeyCode.RightArrow, Negative = KeyCode.LeftArrow, UnityAxis = "Horizontal" },
            new RInput.InputAxis { Name = "Vertical", Positive = KeyCode.UpArrow, Negative = KeyCode.DownArrow }
        };
        input._InputMaps = new List<RInput.InputMap>
        {
            new RInput.InputMap { Name = "Jump", keyCode = KeyCode.Space }, new RInput.InputMap { Name = "Use", keyCode = KeyCode.E },
            new RInput.InputMap { Name = "Submit", keyCode = KeyCode.Return }, new RInput.InputMap { Name = "Cancel", keyCode = KeyCode.Escape }
        };
        // Makes these bindings the defaults that RestoreDefaults returns to.
        input.TransferCurrentToDefault();
        return input;
    }

    protected static Simple2dPlatformController Player(float x = 0, float y = 0.5f)
    {
        // Puts the player on layer 8 with tag Player. Its 1×1 box centred at y 0.5 has its bottom
        // at 0, which is the top of the default ground, a 1-unit-high box centred at −0.5.
        var player = Make("Player", x, y, 8, "Player");
        Box(player, 1, 1);
        Add<Rigidbody2D>(player);
        var graphics = Make("Graphics", x, y);
        graphics.transform.parent = player.transform;
        return Add<Simple2dPlatformController>(player, c => { c.GraphicsRoot = graphics.transform; c.PlayOnJump = Clip("jump"); });
    }

    protected static GameObject Ground(float x = 0, float width = 40) 
    {
        // With the defaults, the ground spans x −20 to 20.
        var ground = Make("Ground", x, -0.5f);
        Box(ground, width, 1);
        return ground;
    }
}
