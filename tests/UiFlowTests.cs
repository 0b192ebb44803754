/*
 * Each test starts from a fresh engine and fresh statics through TestEngine, builds its objects by
 * hand, and sets private fields with Scene.Set. The panel and popup tests check which screens or
 * popups show after switching, navigating back and pressing buttons. The spline tests check
 * lengths, points and jump flags against a straight track moved off the origin, and a segment's
 * length against a sampled curve.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiFlowTests : TestEngine
{
    [Fact]
    public void PanelsSwitchAndNavigateBack()
    {
        var root = new GameObject("panels");
        var panels = new Dictionary<PanelID, Panel>();
        foreach (var id in new[] { PanelID.MainMenu, PanelID.Store })
        {
            var go = new GameObject(id.ToString());
            go.transform.SetParent(root.transform);
            panels[id] = go.AddComponent<Panel>();
            panels[id].id = id;
        }
        panels[PanelID.Store].backPanel = panels[PanelID.MainMenu];
        // The panels, their ids and the Store's backPanel are all set before the manager is
        // attached; later lines reach the Store panel through PanelManager.PanelLookup.
        root.AddComponent<PanelManager>();

        PanelManager.Instance.SwitchToScreen(PanelID.MainMenu, PanelID.Store);
        Assert.False(PanelManager.Instance.IsScreenEnabled(PanelID.MainMenu));
        Assert.True(PanelManager.Instance.IsScreenEnabled(PanelID.Store));
        // The Store's backPanel is MainMenu, so going back from Store should show MainMenu again
        // and hide Store.
        PanelManager.PanelLookup[PanelID.Store].NavigateBack();
        Assert.True(PanelManager.Instance.IsScreenEnabled(PanelID.MainMenu));
        Assert.False(PanelManager.Instance.IsScreenEnabled(PanelID.Store));
    }

    [Fact]
    public void PopupsShowOneAtATimeAndRunTheirButtons()
    {
        var root = new GameObject("popup");
        var window = new GameObject("window");
        window.transform.SetParent(root.transform);
        var container = window.AddComponent<PopupWindowContainer>();
        container.id = PopupWindowContainer.PopupIDs.Default;
        // The container's "title" field gets the Text that the asserts below read.
        Scene.Set(container, "title", window.AddComponent<Text>());
        var popup = root.AddComponent<PopupWindowUI>();

        var said = new List<string>();
        popup.PopupOrQueue(new PopupMessageBase.PopupInfo("one", null, "first", "OK", PopupWindowContainer.PopupIDs.SingleOption, () => said.Add("yes 1"), () => said.Add("no 1")));
        // The first popup is still showing, so this one waits its turn.
        popup.PopupOrQueue(new PopupMessageBase.PopupInfo("two", null, "second", "OK", PopupWindowContainer.PopupIDs.SingleOption, () => said.Add("yes 2"), () => said.Add("no 2")));
        Assert.True(popup.IsShowing());
        Assert.Equal("one", window.GetComponent<Text>().text);

        // This runs the first popup's positive action ("yes 1") and brings up the queued second
        // one.
        popup.PositiveButton();
        Assert.Equal("two", window.GetComponent<Text>().text);
        // Cancelling the second records "no 2"; with nothing left queued, the popup hides and its
        // root goes inactive.
        popup.CancelCallback();
        Assert.Equal(new[] { "yes 1", "no 2" }, said);
        Assert.False(popup.IsShowing());
        Assert.False(root.activeSelf);
    }
}

public class BezierSplineTests : TestEngine
{
    [Fact]
    public void DistancesFollowTheCurveInTheTracksSpace()
    {
        var track = new GameObject("track");
        track.transform.position = new Vector3(10, 0, 0);
        var spline = track.AddComponent<BezierSpline>();
        // Seven points make two cubic segments on a straight line from z 0 to z 60, so the total
        // length is 60, and the track's x of 10 moves every point to x 10.
        Scene.Set(spline, "points", new[] { Vector3.zero, new Vector3(0, 0, 10), new Vector3(0, 0, 20), new Vector3(0, 0, 30), new Vector3(0, 0, 40), new Vector3(0, 0, 50), new Vector3(0, 0, 60) });
        // Only distances from 40 to 45 report a jump, so 42 does and 30 does not.
        Scene.Set(spline, "jumps", new[] { new BezierSpline.Jump { start = 40, end = 45 } });

        Assert.Equal(60f, spline.TotalLength, 1);
        Assert.Equal(new Vector3(10, 0, 60), spline.GetPoint(1));
        Assert.Equal(25f, spline.GetPointDistance(25).z, 1);
        Assert.Equal(10f, spline.GetPointDistance(25).x, 3);
        spline.GetPointDistance(30, out bool jump);
        Assert.False(jump);
        spline.GetPointDistance(42, out jump);
        Assert.True(jump);
    }

    [Fact]
    public void ASegmentsLengthRunsToItsEndPoint()
    {
        // Evenly spaced points on a line give a straight segment of length 30.
        Assert.Equal(30f, Bezier.GetLength(Vector3.zero, new Vector3(0, 0, 10), new Vector3(0, 0, 20), new Vector3(0, 0, 30)), 3);

        // A quarter turn of radius 10 measures as its sampled curve does, about 15.7.
        Vector3 p0 = Vector3.zero, p1 = new Vector3(0, 0, 5.52f), p2 = new Vector3(4.48f, 0, 10), p3 = new Vector3(10, 0, 10);
        // The 1000 chords add up to nearly the arc length, and GetLength must land within 1% of
        // that sum.
        float sampled = 0;
        for (int i = 1; i <= 1000; i++)
            sampled += (Bezier.GetPoint(p0, p1, p2, p3, i / 1000f) - Bezier.GetPoint(p0, p1, p2, p3, (i - 1) / 1000f)).magnitude;
        Assert.InRange(Bezier.GetLength(p0, p1, p2, p3), sampled * 0.99f, sampled * 1.01f);
    }
}
