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
    public void DelayWaitsItsSecondsAndNotWhilePaused()
    {
        bool paused = false, done = false;
        NewHost().StartCoroutine(CustUtils.Delay(1f, () => done = true, () => paused));
        EngineHost.Run(0.5f, 0.1f);
        paused = true;
        EngineHost.Run(2f, 0.1f);
        Assert.False(done);
        paused = false;
        EngineHost.Run(0.6f, 0.1f);
        Assert.True(done);
    }

    [Fact]
    public void DelaySkipsAtOnceWhenAsked()
    {
        bool skip = false, done = false;
        NewHost().StartCoroutine(CustUtils.Delay(10f, () => done = true, null, () => skip));
        EngineHost.Run(1f, 0.1f);
        skip = true;
        EngineHost.Frame(0.1f);
        Assert.True(done);
    }

    [Fact]
    public void TimerLoopTicksUpThenCompletes()
    {
        var ticks = new List<float>();
        bool done = false;
        NewHost().StartCoroutine(CustUtils.TimerLoop(1f, ticks.Add, () => done = true));
        EngineHost.Run(1.2f, 0.25f);
        Assert.Equal(0f, ticks[0]);
        Assert.Equal(1f, ticks[ticks.Count - 1]);
        Assert.True(ticks.TrueForAll(t => t >= 0 && t <= 1));
        Assert.True(done);
    }

    [Fact]
    public void ReversedTimerRunsFromOneToZero()
    {
        var ticks = new List<float>();
        NewHost().StartCoroutine(CustUtils.PausableTimerLoop(1f, ticks.Add, null, () => false, null, true));
        EngineHost.Run(1.2f, 0.25f);
        Assert.Equal(1f, ticks[0]);
        Assert.Equal(0f, ticks[ticks.Count - 1]);
    }

    [Fact]
    public void WeightedHelpersKeepTheirTotals()
    {
        var p = new List<float> { 0.5f, 0.5f };
        p.InsertProbabilityAndScaleOthers(0, 0.5f);
        Assert.Equal(3, p.Count);
        Assert.Equal(1f, CustUtils.Sum(p.ToArray()), 3);
        Assert.Equal(0.5f, p[0], 3);
        Assert.DoesNotContain(1, new List<float> { 1f, 0f, 1f }.WeightedShuffledIndicies());
        Assert.Equal(1, CustUtils.GetWeightedRandomIndex(new[] { 0f, 1f, 0f }));
        Assert.Equal(6f, CustUtils.ProductTo(new[] { 2f, 3f, 4f }, 1, null));
    }
}
