using UnityEngine;

/// <summary>
/// A track's centre line: cubic Bezier curves joined end to end in the object's local space.
/// Points 0-3 form the first curve and every further three points add one (3n + 1 points).
/// GetPoint and GetVelocity take t from 0 to 1 over the whole spline; the distance lookups walk a
/// polyline sampled from the curves, so TotalLength is in local units.
/// </summary>
public class BezierSpline : MonoBehaviour
{
    /// <summary>
    /// Stretch of the spline, in distance along it, over which the car takes off for a jump.
    /// </summary>
    [System.Serializable]
    public struct Jump
    {
        public float start;
        public float end;
    }

    [SerializeField] private Vector3[] points = new Vector3[0];
    [SerializeField] private Jump[] jumps = new Jump[0];
    [SerializeField] private int samplesPerCurve = 20;

    Vector3[] samples;
    float[] lengths;

    public int CurveCount
    {
        get { return (points.Length - 1) / 3; }
    }

    public float TotalLength
    {
        get
        {
            Sample();
            return lengths[lengths.Length - 1];
        }
    }

    public Vector3 GetPoint(float t)
    {
        int i = CurveAt(ref t);
        return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
    }

    public Vector3 GetVelocity(float t)
    {
        int i = CurveAt(ref t);
        return transform.TransformDirection(Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t));
    }

    /// <summary>
    /// World position at the given distance along the spline, clamped to its ends.
    /// </summary>
    public Vector3 GetPointDistance(float distance)
    {
        Sample();
        return transform.TransformPoint(Bezier.GetDistancePoint(samples, lengths, distance));
    }

    /// <summary>
    /// As GetPointDistance; beginJump is true while the distance lies inside a jump's take-off
    /// stretch.
    /// </summary>
    public Vector3 GetPointDistance(float distance, out bool beginJump)
    {
        beginJump = false;
        for (int i = 0; i < jumps.Length; i++)
        {
            if (distance >= jumps[i].start && distance <= jumps[i].end)
                beginJump = true;
        }
        return GetPointDistance(distance);
    }

    /// <summary>
    /// Turns a spline-wide t into the first point index of its curve and a t local to that curve.
    /// </summary>
    int CurveAt(ref float t)
    {
        if (t >= 1f)
        {
            t = 1f;
            return points.Length - 4;
        }
        t = Mathf.Clamp01(t) * CurveCount;
        int curve = (int)t;
        t -= curve;
        return curve * 3;
    }

    /// <summary>
    /// Samples the curves once, on first use, with their running lengths.
    /// </summary>
    void Sample()
    {
        if (samples != null)
            return;
        samples = new Vector3[CurveCount * samplesPerCurve + 1];
        for (int c = 0; c < CurveCount; c++)
        {
            for (int s = 0; s < samplesPerCurve; s++)
            {
                int i = c * 3;
                samples[c * samplesPerCurve + s] = Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], (float)s / samplesPerCurve);
            }
        }
        samples[samples.Length - 1] = points[points.Length - 1];
        lengths = Bezier.GetLengths(samples);
    }
}
