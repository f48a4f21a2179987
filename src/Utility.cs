/*
 * Lerps two Euler angle vectors axis by axis, going the shorter way round.
 */
using UnityEngine;

public static class Utility{
    public static Vector3 RotSlerp (Vector3 from, Vector3 to, float t) {
		from.Set (from.x % 360, from.y % 360, from.z % 360);
		to.Set (to.x % 360, to.y % 360, to.z % 360);
		// Lowers the larger angle by 360 until the two differ by at most 180: from 350 and to 10
		// become -10 and 10, so t 0.5 gives 0.
		while (Mathf.Abs (from.x - to.x) > 180) {
			if (from.x > to.x) {
				from.x -= 360;
			} else {
				to.x -= 360;
			}
		}
		while (Mathf.Abs (from.y - to.y) > 180) {
			if (from.y > to.y) {
				from.y -= 360;
			} else {
				to.y -= 360;
			}
		}
		while (Mathf.Abs (from.z - to.z) > 180) {
			if (from.z > to.z) {
				from.z -= 360;
			} else {
				to.z -= 360;
			}
		}
		return Vector3.Lerp(from, to , t);
	}
}
