using UnityEngine;
using ProBuilder2.Math;

/// <summary>
/// Nifty little extra stuffs.
/// </summary>

namespace ProGrids2
{    
	/// <summary>
	/// Extension helpers for transform arrays, vectors and cameras.
	/// </summary>
	public static class PGExtensions
	{
		/// <summary>
		/// An efficient method of calling Transform[].Contains( Transform ).
		/// http://stackoverflow.com/questions/271398/what-is-your-favorite-c-sharp-utility-extension-methods/271411#271411
		/// </summary>
		/// <returns>
		/// Returns true if the Transform[] contains the Transform somewhere in the array.
		/// </returns>
		public static bool Contains(this Transform[] t_arr, Transform t)
		{
			for( int i = 0; i < t_arr.Length; i ++)
			{
				// Uses Unity's overloaded equality, so a destroyed Transform here matches a null
				// argument.
				if( t_arr[i] == t)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the sum of a Vector3.
		/// </summary>
		public static float Sum(this Vector3 v)
		{
			// Adds the three components, e.g. (1, 2, 3) gives 6.
			return v[0] + v[1] + v[2];
		}
	
		/// <summary>
		/// Returns true if the point is within the camera frustum.
		/// http://stackoverflow.com/questions/2811502/how-can-i-determine-if-a-point-is-within-the-view-frustum-in-xna
		/// </summary>
		public static bool InFrustum(this Camera cam, Vector3 point)
		{
			// Viewport x and y lie in 0..1 inside the view; negative z means the point is behind
			// the camera.
			Vector3 screenPoint = cam.WorldToViewportPoint(point);
			return (
				screenPoint.x >= 0f &&
				screenPoint.x <= 1f &&
				screenPoint.y >= 0f &&
				screenPoint.y <= 1f &&
				screenPoint.z >= 0f
				);
		}
	}
}
