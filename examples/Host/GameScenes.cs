/*
 * Builds small test scenes in code and steps them frame by frame from the command line. Game
 * applies the platform, float PlayerPrefs and random seed options, picks a scene builder by name
 * and loads it through EngineLoop. Play then advances time in fixed 0.02 s steps while replaying
 * scripted key holds and RInput calls. Scene builders create objects with the Make, Add and Box
 * helpers and register closures in watches, whose joined results Play prints every half second
 * when they change. watches is static and nothing here clears it, so its entries outlive a scene
 * load, which MusicScene relies on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static partial class Program
{
    /// <summary>
    /// This is the fixed step passed to EngineLoop.Step; 25 frames of it make the half-second print
    /// interval in Play.
    /// </summary>
    const float FrameTime = 0.02f;
    // Triggers go on this layer, so the player never stands on them
    const int IgnoreRaycast = 2;
    /// <summary>
    /// Each closure renders one piece of scene state; Play calls all of them after every step.
    /// </summary>
    static readonly List<Func<string>> watches = new List<Func<string>>();

    static int Game(string scene, Options options)
    {
        // The platform name is parsed case-sensitively, and an unknown name throws.
        if (options["platform"] != null) Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), options["platform"]);
        // Each --pref is name=value with an invariant-culture float; for example, volume=0.5 sets
        // the float pref volume to 0.5, and a pref without = throws.
        foreach (var pref in options.All("pref")) PlayerPrefs.SetFloat(pref.Split('=')[0], float.Parse(pref.Split('=')[1], CultureInfo.InvariantCulture));
        // The seed defaults to 1, so runs without --seed repeat the same random sequence.
        UnityEngine.Random.InitState(int.Parse(options["seed"] ?? "1"));
        Action build;
        switch (scene)
        {
            case "player": build = PlayerScene; break;
            case "level": build = LevelScene; break;
            case "use": build = UseScene; break;
            case "camera": build = CameraScene; break;
            case "intro": build = IntroScene; break;
            case "music": build = MusicScene; break;
            case "menu": build = MenuScene; break;
            default: throw new ArgumentException("unknown scene " + scene);
        }
        EngineLoop.LoadScene(build);
        Play(options);
        return 0;
    }

    /// <summary>Steps the engine for --seconds, holding each key of a --hold KEY@from-to (or KEY@at for a tap) and
    /// calling each --call Method@at on RInput; prints the watched values twice a second.</summary>
    static void Play(Options options)
    {
        // Defaults to 5 seconds, which is 250 frames at 0.02 s.
        float seconds = float.Parse(options["seconds"] ?? "5", CultureInfo.InvariantCulture);
        // A hold given as KEY@at lasts 0.1 s, which is five frames; the length passed for calls is
        // never read.
        var holds = options.All("hold").Select(h => Timed(h, 0.1f)).ToList();
        var calls = options.All("call").Select(c => Timed(c, 0)).ToList();
        string last = null;
        // The 1e-4 slack absorbs float rounding so exactly seconds/FrameTime frames run; for
        // example, 5 s gives frames 0 to 249.
        for (int frame = 0; frame * FrameTime < seconds - 1e-4f; frame++)
        {
            float t = frame * FrameTime;
            // Every key named in a hold is set on every frame, and it is down when any of its
            // windows covers t, so overlapping holds of one key combine; each window includes from
            // and excludes to.
            foreach (var key in holds.Select(h => h.name).Distinct())
                Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), key), holds.Any(h => h.name == key && t >= h.from && t < h.to));
            // Each call once, on the first frame at or after its time
            foreach (var call in calls.Where(c => t >= c.from - 1e-4f).ToList())
            {
                // ToList copies the due calls first, so removing them from calls inside the loop
                // is allowed; a call timed at or before 0 fires on frame 0.
                calls.Remove(call);
                // LoadScene is handled here instead of being sent to RInput: it loads Level2 and
                // builds MusicScene on top while keeping the existing watches.
                if (call.name == "LoadScene") { SceneManager.LoadScene("Level2"); EngineLoop.LoadScene(MusicScene); Debug.Log("Loaded scene Level2"); }
                else RInput.Instance.SendMessage(call.name);
            }
            // Watches are read after the step, so they show the state at t + FrameTime, which is
            // the time that gets printed.
            EngineLoop.Step(FrameTime);
            string now = string.Join("  ", watches.Select(w => w()));
            // Prints on frames 24, 49 and so on, that is at 0.5 s, 1.0 s and later, and only when
            // the text differs from the last print.
            if (frame % 25 == 24 && now != last)
            {
                Console.WriteLine($"t={t + FrameTime:F2}  {now}");
                last = now;
            }
        }
    }

    static (string name, float from, float to) Timed(string text, float length)
    {
        var parts = text.Split('@');
        var times = parts[1].Split('-').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        return (parts[0], times[0], times.Length > 1 ? times[1] : times[0] + length);
    }

    static GameObject Make(string name, float x, float y, int layer = 0, string tag = "Untagged")
    {
        var g = new GameObject(name) { layer = layer, tag = tag };
        g.transform.position = new Vector3(x, y, 0);
        return g;
    }

    static T Add<T>(GameObject g, Action<T> set = null) where T : Component
    {
        var c = g.AddComponent<T>();
        set?.Invoke(c);
        return c;
    }

    /// <summary>
    /// Sets the collider size in local units; triggers mark zones the player passes through without
    /// standing on them.
    /// </summary>
    static BoxCollider2D Box(GameObject g, float width, float height, bool trigger = false) =>
        Add<BoxCollider2D>(g, b => { b.size = new Vector2(width, height); b.isTrigger = trigger; });

    /// <summary>
    /// Creates a mono clip at 44100 Hz, so a 0.5 s clip has 22050 samples; no sample data is
    /// written here.
    /// </summary>
    static AudioClip Clip(string name, float seconds = 0.5f) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    static string Pos(Component c) => $"{c.name} ({c.transform.position.x:F2}, {c.transform.position.y:F2})";

    /// <summary>The key bindings every scene reads through RInput.</summary>
    static RInput Controls()
    {
        var input = Add<RInput>(new GameObject("RInput"));
        // Two Horizontal axes bind both the arrow keys and A/D under the same name.
        RInput.InputAxis Axis(string name, KeyCode positive, KeyCode negative) => new RInput.InputAxis { Name = name, Positive = positive, Negative = negative };
        RInput.InputMap Map(string name, KeyCode key) => new RInput.InputMap { Name = name, keyCode = key };
        input._InputAxes = new List<RInput.InputAxis> { Axis("Horizontal", KeyCode.RightArrow, KeyCode.LeftArrow), Axis("Horizontal", KeyCode.D, KeyCode.A), Axis("Vertical", KeyCode.UpArrow, KeyCode.DownArrow) };
        input._InputMaps = new List<RInput.InputMap> { Map("Jump", KeyCode.Space), Map("Use", KeyCode.E), Map("Submit", KeyCode.Return), Map("Cancel", KeyCode.Escape) };
        input.TransferCurrentToDefault();
        return input;
    }

    static Simple2dPlatformController Player(float x, float y)
    {
        // Puts the player on layer 8 with the Player tag; the scenes put walls on layer 9, lava on
        // 10 and useable objects on 11.
        var player = Make("Player", x, y, 8, "Player");
        Box(player, 1, 1);
        Add<Rigidbody2D>(player);
        // Graphics is a child object passed as GraphicsRoot; the watch reports whether it is
        // active in the hierarchy.
        var graphics = Make("Graphics", x, y);
        graphics.transform.parent = player.transform;
        var controller = Add<Simple2dPlatformController>(player, c => { c.GraphicsRoot = graphics.transform; c.PlayOnJump = Clip("jump"); });
        watches.Add(() => $"{Pos(controller)} grounded={controller.isGrounded} visible={graphics.activeInHierarchy}");
        return controller;
    }

    static void Ground(float width) => Box(Make("Ground", 0, -0.5f), width, 1);

    static void Listener() => Add<AudioListener>(Make("Listener", 0, 0));

    static void PlayerScene()
    {
        Controls();
        Ground(40);
        Listener();
        // The wall is on layer 9, and WallJumpableSurfaces below is 1 << 9, so only this wall
        // counts for wall jumps.
        Box(Make("Wall", 6.5f, 3, 9), 1, 8);
        // The lava is a layer-10 trigger to the left of the spawn point, with a KillZone on it.
        var lava = Make("Lava", -8, 0.5f, 10);
        Box(lava, 2, 1, true);
        Add<KillZone>(lava);
        var player = Player(0, 0.5f);
        Add<WallJump>(player.gameObject, w => { w.Controller = player; w.WallJumpableSurfaces = 1 << 9; w.WallJumpForce = new Vector2(6, 8); });
        var health = Add<PlayerHealth>(player.gameObject, h => { h.Player = player; h.DeathSound = Clip("death"); h.RespawnSound = Clip("respawn"); });
        // The checkpoint trigger at x=3 calls SetCheckpoint when the player enters it, and the
        // watch shows the stored position.
        var checkpoint = Make("Checkpoint", 3, 0.5f, IgnoreRaycast);
        Box(checkpoint, 0.5f, 1, true);
        Add<OnPlayerTrigger>(checkpoint).OnTriggerEnter.AddListener(() => { Debug.Log("Checkpoint reached"); health.SetCheckpoint(); });
        watches.Add(() => $"checkpoint ({health.CheckpointPosition.x:F2}, {health.CheckpointPosition.y:F2})");
    }

    static void LevelScene()
    {
        Controls();
        // Each object below exercises one component with fixed settings; the first watch prints
        // all of their positions together.
        var block = Make("FallingBlock", 0, 5);
        Add<Mover>(block, m => m.Speed = 2);
        var belt = Make("Conveyor", 5, 0);
        Add<Animator>(belt);
        Add<MoveChildren>(belt, m => m.Speed = new Vector3(4, 0, 0));
        var crate = Make("Crate", 5, 0.5f);
        crate.transform.parent = belt.transform;
        var platform = Make("Platform", 10, 0);
        // Three offsets are paired with three scale-flip flags, one of each per waypoint.
        Add<PathFollower>(platform, p => { p.Offsets = new List<Vector3> { Vector3.zero, new Vector3(3, 0, 0), new Vector3(3, 2, 0) }; p.reverseScaleX = new List<bool> { false, true, false }; p.Speed = 2; });
        var podoboo = Make("Podoboo", 20, 0);
        // The curve rises from 0 to 1 at its midpoint and falls back to 0 over an AnimationTime of
        // 2.
        Add<Podoboo>(podoboo, p => { p.Offset = new Vector3(0, 4, 0); p.Curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)); p.AnimationTime = 2; });
        var saw = Make("Saw", 25, 0);
        Add<Rotator>(saw, r => r.AngularMomentum = 90);
        var turret = Make("Turret", 0, 0);
        Add<LookAt>(turret, l => { l.Target = block.transform; l.TrackingSpeed = 90; });
        var spark = Make("Spark", 30, 0);
        Add<Rigidbody2D>(spark);
        Add<RandomVelocity>(spark, r => { r.rStart = new Vector3(1, 0, 0); r.rEnd = new Vector3(1, 2, 0); });
        var ball = Make("Ball", 40, 0);
        Add<Rigidbody2D>(ball);
        Add<CircleCollider2D>(ball);
        Add<PongBall>(ball);
        var paddle = Make("Paddle", 43, 0);
        Box(paddle, 0.5f, 3);
        Add<PlayerMoveableWall>(paddle, w => { w.MoveVert = true; w.Bounds = new Vector3(0, 2, 0); });
        // Drop is a prefab shared by both spawners, so its Mover and DestroyAfter come with every
        // copy; the watch counts live drops by their DestroyAfter.
        var drop = GameObject.Prefab("Drop");
        Add<Mover>(drop, m => m.Speed = 1);
        Add<DestroyAfter>(drop, d => d.Seconds = 1.5f);
        var gremlin = Make("Gremlin", 37, 0, 0, "Gremlin");
        Box(gremlin, 0.5f, 3);
        Add<Spawner>(gremlin, s => { s.Prefab = drop; s.PlayOnSpawn = Clip("gremlin"); });
        var spawner = Make("Dropper", 50, 5);
        Add<Spawner>(spawner, s => { s.Prefab = drop; s.Cooldown = 1; s.InitialWait = 0.5f; s.PlayOnSpawn = Clip("pop"); });
        watches.Add(() => string.Join("  ", new Component[] { block.transform, crate.transform, platform.transform, podoboo.transform, spark.transform, ball.transform, paddle.transform }.Select(Pos)));
        watches.Add(() => $"saw {saw.transform.rotation.eulerAngles.z:F0}deg turret {turret.transform.rotation.eulerAngles.z:F0}deg platform scale {platform.transform.localScale.x} drops {UnityEngine.Object.FindObjectsOfType<DestroyAfter>().Length}");
    }

    static void UseScene()
    {
        Controls();
        Ground(30);
        var lava = Make("Lava", -6, 0.5f, 10);
        Box(lava, 2, 1, true);
        // The lava starts off; the lever's OnToggle calls KillZone.Activate, and the listeners log
        // each change.
        var killZone = Add<KillZone>(lava, k => k.IsOn = false);
        killZone.OnActivate.AddListener(() => Debug.Log("Lava on"));
        killZone.OnDeactivate.AddListener(() => Debug.Log("Lava off"));
        var lever = Make("Lever", 1, 0.5f, 11);
        Box(lever, 0.5f, 1);
        Add<Animator>(lever);
        var toggle = Add<UseToggle>(lever, t => { t.OnSound = Clip("click-on"); t.OffSound = Clip("click-off"); });
        toggle.OnToggle.AddListener(killZone.Activate);
        var button = Make("TimedSwitch", 6, 0.5f, 11);
        Box(button, 0.5f, 1);
        var animator = Add<Animator>(button);
        var cooldown = Add<UseCooldown>(button, c => { c.CooldownTime = 2; c.OnSound = Clip("press"); c.OffSound = Clip("release"); });
        cooldown.OnUse.AddListener(() => Debug.Log("Door opens"));
        cooldown.OnCooldownExpired.AddListener(() => Debug.Log("Door closes"));
        var doorway = Make("Doorway", 10, 0.5f, IgnoreRaycast);
        Box(doorway, 1, 1, true);
        Add<OnPlayerTrigger>(doorway).OnTriggerEnter.AddListener(() => Debug.Log("Player walked through the doorway"));
        var player = Player(0, 0.5f);
        // The mask 1 << 11 selects layer 11, which holds only the lever and the timed switch.
        Add<PlayerUse>(player.gameObject, u => u.UseableLayers = 1 << 11);
        // switch ready reads the On bool of the button's Animator.
        watches.Add(() => $"lever on={toggle.IsOn} lava on={killZone.IsOn} switch ready={animator.GetBool("On")}");
    }

    static Follow FollowCamera(Transform target, params Transform[] screens)
    {
        // The camera carries the AudioListener, so scenes using FollowCamera add no separate
        // Listener.
        var camera = Make("Camera", 0, 0);
        Add<AudioListener>(camera);
        var cam = Add<Camera>(camera, c => c.orthographicSize = 5);
        var follow = Add<Follow>(camera, f =>
        {
            f.Target = target;
            f.cam = cam;
            f.Swish = new[] { Clip("swish-a"), Clip("swish-b") };
            // The screens lie in a single row, and the i-th screen gets grid position (i, 0).
            f.ScreenShowItems = screens.Select((s, i) => new Follow.ScreenShow { Screen = s, X = i, Y = 0 }).ToList();
        });
        follow.OnScreenChange.AddListener(() => Debug.Log("Screen change"));
        watches.Add(() => $"{Pos(camera.transform)} screen ({follow.GridX}, {follow.GridY}) timeScale={Time.timeScale}");
        return follow;
    }

    static void CameraScene()
    {
        Controls();
        Ground(60);
        var player = Player(0, 0.5f);
        // The screens are spaced about 6.67 units apart along x and match grid X values 0 to 3.
        var screens = new[] { Make("Screen0", 0, 0).transform, Make("Screen1", 6.67f, 0).transform, Make("Screen2", 13.33f, 0).transform, Make("Screen3", 20, 0).transform };
        var follow = FollowCamera(player.transform, screens);
        var win = Make("WinScreen", 20, 0);
        // The exit at x=12 sits on the raycast-ignored layer, and entering its trigger runs the
        // cutscene.
        var exit = Add<ExitCutscene>(Make("Exit", 12, 0.5f, IgnoreRaycast), e => { e.CameraFollow = follow; e.Player = player; e.WinScreen = win.transform; });
        exit.OnCutsceneStart.AddListener(() => Debug.Log("Exit cutscene starts"));
        exit.OnCutsceneComplete.AddListener(() => Debug.Log("You win!"));
        Box(exit.gameObject, 1, 1, true);
        Add<OnPlayerTrigger>(exit.gameObject).OnTriggerEnter.AddListener(exit.Run);
        watches.Add(() => $"win screen shown={win.activeSelf} player enabled={player.enabled}");
    }

    static void IntroScene()
    {
        Controls();
        Ground(30);
        var player = Player(0, 0.5f);
        var follow = FollowCamera(player.transform);
        Add<Animator>(follow.gameObject);
        // Ball is a prefab for the spawner, not a live object.
        var ball = GameObject.Prefab("Ball");
        Add<Rigidbody2D>(ball);
        Add<PongBall>(ball);
        var spawner = Add<Spawner>(Make("BallSpawner", 0, 3), s => s.Prefab = ball);
        // IntroCutscene takes the texts by index in this order.
        string[] names = { "Instructions", "Error", "NewBall", "Ready" };
        var texts = names.Select(n => Make(n, 0, 2).transform).ToArray();
        var intro = Add<IntroCutscene>(Make("Intro", 3, 0), i =>
        {
            i.Player = player.transform; i.FollowCamera = follow; i.BallSpawner = spawner;
            i.Instructions = texts[0]; i.Error = texts[1]; i.NewBall = texts[2]; i.Ready = texts[3];
        });
        intro.OnIntroComplete.AddListener(() => Debug.Log("Intro complete"));
        watches.Add(() => "showing: " + string.Join(",", texts.Where(t => t.gameObject.activeSelf).Select(t => t.name)) + $" player active={player.gameObject.activeSelf}");
    }

    static void MusicScene()
    {
        var music = Make("Music", 0, 0);
        var source = Add<AudioSource>(music);
        var bgm = Add<BGMController>(music, b => { b.Music = Clip("theme", 8); b.WaitBeforePlaying = 1; b.LoopBackTo = 2; b.LoopFromEnd = 0.5f; });
        // Adds its watch only when none exist, so after LoadScene from another scene the earlier
        // watches stay and no music watch is added.
        if (watches.Count == 0)
            watches.Add(() => bgm.CurrentlyPlaying == null ? "waiting to play" : $"playing {bgm.CurrentlyPlaying?.name}:{(bgm.CurrentlyPlaying == source ? "first" : "second")} source at {bgm.CurrentlyPlaying?.time:F2}s volume {bgm.CurrentlyPlaying?.volume:F2} controllers {UnityEngine.Object.FindObjectsOfType<BGMController>().Length}");
    }

    static void MenuScene()
    {
        var input = Controls();
        var popup = Make("PressAKey", 0, 0);
        input.Popup = popup.transform;
        var events = Make("EventSystem", 0, 0);
        var system = Add<EventSystem>(events);
        Add<RInputEventsSystem>(events);
        // Each row holds the button label, the mapping name, whether it is an axis, which side of
        // the axis, and the binding index.
        var rows = new (string label, string mapping, bool axis, bool positive, int index)[]
        {
            ("Jump", "Jump", false, false, 0), ("Use", "Use", false, false, 0), ("Right", "Horizontal", true, true, 0), ("Left", "Horizontal", true, false, 0)
        };
        Button previous = null;
        var labels = new List<Text>();
        foreach (var row in rows)
        {
            var g = Make(row.label, 0, 0);
            var button = Add<Button>(g);
            var text = Add<Text>(g);
            labels.Add(text);
            var binding = Add<CustomBindings>(g, b => { b.MappingName = row.mapping; b.IsAxis = row.axis; b.PositiveAxis = row.positive; b.Index = row.index; });
            // Logs only when the text actually changes, then shows the new binding on the button
            // label.
            binding.OnTextUpdate.AddListener(s => { if (text.text != s) Debug.Log(row.label + " is bound to " + s); text.text = s; });
            button.onClick.AddListener(binding.ChangeThisBinding);
            // Links the buttons vertically in row order, and the first row is selected first.
            if (previous != null) { previous.selectOnDown = button; button.selectOnUp = previous; }
            else system.firstSelectedGameObject = g;
            previous = button;
        }
        GameObject lastSelected = null;
        bool lastPopup = false;
        watches.Add(() =>
        {
            // This watch also detects changes: since Play calls it every frame, it logs each new
            // selection and each time the popup appears or closes.
            if (system.currentSelectedGameObject != lastSelected) Debug.Log("Selected " + (lastSelected = system.currentSelectedGameObject)?.name);
            if (popup.activeSelf != lastPopup) Debug.Log((lastPopup = popup.activeSelf) ? "Press a key..." : "Listening ended");
            return string.Join("  ", labels.Select(l => l.name + "=" + l.text));
        });
    }
}
