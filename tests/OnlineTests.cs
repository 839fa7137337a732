using System;
using Xunit;

public class OnlineSignalsTests {
    [Fact]
    public void ExactWantsAWholeLine() {
        Assert.True(OnlineSignals.Exact("Belohnung 40 $\nMISSION ERFÜLLT!", new[] { "mission erfullt" }));
        Assert.False(OnlineSignals.Exact("Die Mission erfüllt sich bald", new[] { "mission erfullt" }));
    }

    [Fact]
    public void ReadsFailureBeforeSuccessJoinedObjectivesAndMemberCounts() {
        string objective;
        Assert.Equal(OnlineCue.Failed, OnlineSignals.Read(new HudText { Banner = "MISSION ERFÜLLT", Result = "Mission fehlgeschlagen" }, out objective));
        Assert.Equal(OnlineCue.Objective, OnlineSignals.Read(new HudText { Objective = "Reite mit deinem Trupp\nzum Versteck" }, out objective));
        Assert.Equal("Reite mit deinem Trupp zum Versteck", objective);
        Assert.Equal(OnlineCue.Joined, OnlineSignals.Read(new HudText { Menu = "Trupp verlassen\nAktive Mitglieder 2/4" }, out objective));
        Assert.Equal(OnlineCue.None, OnlineSignals.Read(new HudText { Menu = "Trupp verlassen\nAktive Mitglieder 1/4" }, out objective));
        Assert.Equal(OnlineCue.Waypoint, OnlineSignals.Read(new HudText { Notice = "Wegpunkt gesetzt" }, out objective));
    }
}
