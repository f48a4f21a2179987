// The start: it does the part of Unity's player and of the game's three scenes, built here in code with
// blank art, and lets a person play by typed commands (see README.md).
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Game {
    // The slope drops 1 over each slab's length of 10, as WorldSlab moves a slab 120 ahead and 12 down.
    const float Slope = 5.71f;

    /// <summary>
    /// Height of the slope's surface at depth z, falling 0.1 per unit forward: z = 20 gives -2 and
    /// z = -55 gives 5.5, the same drop as the 5.71° pitch of slabs and rail.
    /// </summary>
    static float Ground(float z) => -0.1f * z;

    /// <summary>The project's layers and its scenes in build order.</summary>
    public static void Setup() {
        // Setup is public and may run more than once, so this check keeps the two layer names from
        // being appended a second time.
        if (!LayerMask.layers.Contains("Platform")) {
            LayerMask.layers.AddRange(new[] { "Platform", "Obstacle" });
        }
        // Index 0 is the scene Main loads first; a load by name searches this array for the
        // matching name.
        Engine.Scenes = new (string, Action)[] { ("Home", BuildHome), ("1", BuildLevel), ("Exit", BuildExit) };
    }

    static void Main() {
        Setup();
        // Builds the Home scene and sends Awake; Start waits for the first frame, which only runs
        // once a key command is typed.
        Engine.Load(0);
        string line;
        // Stops when a script quits or when input ends and ReadLine returns null.
        while (!Engine.Quitting && (line = Console.ReadLine()) != null) {
            Run(line);
        }
    }

    /// <summary>One typed command: KEYS SECONDS, click NAME or show.</summary>
    public static void Run(string command) {
        // Splits at the first space only, so a name with spaces such as "Main Camera" stays whole
        // for click; an empty line leaves words[0] empty and falls through to the help text.
        string[] words = command.Trim().Split(new[] { ' ' }, 2);
        if (words[0] == "show") {
            Show();
        }
        else if (words[0] == "click" && words.Length == 2 && GameObject.Find(words[1])) {
            // The message goes only to enabled scripts on the first active object with that name;
            // an unknown name fails the Find test and, since it is no number, ends in the help
            // text.
            Engine.Send(GameObject.Find(words[1]), "OnMouseDown");
        }
        else if (words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)
                 && (words[0] == "-" || words[0].Split('+').All(k => Enum.TryParse(k, true, out KeyCode _)))) {
            // Every command replaces the held set, so keys from the last command are released; "-"
            // holds nothing and is skipped below.
            Engine.Held.Clear();
            foreach (string key in words[0].Split('+').Where(k => k != "-")) {
                Engine.Held.Add((KeyCode)Enum.Parse(typeof(KeyCode), key, true));
            }
            // The count of frames comes from a fixed 0.02 s per frame, not from Time.deltaTime, so
            // Time.timeScale changes game time but not how many frames run. For example, 1 s gives
            // 50 frames, and 0.01 s gives 0.5, which Math.Round takes to the even 0, so no frame
            // runs; a negative time runs none.
            for (int frame = Mathf.RoundToInt(seconds / 0.02f); frame > 0 && !Engine.Quitting; frame--) {
                Engine.Frame();
            }
        }
        else {
            Console.WriteLine("Type KEYS SECONDS (keys: w a s d space escape, joined by +, or -), click NAME, or show.");
        }
    }

    static void Show() {
        GameObject player = GameObject.Find("Player");
        if (player) {
            Console.WriteLine("Rider at " + player.transform.position);
        }
        // Each label is drawn twice, its shadow first.
        foreach (string label in Engine.Labels.Where((label, i) => i == 0 || label != Engine.Labels[i - 1])) {
            Console.WriteLine(label);
        }
        // The Shadow children of Score and Best score carry TextMeshes too, so any text set on
        // them is printed as well; inactive objects such as New record are left out, because Live
        // skips them.
        foreach (GameObject o in Engine.Live().Where(o => o.GetComponent<TextMesh>() && o.GetComponent<TextMesh>().text != "")) {
            Console.WriteLine(o.name + ": " + o.GetComponent<TextMesh>().text);
        }
    }

    static GameObject Make(string name, Transform parent, Vector3 position) {
        GameObject o = new GameObject(name);
        // The parent is set before the position, so the given position is in world space and is
        // turned into the parent's local space.
        o.transform.parent = parent;
        o.transform.position = position;
        return o;
    }

    static void Box(GameObject o, Vector3 center, Vector3 size, bool isTrigger) {
        BoxCollider box = o.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = isTrigger;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    static void BuildHome() {
        GameObject home = Make("Home", null, new Vector3());
        home.AddComponent<Animator>();
        home.AddComponent<Home>();
    }

    static void BuildExit() {
        Make("Quit", null, new Vector3()).AddComponent<ExitButton>().makesQuit = true;
        Make("Page", null, new Vector3()).AddComponent<ExitButton>();
    }

    static void BuildLevel() {
        for (int i = 0; i < 12; i++) {
            for (int j = 0; j < 12; j++) {
                // i and j run from 0 to 11, which puts x and z on a grid from -55 to 55 in steps
                // of 10, each slab set at the slope's height for its z.
                GameObject slab = Make("Slab", null, new Vector3(i * 10 - 55, Ground(j * 10 - 55), j * 10 - 55));
                slab.layer = LayerMask.NameToLayer("Platform");
                slab.transform.eulerAngles = new Vector3(Slope, 0, 0);
                // The box sits 1 below the origin with a height of 2, so its top face lies in the
                // slab's plane. Its length of 10.1 along z is 0.1 more than the spacing, so
                // neighbouring slabs overlap.
                Box(slab, new Vector3(0, -1, 0), new Vector3(10, 2, 10.1f), false);
                slab.AddComponent<WorldSlab>();
            }
        }

        GameObject player = Make("Player", null, new Vector3());
        player.tag = "Player";
        SausageControl control = player.AddComponent<SausageControl>();
        control.landSound = Clip("landSound");
        control.jumpSound = Clip("jumpSound");
        control.jumpSound2 = Clip("jumpSound2");
        control.crashSound = Clip("crashSound");
        control.collectSound = Clip("collectSound");
        control.crashSound2 = Clip("crashSound2");
        control.crashSound3 = Clip("crashSound3");
        control.trickSounds = new[] { Clip("trickSound 1"), Clip("trickSound 2"), Clip("trickSound 3") };
        control.deathSounds = new[] { Clip("deathSound 1"), Clip("deathSound 2") };
        control.myFont = new Font { name = "Font" };
        player.AddComponent<Rigidbody>();
        // The box spans 0.1 to 1.7 above the player's origin, which lifts it 0.1 off the ground,
        // at the height of the Skate child.
        Box(player, new Vector3(0, 0.9f, 0), new Vector3(0.6f, 1.6f, 0.8f), false);
        player.AddComponent<AudioSource>();
        Transform model = Make("Model", player.transform, new Vector3()).transform;
        model.gameObject.AddComponent<Animator>();
        // The parents sit at the origin, so Center ends up 1 above the player. Its trigger box
        // reports to the SausageControl through whoDoITell.
        GameObject center = Make("Center", Make("Armature", model, new Vector3()).transform, new Vector3(0, 1, 0));
        center.AddComponent<Rigidbody>();
        Box(center, new Vector3(), new Vector3(0.5f, 0.5f, 0.5f), true);
        center.AddComponent<SquishyPart>().whoDoITell = control;
        Make("Skate", player.transform, new Vector3(0, 0.1f, 0)).AddComponent<Rigidbody>();
        Make("Roll sound", player.transform, new Vector3()).AddComponent<AudioSource>();
        Make("Grind sound", player.transform, new Vector3()).AddComponent<AudioSource>();
        Make("Shadow", player.transform, new Vector3(0, 4, 0)).AddComponent<Projector>().farClipPlane = 8;
        Make("Particles", player.transform, new Vector3()).AddComponent<ParticleSystem>();

        GameObject mainCamera = Make("Main Camera", null, new Vector3(0, 6, -4));
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<GrayscaleEffect>().enabled = false;
        mainCamera.AddComponent<EnableCameraDepthInForward>();

        GameObject ui = Make("UI cam", null, new Vector3());
        ui.AddComponent<Animator>();
        Transform victory = Make("Victory", ui.transform, new Vector3()).transform;
        foreach (string score in new[] { "Score", "Best score" }) {
            GameObject text = Make(score, victory, new Vector3());
            text.AddComponent<TextMesh>();
            Make("Shadow", text.transform, new Vector3()).AddComponent<TextMesh>();
        }
        victory.Find("Score").gameObject.AddComponent<Renderer>();
        RendererSortingOrder sorting = victory.Find("Score").gameObject.AddComponent<RendererSortingOrder>();
        sorting.layer = "Overlay";
        sorting.layerOrder = 2;
        GameObject record = Make("New record", victory, new Vector3());
        record.AddComponent<TextMesh>().text = "New record!";
        // Starts inactive, so Find and Show skip it until a script calls SetActive(true).
        record.SetActive(false);

        // Down the slope: three boxes straight ahead, a rail on the left, a ramp on the right and a wall behind it.
        MooBox("Box 1", 0, 8);
        // The boxes sit 12 apart, at z 8, 20 and 32, on the centre line of the slope.
        MooBox("Box 2", 0, 20);
        MooBox("Box 3", 0, 32);
        // The rail sits 0.3 above the slope at z 20 and is pitched with it. Its trigger length of
        // 12.1 covers z 14 to 26, where the three Points lie.
        GameObject rail = Make("Rail", null, new Vector3(-8, Ground(20) + 0.3f, 20));
        rail.tag = "Grind";
        rail.transform.eulerAngles = new Vector3(Slope, 0, 0);
        Box(rail, new Vector3(), new Vector3(0.6f, 0.6f, 12.1f), true);
        rail.AddComponent<Grind>();
        Transform points = Make("Points", rail.transform, rail.transform.position).transform;
        foreach (float z in new[] { 14f, 20, 26 }) {
            Make("Point", points, new Vector3(-8, Ground(z) + 0.3f, z));
        }
        GameObject ramp = Make("Ramp", null, new Vector3());
        ramp.layer = LayerMask.NameToLayer("Platform");
        // A negative x pitches the nose up, so the ramp rises toward +z against the falling slope.
        ramp.transform.eulerAngles = new Vector3(-8, 0, 0);
        // The ramp is moved half its length of 8 along its own forward, so its rear edge rests on
        // the ground at z 14. With forward (0, 0.139, 0.990), the centre lands near (8, -0.84,
        // 17.96).
        ramp.transform.position = new Vector3(8, Ground(14), 14) + ramp.transform.forward * 4;
        Box(ramp, new Vector3(0, -0.5f, 0), new Vector3(4, 1, 8), false);
        // A height of 3 centred 1.5 above the ground puts the wall's bottom on the slope at z 40.
        GameObject wall = Make("Wall", null, new Vector3(8, Ground(40) + 1.5f, 40));
        wall.layer = LayerMask.NameToLayer("Obstacle");
        Box(wall, new Vector3(), new Vector3(4, 3, 1), false);
    }

    static void MooBox(string name, float x, float z) {
        // Centred 0.5 above the ground, so the unit cube rests on the slope.
        GameObject box = Make(name, null, new Vector3(x, Ground(z) + 0.5f, z));
        box.tag = "MooBox";
        box.AddComponent<Collectible>();
        // Playing the GetCollected state makes this Animator send DestroyMe to the box's scripts
        // 0.5 s later.
        box.AddComponent<Animator>().AddEvent("GetCollected", 0.5f, "DestroyMe");
        box.AddComponent<AudioSource>().clip = Clip("Box");
        Box(box, new Vector3(), new Vector3(1, 1, 1), true);
    }
}
