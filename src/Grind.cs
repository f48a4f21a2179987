/*
 * Holds an ordered rail of child transforms under a "Points" child, which is created empty if
 * absent, and answers path queries about it. A caller finds the nearest point index with
 * GetGrindPartId, picks a travel sign with GetGrindDirection, then steps along with GetPoint. It
 * runs in edit mode too, drawing the rail as red debug rays.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Grind : MonoBehaviour {

	Transform[] points;

	// Use this for initialization
	void Start () {
		if(!transform.Find("Points"))
		{
			GameObject go = new GameObject();
			go.transform.parent = transform;
			go.name = "Points";
			go.transform.position = transform.position;
		}

		points = new Transform[transform.Find("Points").childCount];
		for(int i = 0; i < points.Length; i++)
		{
			points[i] = transform.Find("Points").GetChild(i);
		}
	}

	public int GetGrindPartId(Vector3 playerPos)
	{
		float currentDistance = float.PositiveInfinity;
		// Ties keep the earlier index, and an empty array returns 0.
		int currentPoint = 0;

		for(int i = 0; i < points.Length; i ++)
		{
			if(Vector3.Distance(points[i].position, playerPos) < currentDistance)
			{
				currentDistance = Vector3.Distance(points[i].position, playerPos);
				currentPoint = i;
			}
		}
		return currentPoint;
	}

	public int GetGrindDirection(Vector3 playerForward, int id)
	{
		// The forward vector is scaled to a short nudge, and whichever nudge of point id lands
		// nearer its neighbour gives the direction.
		playerForward *= .2f;

		// The last point has no next neighbour, so it compares against the previous one and flips
		// the returned sign.
		if( id >= points.Length-1)
		{
			float distToPointForward = Vector3.Distance(points[id].position+playerForward, points[id-1].position);
			float distToPointBackward = Vector3.Distance(points[id].position-playerForward, points[id-1].position);
			
			if( distToPointForward < distToPointBackward )
				return -1;
			else
				return 1;
		}
		else
		{
			float distToPointForward = Vector3.Distance(points[id].position+playerForward, points[id+1].position);
			float distToPointBackward = Vector3.Distance(points[id].position-playerForward, points[id+1].position);
			
			if( distToPointForward < distToPointBackward )
				return 1;
			else
				return -1;
		}
	}

	public Vector3 GetPoint(int current, int direction)
	{
		// An index off either end yields (-1,-1,-1) as an out-of-range marker.
		if( current+direction > points.Length-1 || current+direction < 0)
			return new Vector3(-1, -1, -1);

		return points[current+direction].position;
	}

	public int GetNumberOfPoints()
	{
		return points.Length;
	}

	// Update is called once per frame
	void Update () {
		for(int i = 0; i < points.Length-1; i ++)
		{
			if(points[i] && points[i+1])
				Debug.DrawRay(points[i].position, points[i+1].position-points[i].position, Color.red);
		}
	}
}
