// Stand-in for Unity's Standard Assets image effect that greys the screen: a renderer's part, so it
// draws nothing here; the game only switches it on.
using UnityEngine;

public class GrayscaleEffect : MonoBehaviour {
}
