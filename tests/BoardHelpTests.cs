/*
 * Drives the bounty-board wizard by clicking its visible buttons by text. It checks which step or
 * mission start each end page reports, and how Back retraces the visited pages.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class BoardHelpTests {
    /// <summary>Clicks through the wizard by button text and returns it closed or open.</summary>
    static BoardHelp Answer(params string[] buttons) {
        // The profile is only passed to the constructor; these tests never load or save it.
        var help = new BoardHelp(new ControlsProfile("unused.xml"));
        // Showing the form matters: WinForms reports a child control as not Visible while its form
        // is hidden, and the search below picks only visible buttons.
        help.Show();
        foreach (string text in buttons) help.Controls.OfType<Button>().First(b => b.Visible && b.Text == text).PerformClick();
        return help;
    }
    /// <summary>
    /// The first Label among the form's controls is taken as the current question.
    /// </summary>
    static string Question(BoardHelp help) { return help.Controls.OfType<Label>().First().Text; }

    [Fact]
    public void EachEndPageReportsItsStepOrTheMissionStart() {
        using (BoardHelp open = Answer("Nein", "Ja", "Zurück zum Spiel")) { Assert.Equal(DialogResult.OK, open.DialogResult); Assert.Equal(BountyStep.Open, open.ConfirmedStep); Assert.False(open.MissionStarted); }
        using (BoardHelp select = Answer("Ja", "Nein", "Zurück zum Spiel")) { Assert.Equal(BountyStep.Select, select.ConfirmedStep); Assert.False(select.MissionStarted); }
        using (BoardHelp started = Answer("Ja", "Ja", "Zurück zum Spiel")) { Assert.Null(started.ConfirmedStep); Assert.True(started.MissionStarted); }
        // Three refusals lead to a page pointing to the start in Rhodes instead of an end result.
        using (BoardHelp licence = Answer("Nein", "Nein", "Nein / unsicher")) Assert.Equal("Prüfe den Einstieg in Rhodes.", Question(licence));
    }

    [Fact]
    public void BackWalksTheVisitedPagesToTheFirstAndThenIsDisabled() {
        using (BoardHelp help = Answer("Nein", "Nein", "Zurück")) {
            Assert.Equal("Steht unten rechts „Steckbrieftafel“?", Question(help));
            Assert.Equal("Nein", help.Controls.OfType<Button>().ElementAt(1).Text);
            // The last button is Back; clicking it once more reaches the first page, where it is
            // disabled.
            help.Controls.OfType<Button>().Last().PerformClick();
            Assert.Equal("Siehst du bereits die Auswahl der Steckbriefe?", Question(help));
            Assert.False(help.Controls.OfType<Button>().Last().Enabled);
        }
    }
}
