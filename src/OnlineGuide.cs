/*
 * Guides a player through one of three ordered online setup routes and moves the current step on
 * from readings of on-screen text. OnlineSignals.Read turns one HudText reading into a single
 * OnlineCue by fixed priority. OnlineGuide.Observe debounces those cues, maps each to a step of
 * the chosen route and moves Index forward, or back after a failed mission. Back blocks the last
 * seen cue so that stepping back is not undone at once. Poster.Visible separately matches two
 * sampled image templates against a bitmap's green channel at several scales.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

/// <summary>What OnlineSignals.Read recognised in one reading of the game view.</summary>
enum OnlineCue { None, FreeMenu, SessionJoined, Form, Manage, Invitation, Joined, Waypoint, Offer, Objective, Passed, Failed }

/// <summary>Ordered online setup. Structured campaign events outrank visible text.</summary>
sealed class OnlineGuide {
    /// <summary>
    /// PlayerMenu is the one action name looked up for every step keyed "L"; Map is the Action of
    /// the four map steps.
    /// </summary>
    const string PlayerMenu = "Protokoll oder Spielermenü", Map = "Karte öffnen";

    /// <summary>
    /// Steps are shared instances: Free and Session open both party routes, Choose and Start also
    /// form the direct route, and Play ends all three, so Observe finds them per route with
    /// Array.IndexOf.
    /// </summary>
    static readonly OnlineStep Free = new OnlineStep("In Free Roam starten",
        "Wähle im Online-Menü „Free Roam“. Sobald du frei reiten kannst, öffne kurz das Spielermenü. Daran erkennt der Guide, dass du bereit bist.",
        "Ich kann frei durch die Welt reiten.",
        "Landest du im Storymodus, öffne das Pausemenü und wechsle zu Online. Ist eine Einführung aktiv, spiele sie bis zur freien Erkundung.",
        "Spielermenü", "L");
    static readonly OnlineStep Session = new OnlineStep("Euch im Spiel finden",
        "Schau im Spielermenü unter „Spieler“ nach deinem Freund. Fehlt er, lade ihn in die Sitzung ein. Seid ihr schon zusammen, öffne „Trupp“ zum Gründen oder „Einladungen“ zum Beitreten.",
        "Wir sehen beide Namen in derselben Sitzung.",
        "Prüft, ob ihr beide auf dem PC in Free Roam seid. Einer kann beim Namen des anderen „Sitzung beitreten“ wählen, wenn das Spiel diese Option anbietet.",
        "Spielermenü", "L");
    static readonly OnlineStep Form = new OnlineStep("Einen Trupp gründen",
        "Wähle im Spielermenü „Trupp“ und dann die angezeigte Aktion zum Gründen. Für euren ersten Abend reicht der temporäre Trupp. Einer von euch übernimmt die Führung.",
        "Mein Trupp ist geöffnet.",
        "Ist die Option ausgegraut, beende zuerst eine laufende Aktivität und prüfe im Truppmenü, ob du bereits Mitglied eines anderen Trupps bist.",
        "Spielermenü", "L");
    static readonly OnlineStep Invite = new OnlineStep("Deinen Freund einladen",
        "Öffne deinen Trupp und wähle die Einladung zum Trupp. Wähle den Namen deines Mitspielers. Er nimmt die Truppeinladung bei sich unter „Einladungen“ an.",
        "Beide Namen stehen in der Mitgliederliste.",
        "Eine Sitzungseinladung bringt euch in dieselbe Welt. Für gemeinsame Aufträge schickt der Anführer zusätzlich eine Einladung in seinen Trupp.",
        "Trupp im Spielermenü", "L");
    static readonly OnlineStep Accept = new OnlineStep("Einladung annehmen",
        "Bitte den Anführer um eine Truppeinladung. Öffne im Spielermenü „Einladungen“ und nimm seine Truppeinladung an. Sieh dann im Trupp nach den Mitgliedern.",
        "Ich sehe uns beide im selben Trupp.",
        "Siehst du ihn unter „Spieler“, aber keine Truppeinladung? Der Anführer kann in seinem Trupp deinen Namen auswählen und die Einladung erneut senden.",
        "Spielermenü", "L");
    static readonly OnlineStep Choose = new OnlineStep("Ersten Auftrag finden",
        "Öffne die Karte. Suche eine orange Markierung für eine fremde Person und lies ihren Namen im Kartenindex. Setze dort deinen Wegpunkt. Im Trupp übernimmt das der Anführer.",
        "Der Wegpunkt ist gesetzt.",
        "Öffne den Index der Karte und suche nach fremden Personen oder Free-Roam-Missionen. Die Steckbrieftafel gehört zur Kopfgeldjägerrolle. Für diesen Einstieg wählst du eine Person.",
        Map, "M");
    static readonly OnlineStep Start = new OnlineStep("Den Auftrag annehmen",
        "Reite zur markierten Person und sprich sie mit der eingeblendeten Interaktion an. Wähle einen angebotenen Auftrag. Im Trupp spricht der Anführer für die Gruppe.",
        "Ein Missionsziel steht im Spielbild.",
        "Siehst du keine Aktion, geh zu Fuß näher an die Person und stecke deine Waffe weg. Prüft im Trupp, wer führt. Ist die Person gerade nicht verfügbar, wählt eine andere auf der Karte.",
        Map, "M");
    static readonly OnlineStep Follow = new OnlineStep("Zum Anführer reiten",
        "Bitte den Anführer, auf seiner Karte einen Wegpunkt bei einer fremden Person zu setzen. Sein Wegpunkt ist für den ganzen Trupp sichtbar. Reite mit ihm dorthin.",
        "Wir stehen beim Auftraggeber.",
        "Kein gemeinsamer Wegpunkt? Prüft zuerst eure Truppmitglieder. Der Anführer setzt den Wegpunkt auf seiner Karte. Öffne anschließend deine Karte und suche seine Markierung.",
        Map, "M");
    static readonly OnlineStep JoinMission = new OnlineStep("Gemeinsam loslegen",
        "Der Anführer spricht die fremde Person an und nimmt den Auftrag an. Warte beim Trupp, bis dein eigenes Spiel das Missionsziel anzeigt.",
        "Ich sehe das gemeinsame Missionsziel.",
        "Frage den Anführer, ob er den Auftrag bereits bestätigt hat. Zeigt nur sein Spiel ein Ziel, prüft die Mitgliederliste, bevor ihr den nächsten Auftrag annehmt.",
        "Spielermenü", "L");
    static readonly OnlineStep Play = new OnlineStep("Dem Missionsziel folgen",
        "Lies den Auftragstext am unteren Bildrand und suche die passende Markierung auf der Karte. Geht zum Ziel und achtet darauf, wie sich der Auftragstext nach jedem Teilschritt ändert.",
        "Das Spiel meldet den Missionsabschluss.",
        "Kein klares Ziel? Öffne die Karte und lies die Markierung im Index. Im Trupp könnt ihr euch am Wegpunkt des Anführers sammeln und den nächsten Auftragstext zusammen lesen.",
        Map, "M");

    /// <summary>
    /// By Route: 0 leads the posse (7 steps), 1 joins a friend (6 steps), 2 goes straight to a
    /// mission (3 steps); Names and Role follow this order.
    /// </summary>
    static readonly OnlineStep[][] Routes = new OnlineStep[][] {
        new OnlineStep[] { Free, Session, Form, Invite, Choose, Start, Play },
        new OnlineStep[] { Free, Session, Accept, Follow, JoinMission, Play },
        new OnlineStep[] { Choose, Start, Play }
    };
    public static readonly string[] Names = new string[] { "Ich gründe den Trupp", "Ich trete meinem Freund bei", "Direkt zum ersten Auftrag" };
    /// <summary>
    /// Route is -1 while the role is still being chosen; Index runs from 0 to Count, and Count
    /// itself means the route is finished.
    /// </summary>
    public int Route = -1, Index;
    /// <summary>
    /// While Helping is set, Next and Back only close help and Observe ignores every reading.
    /// </summary>
    public bool Helping;
    public string Evidence { get; private set; }
    public string ObjectiveText { get; private set; }
    /// <summary>
    /// candidate is the cue being timed for stability, latest the most recent non-empty cue,
    /// blocked a cue that Back told Observe to ignore.
    /// </summary>
    OnlineCue candidate, blocked, latest;
    DateTime firstSeen, lastSeen, objectiveSeen;
    /// <summary>
    /// misses counts empty readings in a row; two of them clear blocked and latest.
    /// </summary>
    int misses;

    public bool Choosing { get { return Route < 0; } }
    public int Count { get { return Choosing ? 0 : Routes[Route].Length; } }
    public bool Finished { get { return !Choosing && Index == Count; } }
    /// <summary>
    /// Step needs a chosen route and Index below Count, which Observe checks before using it.
    /// </summary>
    public OnlineStep Step { get { return Routes[Route][Index]; } }
    public string Role { get { return new string[] { "Trupp anführen", "Trupp beitreten", "Free-Roam-Auftrag" }[Route]; } }

    /// <summary>
    /// Both inputs are clamped: Restore(1, 9) gives Index 6 on the six-step join route, which is
    /// Finished, and Restore(-1, 3) gives Index 0 because Count is 0 while choosing.
    /// </summary>
    public void Restore(int route, int index) {
        Route = route >= 0 && route < Routes.Length ? route : -1;
        Index = Math.Max(0, Math.Min(index, Count));
        Helping = false;
        ResetSamples();
    }
    public void ChooseRole(int route) { Restore(route, 0); }
    /// <summary>
    /// Next closes help if it is open; otherwise it advances one step, stops at Count and clears
    /// sampling so the new step is debounced afresh.
    /// </summary>
    public void Next() { if (!Choosing) { if (Helping) Helping = false; else { Index = Math.Min(Count, Index + 1); ResetSamples(); } } }
    public void Back() {
        if (Helping) { Helping = false; return; }
        // latest is saved first because ResetSamples below clears it.
        OnlineCue lastCue = latest;
        if (Index == 0) Restore(-1, 0);
        else Index--;
        ResetSamples();
        // Without this block, a cue still on screen would push Observe straight forward again; it
        // holds until a different cue or two empty readings arrive.
        blocked = lastCue;
    }
    /// <summary>
    /// Restore, Next and Back all call this, so every step change made outside Observe starts with
    /// no debounce state, no block and no shown texts.
    /// </summary>
    public void ResetSamples() { blocked = candidate = latest = OnlineCue.None; misses = 0; Evidence = ObjectiveText = ""; }

    /// <summary>Removes an objective once its native notification has expired.</summary>
    public void Expire(DateTime now) { if ((now - objectiveSeen).TotalSeconds > 10) ObjectiveText = ""; }

    /// <summary>
    /// Returns -1 when the step is not in the current route, e.g. Session on route 2, and Observe
    /// then drops the cue.
    /// </summary>
    int Position(OnlineStep step) { return Array.IndexOf(Routes[Route], step); }

    /// <summary>Debounced observation. Helper guidance is never judged by the leader state.</summary>
    public bool Observe(HudText hud, DateTime now) {
        // The Finished check also keeps Step in range for the switch below.
        if (Choosing || Helping || Finished) return false;
        Expire(now);
        string objective;
        OnlineCue cue = OnlineSignals.Read(hud, out objective);
        // An empty reading ends the stability run at once, but a block survives a single miss, so
        // one dropped frame does not release a suppressed cue.
        if (cue == OnlineCue.None) {
            candidate = OnlineCue.None;
            if (++misses >= 2) blocked = latest = OnlineCue.None;
            return false;
        }
        misses = 0;
        latest = cue;
        // A blocked cue stays ignored while it keeps appearing; any other cue lifts the block.
        if (blocked == cue) return false;
        blocked = OnlineCue.None;
        // The timer restarts on any change of cue, including after an empty reading, which set
        // candidate to None, and after more than 6 seconds without a sighting.
        if (candidate != cue || (now - lastSeen).TotalSeconds > 6) { candidate = cue; firstSeen = now; }
        lastSeen = now;
        int mentioned; string source;
        // Each cue maps to the step it shows has been reached, chosen by route where one event
        // means different progress: Manage points to Invite on route 0 and to Follow on route 1.
        switch (cue) {
            case OnlineCue.FreeMenu: mentioned = Position(Session); source = "Free Roam"; break;
            case OnlineCue.SessionJoined: mentioned = Position(Route == 0 ? Form : Accept); source = "Sitzungsbeitritt"; break;
            case OnlineCue.Form: mentioned = Position(Form); source = "Truppgründung"; break;
            case OnlineCue.Manage: mentioned = Position(Route == 0 ? Invite : Follow); source = "Truppverwaltung"; break;
            case OnlineCue.Invitation: mentioned = Position(Accept); source = "Truppeinladung"; break;
            case OnlineCue.Joined: mentioned = Position(Route == 1 ? Follow : Choose); source = "Truppbeitritt"; break;
            // A waypoint counts only at Choose, so a waypoint left from earlier cannot skip ahead.
            case OnlineCue.Waypoint: if (Step != Choose) return false; mentioned = Position(Start); source = "Wegpunkt gesetzt"; break;
            case OnlineCue.Offer: mentioned = Position(Route == 1 ? JoinMission : Start); source = "Missionsangebot"; break;
            case OnlineCue.Objective: mentioned = Position(Play); source = "Missionsziel"; break;
            // Passed maps to Count and so finishes the route; Failed, like Passed only valid at
            // Play, returns to Follow or Choose to pick a new mission.
            case OnlineCue.Passed: if (Step != Play) return false; mentioned = Count; source = "Missionsabschluss"; break;
            case OnlineCue.Failed: if (Step != Play) return false; mentioned = Position(Route == 1 ? Follow : Choose); source = "Mission fehlgeschlagen"; break;
            default: return false;
        }
        // && binds tighter than ||: cues outside the route, or behind the current step, are
        // dropped, except Failed; e.g. on route 0 at Play (index 6), Failed gives Choose (index 4)
        // and is kept.
        if (mentioned < 0 || mentioned < Index && cue != OnlineCue.Failed) return false;
        // Native events count at once; other readings need a 550-ms stable reading.
        bool authoritative = cue == OnlineCue.Joined || cue == OnlineCue.Invitation || cue == OnlineCue.SessionJoined || cue == OnlineCue.Passed || cue == OnlineCue.Failed;
        // Worked timing: Manage first seen at 0 ms is rejected at 300 ms and accepted from 550 ms
        // on, provided every reading in between also gave Manage.
        if (!authoritative && (now - firstSeen).TotalMilliseconds < 550) return false;
        // Evidence and the objective text update even when the step stays the same.
        Evidence = source;
        if (cue == OnlineCue.Objective) { ObjectiveText = objective; objectiveSeen = now; }
        // Observe returns true only when Index actually moves.
        if (mentioned == Index) return false;
        Index = mentioned; if (cue != OnlineCue.Objective) ObjectiveText = "";
        return true;
    }

    /// <summary>
    /// Steps keyed "L" all look up PlayerMenu rather than their own Action, so the player-menu
    /// steps share one entry; the step's key letter goes along as the second argument.
    /// </summary>
    public string ActiveKey(ControlsProfile p) { OnlineStep s = Step; return p.Key(s.Key == "L" ? PlayerMenu : s.Action, s.Key); }
}

static partial class OnlineSignals {
    /// <summary>
    /// Matches from the start of a line: an English or German verb, then optionally up to 70
    /// characters ending in a space, then an object or place word. E.g. "ride to the wagon" matches
    /// with "to the " in the gap, but "the wagon" fails because no verb opens it; without
    /// IgnoreCase, only these lower-case forms match.
    /// </summary>
    static readonly Regex Objective = new Regex(@"^(?:(?:go|ride|travel|head|return|take|bring|deliver|escort|drive|steal|recover|retrieve|protect|defend|search|find|rescue|capture|destroy|eliminate|pick up|collect|intercept|get|wait|follow|hunt|kill) (?:.{0,70} )?(?:wagon|caravan|coach|stagecoach|mail|mailbag|package|bag|goods|supplies|hideout|camp|area|location|destination|drop off|dropoff|contact|outlaws?|bandits?|targets?|hostages?|prisoners?|buyers?|recipient|horse|boat|train|convoy|valentine|rhodes|blackwater|saint denis|strawberry|annesburg|armadillo|tumbleweed)|(?:geh|gehe|begib dich|reite|fahr|fahre|kehr|kehre|bring|bringe|liefere|beschutze|verteidige|begleite|finde|suche|durchsuche|rette|befreie|hole|hol|stiehl|zerstore|sammle|sammele|folge|erreiche|fange|nimm|uberfalle|eliminiere) (?:.{0,70} )?(?:wagen|kutsche|postkutsche|post|posttasche|tasche|paket|waren|vorrate|versteck|lager|gebiet|zielort|abgabeort|empfanger|kaufer|banditen|gesetzlosen|zielperson|geisel|geiseln|gefangenen|pferd|boot|zug|konvoi|valentine|rhodes|blackwater|saint denis|strawberry|annesburg|armadillo|tumbleweed))\b",
        RegexOptions.CultureInvariant);
    static bool Has(string text, params string[] words) { return Situation.Has(text, words); }

    /// <summary>Reads only objective/native notification evidence for the online route.</summary>
    public static OnlineCue Read(HudText h, out string instruction) {
        instruction = "";
        // Menu, actions and notice plus banner are normalised once; the outcome text stays raw
        // because Exact normalises each of its lines.
        string menu = Situation.Norm(h.Menu), actions = Situation.Norm(h.Actions), text = Situation.Norm(h.Notice + " " + h.Banner);
        // Newlines keep banner, result and notice on separate lines for Exact.
        string outcome = h.Banner + "\n" + h.Result + "\n" + h.Notice;
        // The first hit wins, in this order: outcomes, objectives, offer, posse events, posse
        // menus, session join, waypoint, free-roam menu. Failure is tested before success.
        if (Exact(outcome, new[] { "mission failed", "mission gescheitert", "mission fehlgeschlagen", "auftrag fehlgeschlagen" })) return OnlineCue.Failed;
        if (Exact(outcome, new[] { "mission passed", "mission complete", "mission completed", "mission erfolgreich", "mission abgeschlossen", "mission bestanden",
            "mission erfullt", "auftrag abgeschlossen", "auftrag erfullt" })) return OnlineCue.Passed;

        string[] rows = h.Objective.Split('\n').Select(r => r.Trim()).Where(r => r.Length > 0).ToArray();
        for (int i = 0; i < rows.Length; i++) {
            string value = rows[i];
            // A line that fails alone is joined with the next, so an objective wrapped over two
            // lines still matches, e.g. "ride to" plus "the wagon".
            if (!Objective.IsMatch(Situation.Norm(value)) && i + 1 < rows.Length) value += " " + rows[i + 1];
            // A joined or single line over 130 characters is rejected; the text returned is the
            // raw, unnormalised one.
            if (value.Length > 130 || !Objective.IsMatch(Situation.Norm(value))) continue;
            instruction = value;
            return OnlineCue.Objective;
        }
        if (Has(actions, "accept mission", "accept job", "auftrag annehmen", "mission annehmen", "mission auswahlen", "select mission", "accept stranger mission")) return OnlineCue.Offer;

        if (Has(text, "joined your posse", "has joined the posse", "you have joined the posse", "you joined the posse", "you joined a posse", "you have joined a posse",
                "ist deinem trupp beigetreten", "ist eurem trupp beigetreten", "ist dem trupp beigetreten")
            || Regex.IsMatch(text, @"\b(?:du bist (?:dem |einem ).{0,40}trupp|du bist (?:dem|einem) trupp(?: von .{1,36})?) beigetreten\b|\byou (?:have )?joined .{1,36} s posse\b")) return OnlineCue.Joined;
        // Also Joined when an open posse menu shows 2 to 7 members out of 4 or 7: "Members (2/7"
        // matches, "Members 1/7" does not. This regex reads the raw menu case-insensitively.
        if (Has(menu, "abandon posse", "stand down", "leave posse", "trupp verlassen", "trupp auflosen", "invite to posse", "zum trupp einladen")
            && Regex.IsMatch(h.Menu, @"\b(?:active members|aktive mitglieder|posse members|truppmitglieder|members|mitglieder)\s*[:(]?\s*[2-7]\s*/\s*[47]\b", RegexOptions.IgnoreCase)) return OnlineCue.Joined;
        // An invitation is a notice naming a posse, or an invitation entry in the menu next to an
        // accept option.
        if ((Has(text, "invited you to join", "du wurdest eingeladen", "hat dich eingeladen") && Has(text, "posse", "trupp"))
            || (Has(menu, "posse invite", "posse invitation", "truppeinladung", "einladung zum trupp") && Has(actions + " " + menu, "accept", "annehmen")))
            return OnlineCue.Invitation;
        // Manage needs an invite option next to a member, settings or leave entry. Form needs a
        // form option next to posse settings. Both are tested after Joined, whose menu test uses
        // the same leave and invite words.
        if (Has(menu, "invite to posse", "in den trupp einladen", "zum trupp einladen", "in trupp einladen", "truppeinladung senden")
            && Has(menu, "members", "mitglieder", "settings", "einstellungen", "abandon posse", "trupp verlassen")) return OnlineCue.Manage;
        if (Has(menu, "form posse", "form a posse", "trupp grunden", "trupp bilden")
            && Has(menu, "privacy", "friendly fire", "temporary", "privatsphare", "privatsphare einstellungen", "temporar", "beschuss durch verbundete")) return OnlineCue.Form;

        // A session join is tested after every posse cue, so posse progress takes precedence.
        if (Has(text, "joined your session", "ist deiner sitzung beigetreten")) return OnlineCue.SessionJoined;
        // A waypoint counts as set when a remove prompt is showing or a notice line reads exactly
        // as set.
        if (Has(actions, "remove waypoint", "clear waypoint", "wegpunkt entfernen", "wegpunkt loschen") || Exact(h.Notice, new[] { "waypoint set", "wegpunkt gesetzt" })) return OnlineCue.Waypoint;
        // && binds tighter than ||, so either a free-roam title or an online-options title
        // qualifies, each with a players entry and a camp, stables or posse entry.
        if ((Has(menu, "free roam", "freier modus", "freies spiel", "freie spielwelt")
            && Has(menu, "players", "spieler") && Has(menu, "camp", "lager", "stables", "stalle", "trupp", "posse", "einladungen"))
            || Has(menu, "online options", "online optionen")
            && Has(menu, "players", "spieler")
            && Has(menu, "camp", "lager", "stables", "stalle", "trupp", "posse", "einladungen")) return OnlineCue.FreeMenu;
        // The bounty-board scene is the lowest-priority way to reach FreeMenu.
        if (h.Scene == "bounty-board") return OnlineCue.FreeMenu;
        return OnlineCue.None;
    }
}

