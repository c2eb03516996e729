/*
 * At Start, places Frequency copies of every waypoint prefab evenly along the spline and parents
 * each copy to this object.
 */
using UnityEngine;

public class SplineDecorator : MonoBehaviour
{
	public Spline Spline;
	public Transform[] WayPoints;
	public int Frequency;

	void Start()
	{
		if (Frequency <= 0 || WayPoints == null || WayPoints.Length == 0)
		{
			return;
		}

		// With Frequency 2 and three prefabs, step is 1/6 and the copies sit at parameters 0 to
		// 5/6, so none lands at 1.
		float step = 1F / (Frequency * WayPoints.Length);

		int wa = 0;
		for (int f = 0; f < Frequency; ++f)
		{
			for (int p = 0; p < WayPoints.Length; ++p, ++wa)
			{
				Transform waypoint = Instantiate(WayPoints[p]);
				Vector3 position = Spline.GetPositionOnSpline(wa * step);
				waypoint.transform.localPosition = position;
				waypoint.transform.parent = transform;
				waypoint.localScale = WayPoints[p].localScale;
			}
		}
	}
}
