using UnityEngine;

/// <summary>
/// Cubic segments here are 4 control points; a spline is 3n + 1 points whose segments share end
/// points.
/// </summary>
public static class Bezier 
{
    /// <summary>
    /// Quadratic Bezier with t clamped to 0..1. At t = 0.5 the weights are 0.25, 0.5 and 0.25.
    /// </summary>
    public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return oneMinusT * oneMinusT * p0 + 2f * oneMinusT * t * p1 + t * t * p2;
    }

    /// <summary>
    /// Tangent of the quadratic: 2(p1 - p0) at t = 0 and 2(p2 - p1) at t = 1. t is not clamped
    /// here.
    /// </summary>
    public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, float t) 
    {
        return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
    }

    /// <summary>
    /// Cubic Bezier. The four weights always sum to 1, for example 1/8, 3/8, 3/8 and 1/8 at t =
    /// 0.5.
    /// </summary>
    public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return 
            oneMinusT * oneMinusT * oneMinusT * p0 +
            3f * oneMinusT * oneMinusT * t * p1 +
            3f * oneMinusT * t * t * p2 +
            t * t * t * p3;
    }
    
    /// <summary>
    /// At t = 0 this is 3(p1 - p0), so the end tangents follow the handles.
    /// </summary>
    public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) 
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return 
            3f * oneMinusT * oneMinusT * (p1 - p0) +
            6f * oneMinusT * t * (p2 - p1) +
            3f * t * t * (p3 - p2);
    }

    /// <summary>
    /// Fast, approximate spline length method: the cubic segment is measured as the quadratic
    /// through its end points that best matches it, in closed form.
    /// </summary>
    public static float GetLength(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // This is the control point of the matching quadratic. For a straight cubic with x values
        // 0, 1, 2, 3 it gives 1.5, the middle of 0..3.
        p1 = (3 * (p1 + p2) - p0 - p3) / 4;
        // The quadratic now runs p0, p1, p2, where p2 is the cubic's end point.
        p2 = p3;
        // When the ends meet there is no closed form, so the distance out to the control point is
        // returned.
        if (p0 == p2)
        {
            if (p0 == p1)
                return 0;
            return (p0 - p1).magnitude;
        }
        // A control point on an end makes the quadratic a straight line.
        if (p1 == p0 || p1 == p2)
            return (p0 - p2).magnitude;

        // B(t) = p0 + 2ta + t²b, so |B'(t)|² = At² + Bt + C with the terms below. The length is
        // the integral of its square root over 0..1.
        var a = p1 - p0;
        var b = p0 - 2 * p1 + p2;

        // b is zero when p1 is the midpoint, and the speed is then a constant 2|a|. With the 0,
        // 1.5, 3 example this returns 3.
        if (b != Vector3.zero)
        {
            var A = 4 * Vector3.Dot(b, b);
            var B = 8 * Vector3.Dot(a, b);
            var C = 4 * Vector3.Dot(a, a);
            // c = 4AC - B² is never negative (Cauchy–Schwarz) and is zero when a and b are
            // parallel.
            var c = 4 * C * A - B * B;
            var sA = 2 * A + B;

            var length = 0.25f / A * (sA * Mathf.Sqrt(A + B + C) - B * Mathf.Sqrt(C));
            // Returning here keeps the log below off zero, since 2√(AC) + B is 0 when a and b
            // point opposite ways.
            if (c == 0)
                return length;

            /// Closed form integration
            var log = Mathf.Log(2 * Mathf.Sqrt(A * (A + B + C)) + sA) - Mathf.Log(2 * Mathf.Sqrt(A * C) + B);
            var arc = c / (8 * Mathf.Pow(A, 1.5f)) * (log);
            return length + arc;
        }
        else
        {
            return 2 * a.magnitude;
        }
    }
    /// <summary>
    /// Splits the curve in two segments in their center, producing two new segments.
    /// </summary>
    public static void Split(Vector3[] curve, out Vector3[] left, out Vector3[] right)
    {
        // De Casteljau split at t = 0.5, reading only curve[0..3]. With x values 0, 1, 2, 3, left
        // gets 0, 0.5, 1, 1.5 and right gets 1.5, 2, 2.5, 3.
        left = new Vector3[4];
        right = new Vector3[4];

        Vector3[][] interPoints = new Vector3[4][];
        for (int i = 0; i < 4; i++)
            interPoints[i] = new Vector3[4];

        // Copy all points to the initial level
        for (int x = 0; x < 4; x++)
        {
            interPoints[0][x] = curve[x];
        }

        // Level j holds the 4 - j midpoints of level j - 1. Level 3 is the curve point at t = 0.5.
        for (int j = 1; j < 4; j++)
        {
            for (int i = 0; i < 4 - j; i++)
            {
                interPoints[j][i].x = 0.5f * interPoints[j - 1][i].x + 0.5f * interPoints[j - 1][i + 1].x;
                interPoints[j][i].y = 0.5f * interPoints[j - 1][i].y + 0.5f * interPoints[j - 1][i + 1].y;
                interPoints[j][i].z = 0.5f * interPoints[j - 1][i].z + 0.5f * interPoints[j - 1][i + 1].z;
            }
        }

        for (int i = 0; i <= 3; i++)
        {
            left[i] = interPoints[i][0];
        }

        for (int i = 0; i <= 3; i++)
        {
            // Right runs down the diagonal, from the curve point back to curve[3].
            right[i] = interPoints[3 - i][i];
        }
    }

    /// <summary>
    /// Splits V until each piece is flat and short, and returns 3n + 1 points with shared ends.
    /// length is added to, never reset. error and maxLen must be positive, or the recursion may not
    /// end.
    /// </summary>
    public static Vector3[] Subdivide(Vector3[] V, ref float length, float error, float maxLen)
    {
        // approximate length by constructing a line between extreme points
        float chordLength = 0;

        // Get chord length
        for (int i = 0; i <= 2; i++)
        {
            // Sums the three legs of the control polygon, which is never shorter than the curve or
            // the end-to-end distance.
            chordLength += (V[i] - V[i + 1]).magnitude;
        }

        // Get direct length
        var baseLength = (V[0] - V[3]).magnitude;

        // Check if we can use lengths
        if ((chordLength - baseLength) > error || chordLength > maxLen)
        {
            Split(V, out Vector3[] Left, out Vector3[] Right);   // split curve into left and right sub-curves
            // Left is recursed before right, so pieces join in curve order.
            return JoinSegments(Subdivide(Left, ref length, error, maxLen), Subdivide(Right, ref length, error, maxLen));
        }

        // Accepted pieces add their polygon length, so the total slightly overestimates.
        length += chordLength;
        return V;
    }

    /// <summary>
    /// join two arrays into a single one by stitching the edges together
    /// </summary>
    public static T[] JoinSegments<T>(T[] v1, T[] v2)
    {
        // An empty side returns the other array itself, not a copy.
        if (v1.Length == 0)
            return v2;

        if (v2.Length == 0)
            return v1;

        // The last point of v1 equals the first of v2 and is kept once, so 4 + 4 points give 7.
        int totalLength = v1.Length + v2.Length - 1;
        T[] result = new T[totalLength];

        for (int i = 0; i < totalLength; i++)
        {
            if (i < v1.Length - 1)
            {
                result[i] = v1[i];
            }
            else
            {
                result[i] = v2[i - (v1.Length - 1)];
            }
        }

        // A cubic spline has 3n + 1 points; any other count pauses the editor.
        if ((result.Length - 1) % 3 != 0)
        {
            Debug.Break();
        }

        return result;
    }

    /// <summary>
    /// Gets one step of the spline. One step is 4 vectors. (Pos, HandleBefore, Pos, HandleAfter..)
    /// </summary>
    public static Vector3[] GetCurveAtIndex(Vector3[] spline, int curveIndex)
    {
        // Segments share end points, so segment k starts at 3k: index 2 reads points 6..9. The
        // spline needs 3k + 4 points.
        int stride = curveIndex * 3;
        Vector3[] curve = new Vector3[4];
        for (int i = 0; i < 4; i++)
        {
            curve[i] = spline[stride + i];
        }
        return curve;
    }

    /// <summary>
    /// Get lengths for all points in curve.
    /// </summary>
    public static float[] GetLengths(Vector3[] controlPoints)
    {
        // Running distance along the polyline: points (0,0), (3,0), (3,4) give 0, 3, 7. At least
        // one point is needed.
        float[] lengths = new float[controlPoints.Length];
        float length = 0;
        float tempLength = 0;
        for (int i = 0; i < controlPoints.Length - 1; i++)
        {
            lengths[i] = length;
            tempLength = Vector3.Distance(controlPoints[i], controlPoints[i + 1]);
            length += tempLength;
        }
        lengths[lengths.Length - 1] = length;
        return lengths;
    }

    /// <summary>
    /// Returns a point along the control-points, where each point is placed one distance-unit apart.
    /// </summary>
    public static Vector3 GetDistancePoint(Vector3[] controlPoints, float[] lengths, float distance)
    {
        // lengths must come from GetLengths for these same points: ascending, one entry per point.
        float totalDistance = lengths[lengths.Length - 1];
        if (distance <= 0)
        {
            return controlPoints[0];
        }
        if (distance >= totalDistance)
        {
            return controlPoints[controlPoints.Length - 1];
        }

        // Get the primary index using the distance values
        int primaryIndex = 0;
        // Finds the first segment whose end reaches distance. In the 0, 3, 7 example, distance 5
        // gives index 1 and lerp 0.5, which is the point (3, 2).
        while (primaryIndex < lengths.Length - 1 && lengths[primaryIndex + 1] < distance)
            primaryIndex++;

        // Get the sub localized 0-1 value
        float lerp = Mathf.InverseLerp(lengths[primaryIndex], lengths[primaryIndex + 1], distance);
        return Vector3.Lerp(controlPoints[primaryIndex], controlPoints[primaryIndex + 1], lerp);
    }

    /// <summary>
    /// Returns a velocity along the control-points, where each point is placed one distance-unit apart.
    /// </summary>
    public static Vector3 GetDistanceVelocity(Vector3[] controlPoints, float[] lengths, float distance)
    {
        // Returns the raw segment vector, not normalised, so its size is the segment length. Needs
        // at least two points.
        float totalDistance = lengths[lengths.Length - 1];
        if (distance <= 0)
        {
            return controlPoints[1] - controlPoints[0];
        }
        if (distance >= totalDistance)
        {
            return controlPoints[controlPoints.Length - 1] - controlPoints[controlPoints.Length - 2];
        }

        // Get the primary index using the distance values
        int primaryIndex = 0;
        while (primaryIndex < lengths.Length - 1 && lengths[primaryIndex + 1] < distance)
            primaryIndex++;

        return controlPoints[primaryIndex + 1] - controlPoints[primaryIndex];
    }
}
