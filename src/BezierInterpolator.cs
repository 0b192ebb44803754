/*
 * Samples numPoints evenly spaced t values from 0 to 1 on one Bézier curve through all the control
 * points, evaluating each by recursive pairwise lerps.
 */
using UnityEngine;

/// <summary>
/// Resolves a BezierCollider to a set list of points.
/// </summary>
public class BezierInterpolator
{
    public static Vector3[] Resolve(Vector3[] controlPoints, int numPoints)
    {
        if (controlPoints.Length < 2)
        {
            return controlPoints;
        }
        var points = new Vector3[numPoints];
        for (var i = 0; i < numPoints; i++)
        {
            var normalized = ((float)i) / (numPoints - 1);
            points[i] = GetBezierPoint(normalized, controlPoints, 0, controlPoints.Length);
        }
        return points;
    }

    /// <summary>
    /// Each level makes two recursive calls, so one point costs about 2^count calls; count 1
    /// returns the control point itself.
    /// </summary>
    public static Vector3 GetBezierPoint(float t, Vector3[] controlPoints, int index, int count)
    {
        if (count == 1)
            return controlPoints[index];

        var P0 = GetBezierPoint(t, controlPoints, index, count - 1);
        var P1 = GetBezierPoint(t, controlPoints, index + 1, count - 1);
        return Vector3.Lerp(P0, P1, t);
    }
}
