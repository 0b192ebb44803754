using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Shared helpers: coroutine timers that step once per frame on scaled time, plus small list,
/// vector, curve and screen utilities. Several are extension methods.
/// </summary>
public static class CustUtils
{
    #region Coroutines

    /// <summary>
    /// Runs the action one frame later.
    /// </summary>
    public static IEnumerator NextFrame(Action action)
    {
        yield return null;
        action();
    }

    /// <summary>
    /// Waits the given seconds, then runs the action. Time does not count while pauseWhile returns
    /// true, and the wait ends at once when skipIf returns true.
    /// </summary>
    public static IEnumerator Delay(float seconds, Action action = null, Func<bool> pauseWhile = null, Func<bool> skipIf = null)
    {
        float elapsed = 0f;
        while (elapsed < seconds && (skipIf == null || !skipIf()))
        {
            yield return null;
            if (pauseWhile == null || !pauseWhile())
                elapsed += Time.deltaTime;
        }
        if (action != null)
            action();
    }

    /// <summary>
    /// Calls onTick every frame with the normalised time t, from 0 to 1 (1 to 0 when reversed).
    /// The last tick always gets exactly 1 (or 0), then onComplete runs.
    /// </summary>
    public static IEnumerator TimerLoop(float duration, Action<float> onTick, Action onComplete = null, bool reverse = false)
    {
        return PausableTimerLoop(duration, onTick, onComplete, null, null, reverse);
    }

    public static IEnumerator TimerLoop(float duration, Action<float> onTick, bool reverse)
    {
        return PausableTimerLoop(duration, onTick, null, null, null, reverse);
    }

    public static IEnumerator PausableTimerLoop(float duration, Action<float> onTick, Func<bool> pauseWhile, Func<bool> skipIf)
    {
        return PausableTimerLoop(duration, onTick, null, pauseWhile, skipIf, false);
    }

    /// <summary>
    /// A TimerLoop whose clock stops while pauseWhile returns true; when skipIf returns true it
    /// jumps straight to the final tick.
    /// </summary>
    public static IEnumerator PausableTimerLoop(float duration, Action<float> onTick, Action onComplete, Func<bool> pauseWhile, Func<bool> skipIf, bool reverse)
    {
        float elapsed = 0f;
        while (elapsed < duration && (skipIf == null || !skipIf()))
        {
            float t = elapsed / duration;
            onTick(reverse ? 1f - t : t);
            yield return null;
            if (pauseWhile == null || !pauseWhile())
                elapsed += Time.deltaTime;
        }
        onTick(reverse ? 0f : 1f);
        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// Runs the action every interval seconds (first right away when callImmediately) until the
    /// condition returns true, then runs onDone. A null condition repeats forever.
    /// </summary>
    public static IEnumerator RepeatIntervalTilCondition(float interval, Func<bool> until, Action action, Action onDone, bool callImmediately)
    {
        if (callImmediately)
            action();
        float elapsed = 0f;
        while (until == null || !until())
        {
            yield return null;
            elapsed += Time.deltaTime;
            if (elapsed >= interval)
            {
                elapsed -= interval;
                action();
            }
        }
        if (onDone != null)
            onDone();
    }

    /// <summary>
    /// Checks the condition every frame and runs eachFrame while it is false; once it is true,
    /// onDone runs.
    /// </summary>
    public static IEnumerator RepeatTilCondition(Func<bool> until, Action eachFrame, Action onDone)
    {
        while (!until())
        {
            eachFrame();
            yield return null;
        }
        onDone();
    }

    /// <summary>
    /// Waits until the condition is true or the timeout (scaled seconds) has passed, then runs
    /// the action either way.
    /// </summary>
    public static IEnumerator WaitForCondition(Func<bool> condition, Action onMet, float timeout)
    {
        float elapsed = 0f;
        while (!condition() && elapsed < timeout)
        {
            yield return null;
            elapsed += Time.deltaTime;
        }
        onMet();
    }

    #endregion

    #region Maths and collections

    /// <summary>
    /// Product of values[0..lastIndex] (inclusive), multiplied onto start (1 when null).
    /// </summary>
    public static float ProductTo(float[] values, int lastIndex, float? start)
    {
        float product = start ?? 1f;
        for (int i = 0; i <= lastIndex; i++)
            product *= values[i];
        return product;
    }

    public static float Sum(float[] values)
    {
        float sum = 0f;
        for (int i = 0; i < values.Length; i++)
            sum += values[i];
        return sum;
    }

    public static float ToRadians(float degrees)
    {
        return degrees * Mathf.Deg2Rad;
    }

    /// <summary>
    /// Picks an index with probability proportional to its weight; zero weights are never picked.
    /// </summary>
    public static int GetWeightedRandomIndex(float[] weights)
    {
        float r = Random.value * Sum(weights);
        int last = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            if (weights[i] <= 0f)
                continue;
            last = i;
            r -= weights[i];
            if (r < 0f)
                return i;
        }
        // Random.value can return exactly 1, which runs past every weight.
        return last;
    }

