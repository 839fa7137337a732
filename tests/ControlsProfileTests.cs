/*
 * Round-trips the player's key profile through the key editor and through Save and Load in a fresh
 * temporary folder. It then checks how Key merges the saved keys into the default key texts.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class ControlsProfileTests {
    /// <summary>
    /// Each call gives a new folder, so tests never share a file; each test deletes its folder at
    /// the end.
    /// </summary>
    static string NewPath() { return Path.Combine(Path.GetTempPath(), "feldbuch-test-" + Guid.NewGuid().ToString("N"), "controls.xml"); }

    [Fact]
    public void KeyEditorSaveIsLoadedAgainAndEmptyOrDefaultCellsFallBack() {
        string path = NewPath();
        var profile = new ControlsProfile(path);
        using (var editor = new KeyEditor(profile)) {
            editor.Show();
            DataGridView grid = editor.Controls.OfType<DataGridView>().Single();
            foreach (DataGridViewRow row in grid.Rows) {
                string action = (string)row.Cells[0].Value;
                // Column 2 holds the player's key. Blank cells, and a key equal to the row's
                // default, are expected to stay out of the saved changes, and the spaces around K
                // are expected to be trimmed.
                row.Cells[2].Value = action == "Karte öffnen" ? " K " : action == "Pferd rufen" ? "H" : action == "Tafel öffnen" ? "E" : action == "Waffenrad öffnen" ? "Q" : "";
            }
            editor.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Speichern").PerformClick();
            Assert.Equal(DialogResult.OK, editor.DialogResult);
        }
        var loaded = new ControlsProfile(path);
        loaded.Load();
        // Only three of the four filled rows are stored: Pferd rufen with H is not.
        Assert.Equal(new[] { "Karte öffnen", "Tafel öffnen", "Waffenrad öffnen" }, loaded.Changes.Keys.OrderBy(k => k).ToArray());
        Assert.Equal("K", loaded.Key("Karte öffnen", "M"));
        Assert.Equal("H", loaded.Key("Pferd herbeipfeifen", "H"));
        // The fallback's suffix is put back on the player's key; composites follow their parts.
        Assert.Equal("E halten", loaded.Key("Tafel öffnen", "R halten"));
        // Both parts of the composite follow other actions: Tab is replaced by the Waffenrad key
        // Q, while R stays because its action has no saved key here.
        Assert.Equal("Q halten, 2× R", loaded.Key("Pferderad öffnen", "Tab halten, 2× R"));
        // The radar composite is built from the status key's default, Alt links, not from the
        // fallback text X alone.
        Assert.Equal("Alt links halten + X", loaded.Key("Radar vergrößern", "X"));
        Directory.Delete(Path.GetDirectoryName(path), true);
    }

    [Fact]
    public void SaveAndLoadKeepGoalAndRouteAndDropUnknownOrOverlongKeys() {
        string path = NewPath();
        var profile = new ControlsProfile(path) { Pinned = true, OnlineRoute = 1, OnlineStep = 3 };
        profile.Changes["Spielstatus zeigen"] = "Alt rechts";
        profile.Changes["Im Rad zu Objekten wechseln"] = "F";
        profile.Changes["Tanzen"] = "T";
        profile.Changes["Gehen"] = "Pfeiltasten und Shift";
        profile.Save();
        // Saving a second time over the existing file must still leave a loadable profile.
        profile.Save();
        var loaded = new ControlsProfile(path);
        loaded.Load();
        Assert.True(loaded.Pinned);
        Assert.Equal(1, loaded.OnlineRoute);
        Assert.Equal(3, loaded.OnlineStep);
        // Of the four saved keys only two come back: Tanzen is not a known action, and the Gehen
        // text is too long.
        Assert.Equal(2, loaded.Changes.Count);
        Assert.Equal("Alt rechts halten + X", loaded.Key("Radar vergrößern", "X"));
        // The Rad key F replaces R in the composite even with an empty fallback.
        Assert.Equal("Tab halten, 2× F", loaded.Key("Pferderad öffnen", ""));
        Assert.Equal("W A S D", loaded.Key("Gehen", "W A S D"));
        Directory.Delete(Path.GetDirectoryName(path), true);
    }
}
