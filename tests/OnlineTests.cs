/*
 * Checks how OnlineSignals turns a HUD reading into one cue. It also checks how OnlineGuide walks
 * its steps from role choice to finish, including the delay before a screen cue counts and the
 * block that Back sets.
 */
using System;
using Xunit;

public class OnlineSignalsTests {
    [Fact]
    public void ExactWantsAWholeLine() {
        // Only the second line, normalised to mission erfullt, equals the phrase as a whole line.
        Assert.True(OnlineSignals.Exact("Belohnung 40 $\nMISSION ERFÜLLT!", new[] { "mission erfullt" }));
        // The same words inside a longer sentence do not count.
        Assert.False(OnlineSignals.Exact("Die Mission erfüllt sich bald", new[] { "mission erfullt" }));
    }

    [Fact]
    public void ReadsFailureBeforeSuccessJoinedObjectivesAndMemberCounts() {
        string objective;
        // Banner success and result failure in one reading give Failed.
        Assert.Equal(OnlineCue.Failed, OnlineSignals.Read(new HudText { Banner = "MISSION ERFÜLLT", Result = "Mission fehlgeschlagen" }, out objective));
        // Objective lines are joined with a single space.
        Assert.Equal(OnlineCue.Objective, OnlineSignals.Read(new HudText { Objective = "Reite mit deinem Trupp\nzum Versteck" }, out objective));
        Assert.Equal("Reite mit deinem Trupp zum Versteck", objective);
        // Two of four active members gives Joined; one of four gives None.
        Assert.Equal(OnlineCue.Joined, OnlineSignals.Read(new HudText { Menu = "Trupp verlassen\nAktive Mitglieder 2/4" }, out objective));
        Assert.Equal(OnlineCue.None, OnlineSignals.Read(new HudText { Menu = "Trupp verlassen\nAktive Mitglieder 1/4" }, out objective));
        Assert.Equal(OnlineCue.Waypoint, OnlineSignals.Read(new HudText { Notice = "Wegpunkt gesetzt" }, out objective));
    }
}

public class OnlineGuideTests {
    static readonly DateTime T0 = new DateTime(2026, 12, 1, 20, 0, 0);
    static readonly HudText FormMenu = new HudText { Menu = "Trupp gründen\nPrivatsphäre" };

    [Fact]
    public void StepsRunFromRoleChoiceToFinishedAndBackToTheChoice() {
        var guide = new OnlineGuide();
        Assert.True(guide.Choosing);
        // Role 2 opens on the step titled Ersten Auftrag finden.
        guide.ChooseRole(2);
        Assert.Equal("Ersten Auftrag finden", guide.Step.Title);
        guide.Helping = true;
        // With Helping set, Next from that step goes to index 0, and four more Next calls finish
        // the route.
        guide.Next();
        Assert.Equal(0, guide.Index);
        guide.Next(); guide.Next(); guide.Next(); guide.Next();
        Assert.True(guide.Finished);
        // A stored step past the end restores as finished.
        guide.Restore(2, 99);
        Assert.True(guide.Finished);
        guide.Restore(0, 0);
        // Back from the first step returns to the role choice.
        guide.Back();
        Assert.True(guide.Choosing);
    }

    [Fact]
    public void ScreenCuesWaitFor550MsUnlessNativeAndBackBlocksTheCueLeft() {
        var guide = new OnlineGuide();
        guide.ChooseRole(0);
        // The menu first seen at T0 counts only once it has lasted 550 ms: 400 ms is too soon, 600
        // ms is enough.
        Assert.False(guide.Observe(FormMenu, T0));
        Assert.False(guide.Observe(FormMenu, T0.AddMilliseconds(400)));
        Assert.True(guide.Observe(FormMenu, T0.AddMilliseconds(600)));
        Assert.Equal("Einen Trupp gründen", guide.Step.Title);
        Assert.Equal("Truppgründung", guide.Evidence);
        guide.Back();
        // After Back, the cue just left is ignored while it stays on screen, and the index stays
        // at 1.
        Assert.False(guide.Observe(FormMenu, T0.AddSeconds(2)));
        Assert.False(guide.Observe(FormMenu, T0.AddSeconds(3)));
        Assert.Equal(1, guide.Index);
        // Two readings without a cue lift the block.
        guide.Observe(new HudText(), T0.AddSeconds(4));
        guide.Observe(new HudText(), T0.AddSeconds(5));
        // Once the block lifts, the 550 ms wait starts again, so the cue counts one second later.
        Assert.False(guide.Observe(FormMenu, T0.AddSeconds(6)));
        Assert.True(guide.Observe(FormMenu, T0.AddSeconds(7)));
        // A native posse event counts at once and never moves back.
        Assert.True(guide.Observe(new HudText { Notice = "Anna ist deinem Trupp beigetreten" }, T0.AddSeconds(8)));
        Assert.Equal("Ersten Auftrag finden", guide.Step.Title);
        // The form menu after the native event moves no step back.
        Assert.False(guide.Observe(FormMenu, T0.AddSeconds(9)));
    }
}
