/*
 * Tests CustUtils: its Delay and timer-loop coroutines, run on a throwaway MonoBehaviour host
 * while EngineHost steps simulated time, and its weighted-list helpers.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CustUtilsTests : TestEngine
{
    class Host : MonoBehaviour { }

    Host NewHost()
    {
        return new GameObject("host").AddComponent<Host>();
    }

    [Fact]
    public void DelayWaitsItsSecondsNotWhilePausedAndEndsWhenSkipped()
    {
        bool paused = false, done = false, skip = false, skipped = false;
        var host = NewHost();
        host.StartCoroutine(CustUtils.Delay(1f, () => done = true, () => paused));
        host.StartCoroutine(CustUtils.Delay(10f, () => skipped = true, null, () => skip));
        EngineHost.Run(0.5f, 0.1f);
        // After 0.5 s unpaused, the 2 s spent paused must not count, so only the later 0.6 s takes
        // the total past 1 s.
        paused = true;
        EngineHost.Run(2f, 0.1f);
        Assert.False(done);
        paused = false;
        EngineHost.Run(0.6f, 0.1f);
        Assert.True(done);
        Assert.False(skipped);
        // The 10 s delay must end one frame after its skip check turns true, long before its time
        // is up.
        skip = true;
        EngineHost.Frame(0.1f);
        Assert.True(skipped);
    }

    [Fact]
    public void TimerLoopsTickFromZeroToOneOrBackThenComplete()
    {
        var up = new List<float>();
        var down = new List<float>();
        bool done = false;
        NewHost().StartCoroutine(CustUtils.TimerLoop(1f, up.Add, () => done = true));
        // The trailing true asks for the downward run the asserts expect: first tick 1, last tick
        // 0.
        NewHost().StartCoroutine(CustUtils.PausableTimerLoop(1f, down.Add, null, () => false, null, true));
        EngineHost.Run(1.2f, 0.25f);
        Assert.Equal(new[] { 0f, 1f }, new[] { up[0], up[up.Count - 1] });
        Assert.True(up.TrueForAll(t => t >= 0 && t <= 1));
        Assert.True(done);
        Assert.Equal(new[] { 1f, 0f }, new[] { down[0], down[down.Count - 1] });
    }

    [Fact]
    public void WeightedHelpersKeepTheirTotals()
    {
        var p = new List<float> { 0.5f, 0.5f };
        // With three weights summing to 1 and the new one at 0.5, the two old ones are left
        // sharing 0.5.
        p.InsertProbabilityAndScaleOthers(0, 0.5f);
        Assert.Equal(3, p.Count);
        Assert.Equal(1f, CustUtils.Sum(p.ToArray()), 3);
        Assert.Equal(0.5f, p[0], 3);
        Assert.DoesNotContain(1, new List<float> { 1f, 0f, 1f }.WeightedShuffledIndicies());
        Assert.Equal(1, CustUtils.GetWeightedRandomIndex(new[] { 0f, 1f, 0f }));
        // 6 is 2 × 3: the product stops at index 1, leaving out the 4.
        Assert.Equal(6f, CustUtils.ProductTo(new[] { 2f, 3f, 4f }, 1, null));
    }
}
