// Stand-in for the Unity engine's camera, rendering, animation and audio components (Camera, Renderer,
// TextMesh, Projector, ParticleSystem, Animator, AudioSource, AudioClip): no renderer and no sound, they
// hold their values, and what a player would see or hear is printed.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Camera : Behaviour {
        public float fieldOfView = 60;
        public DepthTextureMode depthTextureMode;

        /// <summary>The enabled camera tagged "MainCamera".</summary>
        public static Camera main => Engine.All<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        /// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * p.z;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            return new Vector3(0.5f + p.x / halfWidth / 2, 0.5f + p.y / halfHeight / 2, p.z);
        }
    }

    public class Renderer : Component {
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public class TextMesh : Component {
        public string text = "";
    }

    public class Projector : Behaviour {
        public float farClipPlane;
    }

    public class ParticleSystem : Component {
        public bool enableEmission;
    }

    public class Animator : Behaviour {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<string, (float time, string method)> events = new Dictionary<string, (float, string)>();

        /// <summary>The scene's animation event: the method of the object's scripts called time seconds into the state.</summary>
        public void AddEvent(string stateName, float time, string method) => events[stateName] = (time, method);

        public void CrossFade(string stateName, float transitionDuration) => Play(stateName);

        public void Play(string stateName) {
            Engine.Print(name + ": " + stateName);
            if (events.TryGetValue(stateName, out var e)) {
                Engine.StartCoroutine(this, Event(e.time, e.method));
            }
        }

        IEnumerator Event(float time, string method) {
            yield return new WaitForSeconds(time);
            Engine.Send(gameObject, method);
        }

        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public float GetFloat(string name) => (float)parameters[name];
        public bool GetBool(string name) => (bool)parameters[name];
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1;

        public void Play() => Engine.Print("Sound " + clip.name);

        public void PlayOneShot(AudioClip clip) => Engine.Print("Sound " + clip.name);

        public void PlayOneShot(AudioClip clip, float volumeScale) => Engine.Print("Sound " + clip.name + " at " + volumeScale);
    }

    /// <summary>A named blank.</summary>
    public class AudioClip : Object {
    }
}