static partial class OnlineSignals {
    /// <summary>
    /// True when one line of the text, normalised, is one of the phrases: banners and notices
    /// stand alone on their line, so running text that merely mentions them does not count.
    /// </summary>
    public static bool Exact(string text, string[] phrases) { return text.Split('\n').Select(Situation.Norm).Any(line => phrases.Contains(line)); }
}

/// <summary>
/// Detects a bounty poster by matching two templates, loaded from embedded resources, at sampled
/// points of the green channel; Top is searched over the whole strip, Bottom only near where Top
/// predicts it.
/// </summary>
static class Poster {
    static readonly Print Top = new Print("reward.png"), Bottom = new Print("posterline.png");
    /// <summary>
    /// Reduces an image to 96 samples on a 16 by 6 grid of cell centres, stored zero-mean and of
    /// unit length so that Matches needs only sums.
    /// </summary>
    sealed class Print {
        public readonly int Width, Height;
        public readonly double[] Pattern;
        public Print(string resource) {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
            using (Bitmap image = new Bitmap(stream)) {
                Width = image.Width; Height = image.Height; Pattern = new double[96]; double mean = 0, sum = 0;
                for (int i = 0; i < 96; i++) {
                    // E.g. for a 64×48 image, sample 17 sits at column (int)(1.5×64/16) = 6, row
                    // (int)(1.5×48/6) = 12.
                    Color c = image.GetPixel((int)((i % 16 + .5) * Width / 16), (int)((i / 16 + .5) * Height / 6));
                    mean += Pattern[i] = c.G;
                }
                mean /= 96;
                for (int i = 0; i < 96; i++) { Pattern[i] -= mean; sum += Pattern[i] * Pattern[i]; }
                for (int i = 0; i < 96; i++) Pattern[i] /= Math.Sqrt(sum);
            }
        }
        /// <summary>
        /// Places the same grid points into a flat row-major buffer at the given scale; with Width
        /// 64, Height 48, scale 1 and stride 1000, sample 0 lies at 4×1000 + 2 = 4002.
        /// </summary>
        public int[] Offsets(int stride, double scale) {
            int[] values = new int[96];
            for (int i = 0; i < 96; i++)
                values[i] = (int)((i / 16 + .5) * Height * scale / 6) * stride + (int)((i % 16 + .5) * Width * scale / 16);
            return values;
        }
        /// <summary>
        /// Pearson correlation without a square root: since Pattern sums to zero, the weighted sum
        /// is the covariance term, energy is the sum of squared deviations, and corr/√energy &gt;
        /// threshold is squared, so corr &gt; 0 is checked separately.
        /// </summary>
        public bool Matches(byte[] pic, int pos, int[] offsets, double threshold) {
            double correlation = 0, sum = 0, squares = 0;
            for (int i = 0; i < offsets.Length; i++) {
                int value = pic[pos + offsets[i]];
                sum += value;
                squares += value * value;
                correlation += value * Pattern[i];
            }
            double energy = squares - sum * sum / offsets.Length;
            // energy > 700 rejects flat patches, about a standard deviation below 2.7 over the 96
            // samples.
            return energy > 700 && correlation > 0 && correlation * correlation > threshold * threshold * energy;
        }
    }

