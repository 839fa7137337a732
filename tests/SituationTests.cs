/*
 * Checks Norm and Has on sample phrases, and how Situation ranks and forgets facts over time while
 * keeping the last place. It also checks how the Bounty goal moves through its steps.
 */
using System;
using Xunit;

public class SituationTests {
    static readonly DateTime T0 = new DateTime(2026, 12, 1, 20, 0, 0);

    [Fact]
    public void NormAndHasMatchTheCallersPhrasesAsWholeWords() {
        // Umlauts lose their marks and the case is lowered.
        Assert.Equal("steckbrief auswahlen", Situation.Norm("Steckbrief auswählen"));
        Assert.Equal("trupp grunden privatsphare", Situation.Norm("  Trupp gründen / Privatsphäre "));
        // The apostrophe and comma become spaces and ß becomes ss.
        Assert.Equal("john s posse strasse", Situation.Norm("John's posse, Straße"));
        Assert.Equal("mission erfullt", Situation.Norm("MISSION ERFÜLLT!"));
        Assert.Equal("", Situation.Norm(null));
        Assert.True(Situation.Has("posse invitation sent", "posse invite", "posse invitation"));
        Assert.False(Situation.Has("posse invitation sent", "posse invite"));
        // A word's prefix does not match: temporar is not found in temporary.
        Assert.False(Situation.Has("temporary posse", "temporar"));
    }

    [Fact]
    public void CurrentIsTheHighestRankedFactStillSeen() {
        var live = new Situation();
        Assert.Same(Situation.Unknown, live.Current);
        // One reading at T0 gives wanted, board and a town.
        live.Read(new HudText { Law = "GESUCHT", Actions = "Steckbrieftafel  R", Banner = "Valentine" }, T0);
        Assert.Equal("wanted", live.Current.Id);
        Assert.True(live.Current.Rank >= 85);
        Assert.True(live.AtBoard);
        // State lists the labels in rank order, highest first.
        Assert.Equal("Gesucht · An der Steckbrieftafel", live.State);
        live.Read(new HudText { Actions = "Steckbrieftafel  R" }, T0.AddSeconds(6));
        // At 12 s the wanted fact from 0 s is 12 s old and dropped, while the board renewed at 6 s
        // stays.
        live.Refresh(T0.AddSeconds(12));
        Assert.Equal("board", live.Current.Id);
        Assert.Equal("Valentine", live.Location);
        // A town in the notice replaces the earlier place.
        live.Read(new HudText { Notice = "SAINT DENIS" }, T0.AddSeconds(13));
        Assert.Equal("Saint Denis", live.Location);
        // At 30 s every fact is older than 10 s, yet Location keeps the last town.
        live.Refresh(T0.AddSeconds(30));
        Assert.Same(Situation.Unknown, live.Current);
        Assert.False(live.AtBoard);
        Assert.Equal("Nichts Auffälliges", live.State);
        Assert.Equal("Saint Denis", live.Location);
    }

    [Fact]
    public void SelectionIsBountySelectAndLowHealthOutranksItButStaminaDoesNot() {
        var live = new Situation();
        live.Read(new HudText { Actions = "Steckbrief auswählen", Cores = LowCore.Stamina }, T0);
        // The open selection outranks low stamina.
        Assert.Same(Bounty.Select, live.Current);
        Assert.True(live.AtBoard);
        // A second reading at the same time adds health and dead eye; stamina is still held, but
        // health outranks them all.
        live.Read(new HudText { Cores = LowCore.Health | LowCore.Eye }, T0);
        Assert.Equal("health", live.Current.Id);
        Assert.True(live.Current.Rank >= 85);
    }

    [Fact]
    public void BountyGoalMovesFindOpenSelectAndUnpinsOnceOnMissionStart() {
        var goal = new Bounty();
        goal.Pin(false);
        // An unrelated prompt leaves the goal at Find.
        Assert.False(goal.Observe(new HudText { Actions = "Pferd rufen" }));
        Assert.Equal(BountyStep.Find, goal.Step);
        Assert.False(goal.Observe(new HudText { Actions = "Steckbrieftafel" }));
        // The board prompt moves the goal to its second of three steps.
        Assert.Equal("Kopfgeldjagd starten  ·  2/3", goal.Caption);
        Assert.False(goal.Observe(new HudText { Actions = "Steckbrieftafel\nSteckbrief auswählen" }));
        Assert.Equal(BountyStep.Select, goal.Step);
        // The poster scene does not move the goal back from Select.
        Assert.False(goal.Observe(new HudText { Scene = "bounty-board" }));
        Assert.Equal(BountyStep.Select, goal.Step);
        // A mission start notice returns true and unpins the goal; the same notice again returns
        // false.
        Assert.True(goal.Observe(new HudText { Notice = "Belohnung\nKopfgeldmission gestartet" }));
        Assert.False(goal.Pinned);
        Assert.False(goal.Observe(new HudText { Notice = "Kopfgeldmission gestartet" }));
        goal.Pin(false);
        // Pinned again, the goal is set to Open by the poster scene.
        Assert.False(goal.Observe(new HudText { Scene = "bounty-board" }));
        Assert.Equal(BountyStep.Open, goal.Step);
    }
}
