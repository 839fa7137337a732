/*
 * Walks the player through a yes/no tree about starting a bounty at a poster board, and tracks a
 * pinned bounty goal from HUD text. BoardHelp asks questions on pages 0 to 3 and then lands on one
 * of the instruction pages 5 to 9. On those pages a single button closes the dialog with OK and
 * reports the step the player confirmed. Bounty holds Step and Pinned: Observe moves Step forward
 * and unpins once a mission appears, while Tip and Caption present the current step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

sealed class BoardHelp : Form {
    readonly ControlsProfile controls;
    readonly Label question = new Label();
    readonly Label detail = new Label();
    readonly Button yes = new Button();
    readonly Button no = new Button();
    readonly Button back = new Button();
    /// <summary>
    /// Holds the pages left through Go, most recent on top. Back pops one and shows it without
    /// pushing, so there is no forward history.
    /// </summary>
    readonly Stack<int> history = new Stack<int>();
    int page;

    /// <summary>
    /// Set to Open when the dialog closes on page 5 and to Select on page 8. It stays null on pages
    /// 6, 7 and 9, and when the window is simply closed.
    /// </summary>
    public BountyStep? ConfirmedStep;
    public bool MissionStarted;

    public BoardHelp(ControlsProfile profile) {
        controls = profile;
        Text = "Feldbuch · Tafelhilfe";
        StartPosition = FormStartPosition.CenterScreen;
        Font = new Font("Segoe UI", 10f);
        ClientSize = new Size(510, 237);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        BackColor = Color.FromArgb(249, 246, 236);

        question.SetBounds(20, 18, 470, 53);
        question.Font = new Font("Georgia", 15f, FontStyle.Bold);
        detail.SetBounds(20, 80, 470, 74);
        yes.SetBounds(20, 174, 155, 36);
        no.SetBounds(185, 174, 155, 36);
        back.SetBounds(370, 174, 120, 36);
        Controls.AddRange(new Control[] { question, detail, yes, no, back });

        yes.Click += delegate { Answer(true); };
        no.Click += delegate { Answer(false); };
        back.Click += delegate { if (history.Count > 0) ShowPage(history.Pop()); };
        ShowPage(0);
    }

    /// <summary>
    /// Records the current page before switching, so ShowPage sees a non-empty stack and enables
    /// Back.
    /// </summary>
    void Go(int target) { history.Push(page); ShowPage(target); }

    /// <summary>
    /// Resets all button labels first, because page 2 renames the no button and pages 5 and above
    /// rename the yes button. Without the reset, those labels would stick when moving on or going
    /// back.
    /// </summary>
    void ShowPage(int p) {
        page = p;
        yes.Text = "Ja";
        no.Text = "Nein";
        no.Visible = p < 5;
        back.Text = "Zurück";
        back.Enabled = history.Count > 0;
        switch (p) {
        case 0:
            question.Text = "Siehst du bereits die Auswahl der Steckbriefe?";
            detail.Text = "In der Auswahl kannst du zwischen den Plakaten wechseln. Einzelne Plakate an der Wand siehst du auch schon vor dem Öffnen.";
            break;
        case 1:
            question.Text = "Steht unten rechts „Steckbrieftafel“?";
            detail.Text = "Schau auf die Spielanzeige, während deine Figur zu Fuß direkt vor den Plakaten steht.";
            break;
        case 2:
            question.Text = "Hast du die Kopfgeldjägerlizenz?";
            detail.Text = "Für eigene Kopfgeldaufträge in Red Dead Online brauchst du diese Rolle.";
            no.Text = "Nein / unsicher";
            break;
        case 3:
            question.Text = "Ist eine Kopfgeldmission schon gestartet?";
            detail.Text = "Achte auf ein neues Missionsziel am unteren Bildschirmrand.";
            break;
        case 5:
            question.Text = "Öffne das Tafelmenü.";
            // The key comes from the profile. With no stored change this reads „Halte R“; with E
            // stored for „Tafel öffnen“ it reads „Halte E“.
            detail.Text = "Halte " + controls.Key("Tafel öffnen", "R") + " bei der Anzeige „Steckbrieftafel“. Falls das Spiel eine andere Taste zeigt, verwende diese. Im Kompassmenü kannst du die Anzeige im Feldbuch anpassen.";
            break;
        case 6:
            question.Text = "Prüfe den Einstieg in Rhodes.";
            detail.Text = "Beim Sheriff von Rhodes beginnt die Einführung in die Kopfgeldjägerrolle. Dort kannst du die Lizenz erwerben. Kehre später für deinen ersten Auftrag zur Tafel zurück.";
            break;
        case 7:
            question.Text = "Tritt noch einmal an die Tafel.";
            detail.Text = "Steck die Waffe weg und nähere dich zu Fuß. Stelle dich mittig direkt vor die Plakate. Prüfe danach unten rechts, ob die Interaktion erscheint.";
            break;
        case 8:
            question.Text = "Bestätige deinen Steckbrief.";
            detail.Text = "Wähle das gewünschte Plakat und nutze die im Spiel eingeblendete Bestätigung. Bei einem erkannten Missionsziel beendet das Feldbuch die Begleitung.";
            break;
        case 9:
            question.Text = "Die Kopfgeldjagd läuft.";
            detail.Text = "Das angeheftete Ziel ist erledigt. Die Hilfe zur Tafel wird geschlossen.";
            break;
        }
        if (p >= 5) {
            yes.Text = "Zurück zum Spiel";
            no.Visible = false;
        }
    }

    /// <summary>
    /// The tree runs 0 → yes 3 / no 1, 1 → yes 5 / no 2, 2 → yes 7 / no 6, 3 → yes 9 / no 8. Any
    /// other page is an endpoint, so the answer is recorded and the dialog closes. Example: no, no,
    /// yes goes 0 → 1 → 2 → 7, and the button there closes with neither a step nor a mission.
    /// </summary>
    void Answer(bool positive) {
        if (page == 0) { Go(positive ? 3 : 1); return; }
        if (page == 1) { Go(positive ? 5 : 2); return; }
        if (page == 2) { Go(positive ? 7 : 6); return; }
        if (page == 3) { Go(positive ? 9 : 8); return; }
        if (page == 5) ConfirmedStep = BountyStep.Open;
        if (page == 8) ConfirmedStep = BountyStep.Select;
        // Assigned on every close, so any endpoint other than 9 reports false.
        MissionStarted = page == 9;
        DialogResult = DialogResult.OK;
    }
}

/// <summary>
/// The goal's steps in order; Bounty.Caption counts on the values 0 to 2.
/// </summary>
enum BountyStep { Find, Open, Select }

sealed class Bounty {
    static readonly Advice Find = new Advice("goal-find", 68, 0, "Zur Steckbrieftafel", "Suche das Tafelsymbol auf der Karte.", "Öffne die Karte und setze einen Wegpunkt an einer Steckbrieftafel. Geh vor Ort zu Fuß vor die Plakate.", "Karte öffnen", "M");
    static readonly Advice Open = new Advice("goal-open", 69, 0, "Tafel öffnen", "Halte die Taste neben „Steckbrieftafel“.", "Stell dich zu Fuß vor die Plakate und halte die unten rechts angezeigte Taste. Fehlt die Anzeige, öffne über das Kompassmenü die Tafelhilfe.", "Tafel öffnen", "R halten");
    internal static readonly Advice Select = new Advice("goal-select", 70, 0, "Steckbrief wählen", "Wähle ein Plakat und bestätige es.", "Markiere den gewünschten Steckbrief und bestätige die eingeblendete Auswahl. Bei erfolgreicher Annahme erscheint dein Missionsziel im Spiel.", "Steckbrief bestätigen", "HUD-Taste");

    public bool Pinned;
    public BountyStep Step;

    public Advice Tip { get { return Step == BountyStep.Select ? Select : Step == BountyStep.Open ? Open : Find; } }
    /// <summary>
    /// Depends on the enum order: Open is 1, so the caption ends in 2/3.
    /// </summary>
    public string Caption { get { return "Kopfgeldjagd starten  ·  " + ((int)Step + 1) + "/3"; } }

    /// <summary>
    /// Pinning overwrites any earlier step: true starts at Open, false starts at Find.
    /// </summary>
    public void Pin(bool atBoard) { Pinned = true; Step = atBoard ? BountyStep.Open : BountyStep.Find; }

    internal static bool MenuVisible(string action) {
        return Situation.Has(action, "select poster", "select bounty poster", "steckbrief auswahlen", "steckbrief annehmen", "accept bounty");
    }

    /// <summary>
    /// Returns true only on the first call that sees a mission, and that call also unpins. Later
    /// calls return false, with no change, until Pin is called again.
    /// </summary>
    public bool Observe(HudText hud) {
        if (!Pinned) return false;
        string actions = Situation.Norm(hud.Actions);
        string objective = Situation.Norm(hud.Objective);
        // Both patterns are anchored at the start of the normalised objective. „capture the bounty
        // target“ or „finde die zielperson“ match, but an objective that names the target further
        // in does not.
        bool mission = Regex.IsMatch(objective, @"^(capture|deliver|bring in|locate|find) (the )?bounty target(s)?\b|^(bringe?|liefere?|fange?|finde|suche|nimm|schnapp dir) (die |das |den )?(zielperson(en)?|kopfgeldziel(e)?)\b")
            || OnlineSignals.Exact(hud.Banner + "\n" + hud.Notice, new[] { "bounty mission started", "kopfgeldmission gestartet", "kopfgeldjagd gestartet" });
        if (mission) { Pinned = false; return true; }
        // Step follows what is visible now. Selection phrases give Select, and the board prompt
        // alone gives Open, even after Select. The scene name only lifts Find to Open.
        if (MenuVisible(actions)) Step = BountyStep.Select;
        else if (Situation.Has(actions, "steckbrieftafel", "kopfgeldtafel", "bounty board")) Step = BountyStep.Open;
        else if (Step == BountyStep.Find && hud.Scene == "bounty-board") Step = BountyStep.Open;
        return false;
    }
}