    /// <summary>Finds the complete top-left and bottom-arc 16×6 bounty features under text occlusion and UI scale.</summary>
    public static bool Visible(Bitmap strip, int gameHeight) {
        int width = strip.Width, height = strip.Height;
        // Format32bppArgb stores bytes as blue, green, red, alpha, so byte 4x+1 is green; finally
        // unlocks the bits even if copying throws.
        BitmapData data = strip.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        byte[] pic = new byte[width * height];
        try {
            byte[] row = new byte[width * 4];
            for (int y = 0; y < height; y++) {
                // Copying row by row through Stride leaves row padding out; pic is packed with
                // stride equal to width.
                Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), row, 0, row.Length);
                for (int x = 0; x < width; x++) pic[y * width + x] = row[4 * x + 1];
            }
        } finally { strip.UnlockBits(data); }
        // Scales run nearest to 1 first, and the first pair found at any scale returns true.
        foreach (double scale in new[] { 1d, .82d, 1.22d, .67d, 1.48d, 1.82d }) {
            // Templates are sized against a 1440-pixel-high view: a 1080 view at scale 1 gives
            // poster 0.75, and step 1.4 × 0.75 = 1.05 truncates to 1 pixel.
            double poster = gameHeight / 1440d * scale, step = Math.Max(1, 1.4 * poster);
            int[] top = Top.Offsets(width, poster), bottom = Bottom.Offsets(width, poster);
            int yLimit = height - (int)Math.Ceiling(151 * poster) - 2, xLimit = width - (int)Math.Ceiling(123 * poster) - 2;
            for (int y = 0; y < yLimit; y += (int)step)
            for (int x = (int)Math.Ceiling(37 * poster); x < xLimit; x += (int)step) {
                int position = y * width + x;
                // A dark top-left pixel under 40 rejects the spot before the costlier correlation.
                if (pic[position] < 40 || !Top.Matches(pic, position, top, .72)) continue;
                // At poster 0.75, a top hit at (200, 100) expects the bottom feature at (181,
                // 187).
                int bottomX = x - (int)(26 * poster), bottomY = y + (int)(116 * poster);
                // A 7 by 7 neighbourhood of scan steps around that point absorbs placement error,
                // with a lower 0.60 threshold.
                for (int dy = -3; dy <= 3; dy++)
                for (int dx = -3; dx <= 3; dx++) {
                    int left = bottomX + dx * (int)step, upper = bottomY + dy * (int)step;
                    // Candidates whose scaled template box would reach the strip's edge are
                    // skipped, keeping every offset inside pic.
                    if (left < 0 || upper < 0 || left + (int)Math.Ceiling(Bottom.Width * poster) >= width || upper + (int)Math.Ceiling(Bottom.Height * poster) >= height) continue;
                    if (Bottom.Matches(pic, upper * width + left, bottom, .60)) return true;
                }
            }
        }
        return false;
    }
}