    /// <summary>
    /// Inserts probability p at index and scales the other entries so the list still sums to 1.
    /// </summary>
    public static void InsertProbabilityAndScaleOthers(this List<float> probabilities, int index, float probability)
    {
        float others = 0f;
        for (int i = 0; i < probabilities.Count; i++)
            others += probabilities[i];
        if (others > 0f)
        {
            for (int i = 0; i < probabilities.Count; i++)
                probabilities[i] *= (1f - probability) / others;
        }
        probabilities.Insert(index, probability);
    }

    /// <summary>
    /// Indices in a weighted random order: each next index is drawn by weight from those left.
    /// Indices with zero weight are left out.
    /// </summary>
    public static List<int> WeightedShuffledIndicies(this List<float> weights)
    {
        var left = weights.ToArray();
        var order = new List<int>();
        while (Sum(left) > 0f)
        {
            int i = GetWeightedRandomIndex(left);
            order.Add(i);
            left[i] = 0f;
        }
        return order;
    }

    public static T Last<T>(this IList<T> list)
    {
        return list[list.Count - 1];
    }

    public static T GetRandom<T>(this T[] array)
    {
        return array[Random.Range(0, array.Length)];
    }

    /// <summary>
    /// Returns a shuffled copy; the source is left as it is.
    /// </summary>
    public static T[] Shuffled<T>(this T[] array)
    {
        var copy = (T[])array.Clone();
        Shuffle(copy);
        return copy;
    }

    public static List<T> Shuffled<T>(this List<T> list)
    {
        var copy = new List<T>(list);
        Shuffle(copy);
        return copy;
    }

    static void Shuffle<T>(IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

    public static bool EqualsAnyOf<T>(this T value, params T[] candidates)
    {
        for (int i = 0; i < candidates.Length; i++)
        {
            if (EqualityComparer<T>.Default.Equals(value, candidates[i]))
                return true;
        }
        return false;
    }

    #endregion

    #region Vectors, colours and curves

    public static Vector2 SetX(this Vector2 v, float x)
    {
        v.x = x;
        return v;
    }

    public static Vector3 SetX(this Vector3 v, float x)
    {
        v.x = x;
        return v;
    }

    public static Vector3 SetY(this Vector3 v, float y)
    {
        v.y = y;
        return v;
    }

    public static Vector2 AddX(this Vector2 v, float dx)
    {
        v.x += dx;
        return v;
    }

    public static Vector3 AddY(this Vector3 v, float dy)
    {
        v.y += dy;
        return v;
    }

    public static Color SetAlpha(this Color c, float alpha)
    {
        c.a = alpha;
        return c;
    }

    /// <summary>
    /// Time of the curve's last key.
    /// </summary>
    public static float Duration(this AnimationCurve curve)
    {
        return curve.length == 0 ? 0f : curve[curve.length - 1].time;
    }

    /// <summary>
    /// Returns a copy of the curve with one key moved in time by delta, kept between its
    /// neighbours; the source curve is not changed.
    /// </summary>
    public static AnimationCurve ShiftKey(this AnimationCurve curve, int keyIndex, float delta)
    {
        var keys = new Keyframe[curve.length];
        for (int i = 0; i < keys.Length; i++)
            keys[i] = curve[i];
        float min = keyIndex > 0 ? keys[keyIndex - 1].time : float.NegativeInfinity;
        float max = keyIndex < keys.Length - 1 ? keys[keyIndex + 1].time : float.PositiveInfinity;
        keys[keyIndex].time = Mathf.Clamp(keys[keyIndex].time + delta, min, max);
        return new AnimationCurve(keys);
    }

    #endregion

    #region Screen

    /// <summary>
    /// Screen diagonal in inches, from the pixel size and Screen.dpi.
    /// </summary>
    public static float PhysicalScreenSize
    {
        get { return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi; }
    }

    /// <summary>
    /// The resolution that gives this screen the wanted dots per inch, keeping its aspect.
    /// </summary>
    public static Vector2 DpiToResolution(float dpi)
    {
        float scale = dpi / Screen.dpi;
        return new Vector2(Mathf.Round(Screen.width * scale), Mathf.Round(Screen.height * scale));
    }

    /// <summary>
    /// Dots per inch of a resolution shown on a screen with the given diagonal in inches.
    /// </summary>
    public static float DpiFromResolution(Vector2 resolution, float physicalScreenSize)
    {
        return resolution.magnitude / physicalScreenSize;
    }

    #endregion

    #region Objects and UI

    // Layer numbers as set up in the project's tag manager (built-in layers 0-5, user layers
    // from 8).
    static readonly Dictionary<string, int> layers = new Dictionary<string, int>
    {
        { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        { "Unlock", 8 },
    };

    /// <summary>
    /// Puts the object and all its children, active or not, on the named layer.
    /// </summary>
    public static void SetLayerRecursive(this GameObject go, string layerName)
    {
        int layer = layers[layerName];
        go.layer = layer;
        for (int i = 0; i < go.transform.childCount; i++)
            SetLayerRecursive(go.transform.GetChild(i).gameObject, layerName);
    }

    public static void UpdateUiElement(this TextField.DataField field, string value)
    {
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(field, value);
    }

    public static void UpdateUiElement(this AnimationField.DataField field, string value)
    {
        UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(field, value);
    }

    #endregion
}
