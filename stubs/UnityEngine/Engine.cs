// Stand-in for the Unity engine's player loop and its services (Time, Input, Application, PlayerPrefs,
// Debug, Screen, GUI): only what the game's scripts call. Engine is the host's side: the start program
// gives it the scenes and the held keys and runs the frames; what a player would see or hear is printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        /// <summary>The scenes in build order: each name with the code that builds it.</summary>
        public static (string name, Action build)[] Scenes;
        /// <summary>The keys the host holds this frame.</summary>
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        /// <summary>Every line printed so far: clips played, animator states, levels, URLs, quit.</summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>The last frame's GUI labels.</summary>
        public static readonly List<string> Labels = new List<string>();
        public static bool Quitting;

        internal static List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static int nextLevel = -1;
        static HashSet<KeyCode> lastHeld = new HashSet<KeyCode>();
        static readonly List<Routine> routines = new List<Routine>();
        static int frame;
        static double clock;

        class Routine {
            public Component owner;
            public IEnumerator body;
            public double until;
            public int frame;
        }

        public static void Print(string line) {
            Log.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Builds the scene, then calls Awake on every script.</summary>
        public static void Load(int index) {
            objects = new List<GameObject>();
            routines.Clear();
            Physics.touching.Clear();
            Application.loadedLevel = index;
            Time.timeSinceLevelLoad = 0;
            Scenes[index].build();
            Print("Level " + Scenes[index].name);
            foreach (MonoBehaviour script in Scripts()) {
                Send(script, "Awake");
            }
        }

        /// <summary>One frame of 0.02 s: Start, physics, Update, coroutines, OnGUI, then destroys and loads.</summary>
        public static void Frame() {
            frame++;
            pressed = new HashSet<KeyCode>(Held.Except(lastHeld));
            lastHeld = new HashSet<KeyCode>(Held);
            clock += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            foreach (MonoBehaviour script in Scripts().Where(s => !s.started)) {
                script.started = true;
                Send(script, "Start");
            }
            Physics.Step();
            foreach (MonoBehaviour script in Scripts()) {
                Send(script, "Update");
            }
            foreach (Routine routine in routines.ToArray()) {
                if (!routine.owner || !routine.owner.gameObject.activeInHierarchy) {
                    routines.Remove(routine);
                }
                else if (routine.frame < frame && clock >= routine.until - 1e-4 && !Advance(routine)) {
                    routines.Remove(routine);
                }
            }
            Labels.Clear();
            foreach (MonoBehaviour script in Scripts()) {
                Send(script, "OnGUI");
            }
            foreach (Object o in doomed) {
                Remove(o);
            }
            doomed.Clear();
            if (nextLevel >= 0) {
                Load(nextLevel);
                nextLevel = -1;
            }
        }

        /// <summary>Calls the named message, private ones too, on the object's enabled scripts.</summary>
        public static void Send(GameObject target, string message, params object[] args) {
            foreach (MonoBehaviour script in target.components.OfType<MonoBehaviour>().ToArray()) {
                if (script.enabled) {
                    Send(script, message, args);
                }
            }
        }

        static void Send(MonoBehaviour script, string message, params object[] args) {
            MethodInfo method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null && method.GetParameters().Length == args.Length) {
                try {
                    method.Invoke(script, args);
                }
                catch (TargetInvocationException e) {
                    throw e.InnerException;
                }
            }
        }

        /// <summary>The loaded scene's active objects.</summary>
        public static IEnumerable<GameObject> Live() => objects.Where(o => o.activeInHierarchy).ToArray();

        internal static IEnumerable<T> All<T>() where T : Component => Live().SelectMany(o => o.components.OfType<T>());

        static IEnumerable<MonoBehaviour> Scripts() => All<MonoBehaviour>().Where(s => s.enabled).ToArray();

        /// <summary>Runs the routine up to its first yield, then once a frame as it asks.</summary>
        internal static void StartCoroutine(Component owner, IEnumerator body) {
            Routine routine = new Routine { owner = owner, body = body };
            if (Advance(routine)) {
                routines.Add(routine);
            }
        }

        static bool Advance(Routine routine) {
            if (!routine.body.MoveNext()) {
                return false;
            }
            routine.until = clock + ((routine.body.Current as WaitForSeconds)?.seconds ?? 0);
            routine.frame = frame;
            return true;
        }

        static void Remove(Object o) {
            o.destroyed = true;
            if (o is GameObject gameObject) {
                gameObject.transform.parent = null;
                objects.Remove(gameObject);
                foreach (Component component in gameObject.components) {
                    component.destroyed = true;
                }
                foreach (Transform child in gameObject.transform.children.ToArray()) {
                    Remove(child.gameObject);
                }
            }
        }
    }

    public static class Time {
        public static float timeScale = 1;
        /// <summary>A frame lasts 0.02 s of scaled time.</summary>
        public static float deltaTime => 0.02f * timeScale;
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public static class Input {
        /// <summary>True the first frame the key is held.</summary>
        public static bool GetKeyDown(KeyCode key) => Engine.pressed.Contains(key);

        public static bool anyKeyDown => Engine.pressed.Count > 0;

        public static float GetAxis(string axisName) {
            switch (axisName) {
                case "Horizontal": return Axis(KeyCode.D, KeyCode.A);
                case "Vertical": return Axis(KeyCode.W, KeyCode.S);
                case "Jump": return Axis(KeyCode.Space, KeyCode.None);
                default: throw new ArgumentException("Input axis " + axisName + " is not set up");
            }
        }

        static float Axis(KeyCode plus, KeyCode minus) => (Engine.Held.Contains(plus) ? 1 : 0) - (Engine.Held.Contains(minus) ? 1 : 0);
    }

    public static class Application {
        public static int loadedLevel { get; internal set; }
        public static bool isWebPlayer => false;

        /// <summary>The scene is replaced at the end of the frame.</summary>
        public static void LoadLevel(int index) => Engine.nextLevel = index;

        public static void LoadLevel(string name) => LoadLevel(Array.FindIndex(Engine.Scenes, s => s.name == name));

        public static void Quit() {
            if (!Engine.Quitting) {
                Engine.Quitting = true;
                Engine.Print("Quit");
            }
        }

        public static void OpenURL(string url) => Engine.Print("Open " + url);
    }

    /// <summary>Kept as key=value lines in PlayerPrefs.txt in the working directory.</summary>
    public static class PlayerPrefs {
        const string FileName = "PlayerPrefs.txt";

        static Dictionary<string, string> Read() => File.Exists(FileName)
            ? File.ReadAllLines(FileName).Select(l => l.Split('=')).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static float GetFloat(string key, float defaultValue) =>
            Read().TryGetValue(key, out string value) ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;

        public static void SetFloat(string key, float value) {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value.ToString("R", CultureInfo.InvariantCulture);
            File.WriteAllLines(FileName, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Debug {
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) {
        }
    }

    public static class Screen {
        public static int width => 1024;
        public static int height => 768;
    }

    public static class GUI {
        public static void Label(Rect position, string text, GUIStyle style) => Engine.Labels.Add(text);
    }

    public class GUIStyle {
        public Font font;
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUIStyleState {
        public Color textColor;
    }

    public class Font : Object {
    }
}
