// Stand-in for the spline asset that the map road uses: a curve through the positions of the
// object's children (its control points, in sibling order), passing through each of them
// (Catmull-Rom). The parameter runs from 0 at the first point to 1 at the last, each segment
// between two points taking an equal share.
using UnityEngine;

public class Spline : MonoBehaviour
{
    /// <summary>
    /// The world position at param (clamped to 0..1).
    /// </summary>
    public Vector3 GetPositionOnSpline(float param)
    {
        Transform t = transform;
        int count = t.childCount;
        if (count == 0) return t.position;
        if (count == 1) return t.GetChild(0).position;

        int segments = count - 1;
        float scaled = Mathf.Clamp01(param) * segments;
        int segment = Mathf.Min((int)scaled, segments - 1);
        float local = scaled - segment;

        Vector3 p1 = t.GetChild(segment).position;
        Vector3 p2 = t.GetChild(segment + 1).position;
        // The ends are continued straight on, so the curve starts and ends at the end points.
        Vector3 p0 = segment > 0 ? t.GetChild(segment - 1).position : p1 * 2f - p2;
        Vector3 p3 = segment + 2 < count ? t.GetChild(segment + 2).position : p2 * 2f - p1;

        float l2 = local * local;
        float l3 = l2 * local;
        return 0.5f * (2f * p1 + (p2 - p0) * local + (2f * p0 - 5f * p1 + 4f * p2 - p3) * l2 + (3f * p1 - p0 - 3f * p2 + p3) * l3);
    }

    /// <summary>
    /// The parameter between start and end of the spline point nearest to point: the range is
    /// sampled every step, then the best sample is refined iterations times, each time ten times
    /// finer around it.
    /// </summary>
    public float GetClosestPointParam(Vector3 point, int iterations, float start, float end, float step)
    {
        if (step <= 0f) step = 0.01f;
        float best = start;
        float bestDistance = (GetPositionOnSpline(start) - point).sqrMagnitude;
        for (float param = start + step; param < end + step * 0.5f; param += step)
        {
            Consider(Mathf.Min(param, end), point, ref best, ref bestDistance);
        }

        float range = step;
        for (int i = 0; i < iterations; ++i)
        {
            float fine = range / 10f;
            float from = Mathf.Max(start, best - range);
            float to = Mathf.Min(end, best + range);
            for (float param = from; param <= to; param += fine)
            {
                Consider(param, point, ref best, ref bestDistance);
            }
            range = fine;
        }
        return best;
    }

    void Consider(float param, Vector3 point, ref float best, ref float bestDistance)
    {
        float distance = (GetPositionOnSpline(param) - point).sqrMagnitude;
        if (distance < bestDistance)
        {
            bestDistance = distance;
            best = param;
        }
    }
}
