/*
 * Checks Utility.RotSlerp's angle blending and the PGExtensions helpers (Contains, Sum, InFrustum)
 * on small hand-built values.
 */
using ProGrids2;
using UnityEngine;
using Xunit;

/// <summary>Utility.RotSlerp and PGExtensions through the stand-in's math.</summary>
public class HelperTests {
    [Fact]
    public void RotSlerpTakesTheShortWayAcrossZero() {
        // From 350 to 10 the short way passes through 0, so the halfway yaw is 0 rather than 180.
        Vector3 half = Utility.RotSlerp(new Vector3(10, 350, 0), new Vector3(10, 10, 0), 0.5f);
        Assert.Equal(0, half.y, 3);
        Assert.Equal(10, half.x, 3);
        Assert.Equal(new Vector3(), Utility.RotSlerp(new Vector3(10, 0, 0), new Vector3(350, 0, 0), 0.5f));
        // 710 is -10 after wrapping, so halfway between 10 and 710 is again 0.
        Assert.Equal(0, Utility.RotSlerp(new Vector3(10, 10, 0), new Vector3(10, 710, 0), 0.5f).y, 3);
    }

    [Fact]
    public void ContainsFindsTheTransformAndADestroyedOneMatchesNull() {
        Transform kept = new GameObject("kept").transform;
        Transform[] transforms = { kept };
        Assert.True(transforms.Contains(kept));
        Assert.False(transforms.Contains(new GameObject("other").transform));
        Assert.False(transforms.Contains(null));
        Object.Destroy(kept.gameObject);
        Engine.Frame();
        // Once the frame has run, the destroyed transform compares equal to null.
        Assert.True(transforms.Contains(null));
    }

    [Fact]
    public void SumAddsTheComponents() {
        Assert.Equal(6, new Vector3(1, 2, 3).Sum());
    }

    [Fact]
    public void InFrustumOnlyForPointsInView() {
        Camera camera = new GameObject("camera").AddComponent<Camera>();
        camera.transform.forward = Vector3.right;
        // The camera looks along +x, so points far behind it, off to the side or too high are
        // outside the frustum.
        Assert.True(camera.InFrustum(new Vector3(10, 1, 1)));
        Assert.False(camera.InFrustum(new Vector3(-10, 0, 0)));
        Assert.False(camera.InFrustum(new Vector3(10, 0, 20)));
        Assert.False(camera.InFrustum(new Vector3(10, 8, 0)));
    }
}
