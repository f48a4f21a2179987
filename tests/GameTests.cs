/*
 * Drives the game end to end through Game.Run commands, where a key name or "-" (no key) is
 * followed by a duration in seconds, then checks the engine's log lines, labels, scene objects and
 * component state. Start resets the shared static engine state and loads a scene, Play and
 * PlayUntil feed input, and the Rider, Model, Hud and Said helpers read the results. Tests run one
 * at a time because they share that static state.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each part of the game played through the scenes that example/ builds, by the commands a player types.</summary>
public class GameTests {
    /// <summary>
    /// For level 1, x and z place the rider on the slope y = -0.1·z, so z = 34 puts it at y = -3.4.
    /// </summary>
    static void Start(int level, float x = 0, float z = 0) {
        Game.Setup();
        // The quit flag and time scale persist between tests; a crash sets timeScale to 0.5, so
        // both are reset before the next scene loads.
        Engine.Quitting = false;
        Game.Run("- 0.02");
        Time.timeScale = 1;
        Engine.Load(level);
        // The log is cleared after loading so Said sees only what this test causes.
        Engine.Log.Clear();
        if (level == 1) {
            Rider.position = new Vector3(x, -0.1f * z, z);
        }
    }

    /// <summary>
    /// Commands run in order, each advancing the game by its own duration.
    /// </summary>
    static void Play(params string[] commands) {
        foreach (string command in commands) {
            Game.Run(command);
        }
    }

    /// <summary>Holds the keys frame by frame until done, for at most 10 s.</summary>
    static void PlayUntil(string keys, Func<bool> done) {
        for (int frame = 0; frame < 500 && !done(); frame++) {
            Play(keys + " 0.02");
        }
        // Fails the test if the condition still is not met after the 500 frames.
        Assert.True(done());
    }

    static Transform Rider => GameObject.Find("Player").transform;
    static Animator Model => Rider.Find("Model").GetComponent<Animator>();
    /// <summary>The HUD's texts after the instructions, each drawn once with its shadow.</summary>
    static string[] Hud => Engine.Labels.Where((label, i) => i % 2 == 0).Skip(1).ToArray();
    /// <summary>
    /// Matches a whole log line, not a substring.
    /// </summary>
    static bool Said(string line) => Engine.Log.Contains(line);

    [Fact]
    public void TitleFadesOnAnyKeyThenLoadsTheLevel() {
        Start(0);
        Play("a 0.7");
        Assert.True(Said("Home: Fade out"));
        Assert.Equal(0, Application.loadedLevel);
        Play("- 0.1");
        Assert.Equal(1, Application.loadedLevel);
    }

    [Fact]
    public void ExitScreenQuitsOrOpensThePage() {
        Start(2);
        Play("space 0.02");
        Assert.True(Said("Open https://www.facebook.com/sample.studio.page"));
        Play("click Page");
        // Two more "Open" lines after the first means space and the Page button each opened the
        // page.
        Assert.Equal(3, Engine.Log.Count(l => l.StartsWith("Open")));
        Assert.False(Engine.Quitting);
        Play("click Quit");
        Assert.True(Engine.Quitting);
        Start(2);
        Play("escape 0.02");
        Assert.True(Said("Quit"));
    }

    [Fact]
    public void CameraAsksForDepthAndScoreTakesItsSortingLayer() {
        Start(1);
        Play("- 0.02");
        Assert.Equal(DepthTextureMode.Depth, Camera.main.depthTextureMode);
        Renderer score = GameObject.Find("Score").GetComponent<Renderer>();
        Assert.Equal("Overlay", score.sortingLayerName);
        Assert.Equal(2, score.sortingOrder);
    }

    [Fact]
    public void RiderKicksOffSpeedsUpAndSteers() {
        Start(1);
        Play("w 0.04");
        // Speed after only 0.04 s of pushing, checked within a narrow band.
        Assert.InRange(Model.GetFloat("MovementSpeed"), 0.1025f, 0.104f);
        Play("w 1");
        float speed = Model.GetFloat("MovementSpeed");
        Assert.InRange(speed, 0.23f, 0.3f);
        // Roll volume is (speed + 0.5)·2, so a speed of 0.25 gives 1.5.
        Assert.Equal((speed + 0.5f) * 2, Rider.Find("Roll sound").audio.volume, 1);
        Assert.False(Model.GetBool("InAir"));
        Assert.InRange(Rider.eulerAngles.x, 2.5f, 3.5f);
        Assert.InRange(Rider.position.z, 3, 8);
        Play("s 0.5");
        Assert.True(Model.GetFloat("MovementSpeed") < speed);
        Play("d 0.02");
        // One 0.02 s frame of steering turns the rider 3.6° on the ground.
        Assert.Equal(3.6f, Rider.eulerAngles.y, 1);
    }

    [Fact]
    public void RiderClimbsTheRampInsteadOfStopping() {
        Start(1, 8, 8);
        PlayUntil("w", () => Rider.position.z > 16);
        // Euler x above 300 is a negative pitch wrapped around, which means nose up.
        Assert.True(Rider.eulerAngles.x > 300, "nose up on the ramp");
        // At least 0.3 above the slope line means the rider is on the ramp, not pushed through it.
        Assert.True(Rider.position.y > -0.1f * Rider.position.z + 0.3f);
        Assert.False(Said("UI cam: Wasted"));
    }

    [Fact]
    public void CameraTrailsBehindAndAboveAndWidensWithSpeed() {
        Start(1);
        Play("w 2");
        Transform cam = Camera.main.transform;
        Assert.InRange(Rider.position.z - cam.position.z, 4, 8);
        Assert.InRange(cam.position.y - Rider.position.y, 3, 6);
        Assert.True(cam.forward.z > 0.5f);
        // The field of view lerps from 60 to 70 as speed goes from 0 to 2, so a speed of 0.5 gives
        // 62.5.
        Assert.Equal(Mathf.Lerp(60, 70, Model.GetFloat("MovementSpeed") / 2), Camera.main.fieldOfView, 1);
    }

    [Fact]
    public void JumpTrickAndLand() {
        Start(1, -20);
        Play("w 0.5", "space 0.1");
        Assert.True(Said("Sound jumpSound") && Said("Sound jumpSound2 at 0.5"));
        Play("space 0.3");
        Assert.True(Model.GetBool("InAir"));
        Assert.Equal(0, Rider.Find("Roll sound").audio.volume);
        float yaw = Rider.eulerAngles.y;
        Play("d 0.02");
        // In the air the same 0.02 s of steering turns only 1.8°, half the ground rate.
        Assert.Equal(1.8f, Rider.eulerAngles.y - yaw, 1);
        // Still two jump sounds, so holding space in the air did not jump again.
        Assert.Equal(2, Engine.Log.Count(l => l.StartsWith("Sound jump")));
        Play("- 0.1", "space 0.3");
        Assert.True(Said("Model: Stunt 1"));
        Assert.Contains(Engine.Log, l => l.StartsWith("Sound trickSound"));
        Assert.True(Rider.Find("Particles").particleSystem.enableEmission);
        Play("- 1");
        Assert.False(Rider.Find("Particles").particleSystem.enableEmission);
        Assert.True(Said("Sound landSound"));
        Assert.False(Said("UI cam: Wasted"));
        // The last label is the clock, which should read within 0.1 s of the time since load minus
        // 0.75 s.
        Assert.InRange(Time.timeSinceLevelLoad - 0.75f - float.Parse(Engine.Labels.Last()), 0, 0.1f);
    }

    [Fact]
    public void HudShowsInstructionsBoxesAndClock() {
        Start(1);
        Play("- 1.55");
        Assert.StartsWith("WASD/ZQSD to move", Engine.Labels[0]);
        Assert.Equal(new[] { "0/3", "Time:", "00", ":", "01.5" }, Hud);
    }

    [Fact]
    public void SlopeNeverEnds() {
        Start(1, -30);
        Play("w 6");
        Assert.True(Rider.position.z > 90);
        Assert.False(Rider.GetComponent<SausageControl>().IsInAir());
        // The farthest slab along z shows that the slope keeps being extended ahead of the rider.
        Transform slab = Engine.Live().Where(o => o.name == "Slab").Select(o => o.transform).OrderBy(t => t.position.z).Last();
        Assert.True(slab.position.z > Rider.position.z + 50);
        // New slabs sit on the same y = -0.1·z line that Start uses.
        Assert.Equal(-0.1f * slab.position.z, slab.position.y, 3);
    }

    [Fact]
    public void GrindsAlongTheRailAndJumpsOff() {
        Start(1, -8, 10);
        PlayUntil("w", () => Said("Model: Grind"));
        Play("- 0.2");
        Assert.True(Rider.rigidbody.isKinematic);
        Assert.True(Rider.Find("Grind sound").audio.volume > 0.3f);
        Play("space 0.1");
        Assert.True(Said("Model: Air"));
        Assert.True(Rider.rigidbody.velocity.y > 5);
        Start(1, -8, 10);
        PlayUntil("w", () => Said("Model: Air"));
        // Riding straight through leaves the rail past z = 25.5, near its end point at z = 26.
        Assert.True(Rider.position.z > 25.5f);
        Assert.False(Rider.rigidbody.isKinematic);
        Start(1, -8, 10);
        PlayUntil("w", () => Said("Model: Grind"));
        PlayUntil("s", () => Said("Model: Air"));
        // Braking with s drops the rider off the rail before that end.
        Assert.True(Rider.position.z < 25.5f, "slowed off before the rail's end");
    }

    [Fact]
    public void RailRules() {
        Start(1);
        Play("- 0.02");
        Grind rail = GameObject.Find("Rail").GetComponent<Grind>();
        Assert.Equal(1, rail.GetGrindPartId(new Vector3(-8, -2, 21)));
        // The direction's sign depends on whether the heading runs along or against the rail, not
        // on the part id (0 and 2 give the same results).
        Assert.Equal(1, rail.GetGrindDirection(Vector3.forward, 0));
        Assert.Equal(-1, rail.GetGrindDirection(-Vector3.forward, 0));
        Assert.Equal(-1, rail.GetGrindDirection(-Vector3.forward, 2));
        Assert.Equal(1, rail.GetGrindDirection(Vector3.forward, 2));
        Assert.Equal(new Vector3(-8, -2.3f, 26), rail.GetPoint(1, 1));
        // (-1, -1, -1) is what GetPoint returns for a part or step that has no point.
        Assert.Equal(new Vector3(-1, -1, -1), rail.GetPoint(2, 1));
        Assert.Equal(new Vector3(-1, -1, -1), rail.GetPoint(0, -1));
        GameObject bare = new GameObject("Bare rail");
        bare.AddComponent<Grind>();
        Play("- 0.02");
        // A rail built with no points still gets an empty Points child after one frame.
        Assert.Equal(0, bare.transform.Find("Points").childCount);
    }

    [Fact]
    public void TouchingABoxCollectsItOnce() {
        Start(1);
        PlayUntil("w", () => Said("Box 1: GetCollected"));
        Assert.True(Said("Box 1: GetCollected") && Said("Sound Box") && Said("Sound collectSound"));
        Assert.Contains("1/3", Engine.Labels);
        Assert.True(GameObject.Find("Box 1"));
        Play("- 0.48");
        // The collected box stays for about half a second before it disappears.
        Assert.True(GameObject.Find("Box 1"));
        Play("- 0.02");
        Assert.False(GameObject.Find("Box 1"));
    }

    [Fact]
    public void WinKeepsTheBestTimeThenRestartsOrLeaves() {
        // Removing saved prefs makes the first win a new record.
        File.Delete("PlayerPrefs.txt");
        Start(1);
        Play("w 0.5");
        PlayUntil("-", () => Said("UI cam: Victory"));
        Play("- 0.02");
        Assert.Equal("Press space to restart,\nor escape to quit.", Engine.Labels.Distinct().Single());
        string time = GameObject.Find("Score").GetComponent<TextMesh>().text;
        // The time is formatted as mm:ss.t and must be under 10 s.
        Assert.Matches(@"^00:0\d\.\d$", time);
        Assert.Equal(time, GameObject.Find("Score").transform.Find("Shadow").GetComponent<TextMesh>().text);
        Assert.Equal(time, GameObject.Find("Best score").GetComponent<TextMesh>().text);
        Assert.True(GameObject.Find("New record"));
        Play("- 0.6", "space 0.1");
        Assert.True(Said("UI cam: Aftervictory"));
        Play("- 0.1", "space 0.6");
        Assert.True(Said("Level 1"));

        Start(1);
        // Idling 1 s first makes this run slower, so the best time from the first run must stay.
        Play("- 1", "w 0.5");
        PlayUntil("-", () => Said("UI cam: Victory"));
        Assert.NotEqual(time, GameObject.Find("Score").GetComponent<TextMesh>().text);
        Assert.Equal(time, GameObject.Find("Best score").GetComponent<TextMesh>().text);
        Assert.False(GameObject.Find("New record"));
        Play("- 0.6", "space 0.1", "- 0.1", "escape 0.6");
        Assert.True(Said("Level Exit"));
    }

    [Fact]
    public void EscapeRestartsTheLevelFresh() {
        Start(1);
        Play("w 0.5", "- 1", "escape 0.1");
        Assert.True(Said("UI cam: Fade out"));
        Play("- 0.38");
        // The fade after escape takes between 0.48 s and 0.52 s before the level reloads.
        Assert.False(Said("Level 1"));
        Play("- 0.04");
        Assert.True(Said("Level 1"));
        Play("- 0.02");
        // After the reload the rider is back at the start and the clock reads zero.
        Assert.Equal(0, Rider.position.z, 2);
        Assert.Equal(new[] { "0/3", "Time:", "00", ":", "00" }, Hud);
    }

    /// <summary>Rides on until the rider crashes; the speed then and Center's flight are returned.</summary>
    static (float speed, Vector3 flight) RideToCrash(string keys) {
        PlayUntil(keys, () => Said("UI cam: Wasted"));
        return (Model.GetFloat("MovementSpeed"), Rider.Find("Model").Find("Armature").Find("Center").rigidbody.velocity);
    }

    [Fact]
    public void HittingTheWallCrashesAndRestarts() {
        Start(1, 8, 34);
        Play("w 0.02");
        Assert.False(Said("Sound crashSound"));
        (float speed, Vector3 flight) = RideToCrash("w");
        // A wall crash throws Center at (1 + speed)²·15; a speed of 1 gives 60.
        Assert.Equal(Mathf.Pow(1 + speed, 2) * 15, flight.magnitude, 3);
        Assert.True(Rider.Find("Skate").rigidbody.velocity.z < 0);
        Assert.Contains(Engine.Log, l => l.StartsWith("Sound deathSound") && l.EndsWith(" at 0.7"));
        Assert.True(Said("Sound crashSound2"));
        Assert.False(Model.enabled);
        Assert.True(Camera.main.GetComponent<GrayscaleEffect>().enabled);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.True(Rider.GetComponentsInChildren<Rigidbody>().All(b => !b.isKinematic));
        Vector3 stopped = Rider.position;
        Play("w 1");
        // Once crashed, holding w no longer moves the rider.
        Assert.Equal(stopped.z, Rider.position.z);
        Assert.Equal(0, Rider.Find("Shadow").GetComponent<Projector>().farClipPlane, 3);
        Play("- 1.1");
        // A second crashSound and crashSound3 play about 1 s later, when time returns to normal
        // speed.
        Assert.Equal(2, Engine.Log.Count(l => l == "Sound crashSound"));
        Assert.True(Said("Sound crashSound3"));
        Assert.Equal(1, Time.timeScale);
        Play("- 3.5");
        Assert.True(Said("Level 1"));
    }

    [Fact]
    public void LandingMidTrickCrashes() {
        Start(1, -20);
        Play("w 0.5", "space 0.1", "- 0.7", "space 0.1");
        Assert.True(Said("Model: Stunt 1"));
        (float speed, Vector3 flight) = RideToCrash("-");
        Assert.True(Said("UI cam: Wasted"));
        // Landing mid-trick uses a factor of 50 instead of the wall's 15.
        Assert.Equal(Mathf.Pow(1 + speed, 2) * 50, flight.magnitude, 3);
    }
}
