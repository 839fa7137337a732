/*
 * Turns each HUD reading into timed facts and a place name. Read normalises the prompt, notice and
 * law texts with Norm and matches them with Has against fixed phrases. It stamps every recognised
 * fact with the reading's time in one shared map, then calls Refresh, which drops facts older than
 * 10 seconds. Current, AtBoard and State are worked out from that map on each access, and Location
 * keeps the last town found.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

/// <summary>
/// Live context from the readings of the game's HUD. Each recognised fact keeps the time it was
/// last seen; Current is the highest-ranked fact still seen.
/// </summary>
sealed class Situation {
    /// <summary>
    /// The fallback for Current when no fact is seen; it is public so callers and tests can compare
    /// against it by reference.
    /// </summary>
    public static readonly Advice Unknown = new Advice("unknown", 0, 0, "Wo bin ich?", "Vergrößere das Radar für einen Überblick.", "Das Feldbuch erkennt gerade nichts Bestimmtes. Halte die Statustaste und vergrößere das Radar, dann siehst du Ort, Wege und Markierungen in deiner Nähe.", "Radar vergrößern", "X");
    /// <summary>
    /// The second constructor argument is the rank Current sorts by: wanted (90) outranks low
    /// health (88), which outranks the board (66).
    /// </summary>
    static readonly Advice Board = new Advice("board", 66, 1, "Steckbrieftafel", "Halte die Taste neben „Steckbrieftafel“.", "Du stehst vor einer Steckbrieftafel. Steck die Waffe weg und halte die unten rechts angezeigte Taste, um die Steckbriefe zu öffnen.", "Tafel öffnen", "R halten");
    static readonly Advice Wanted = new Advice("wanted", 90, 2, "Du wirst gesucht", "Reite aus dem roten Suchgebiet.", "Das Gesetz sucht nach dir. Steig aufs Pferd und galoppiere aus dem roten Kreis auf dem Radar, bevor dich jemand erkennt.", "Galoppieren", "Shift links halten");
    static readonly Advice Health = new Advice("health", 88, 4, "Gesundheit schwach", "Iss oder nimm ein Tonikum.", "Dein Gesundheitskern ist fast leer, so erholt sich deine Gesundheit kaum. Öffne die Tasche und iss etwas oder nimm ein Tonikum.", "Tasche öffnen", "B halten");
    static readonly Advice Stamina = new Advice("stamina", 62, 4, "Ausdauer schwach", "Iss etwas für deinen Ausdauerkern.", "Dein Ausdauerkern ist fast leer, so bist du schnell außer Atem. Öffne die Tasche und iss oder trink etwas.", "Tasche öffnen", "B halten");
    static readonly Advice Eye = new Advice("eye", 58, 4, "Dead Eye schwach", "Fülle deinen Dead-Eye-Kern auf.", "Dein Dead-Eye-Kern ist fast leer. Öffne die Tasche und nimm Kautabak oder ein passendes Tonikum.", "Tasche öffnen", "B halten");
    static readonly Advice Stable = new Advice("stable", 45, 2, "Am Stall", "Hier kannst du dein Pferd versorgen.", "Beim Stallmeister wechselst du dein Pferd, kaufst Sattelzeug oder lässt ein verletztes Pferd behandeln.", "Stall benutzen", "HUD-Taste");
    static readonly Advice Horse = new Advice("horse", 55, 4, "Dein Pferd braucht Pflege", "Füttere oder bürste dein Pferd.", "Dein Pferd ist erschöpft. Öffne das Pferderad und gib ihm etwas zu fressen oder bürste es, damit seine Kerne sich füllen.", "Pferderad öffnen", "Tab halten, 2× R");

    /// <summary>The STATUS row's words for each fact.</summary>
    static readonly Dictionary<Advice, string> Labels = new Dictionary<Advice, string> {
        { Board, "An der Steckbrieftafel" }, { Bounty.Select, "Auswahl offen" }, { Wanted, "Gesucht" }, { Health, "Gesundheit schwach" },
        { Stamina, "Ausdauer schwach" }, { Eye, "Dead Eye schwach" }, { Stable, "Am Stall" }, { Horse, "Pferd braucht Pflege" } };
    /// <summary>
    /// Towns are matched after Norm, so their order matters only when one text names two of them:
    /// the first in this list wins.
    /// </summary>
    static readonly string[] Towns = { "Valentine", "Rhodes", "Blackwater", "Saint Denis", "Strawberry", "Annesburg", "Armadillo", "Tumbleweed" };

    /// <summary>
    /// Each fact maps to the time it was last read; a repeat reading overwrites the time rather
    /// than adding an entry.
    /// </summary>
    readonly Dictionary<Advice, DateTime> seen = new Dictionary<Advice, DateTime>();
    /// <summary>
    /// Worked out on every access from the facts still in the map, so it changes only after Read or
    /// Refresh.
    /// </summary>
    public Advice Current { get { return seen.Count == 0 ? Unknown : seen.Keys.OrderByDescending(a => a.Rank).First(); } }
    public string Location { get; private set; } = "Unbekannt";
    /// <summary>
    /// Either the board prompt or the open selection counts as standing at the board.
    /// </summary>
    public bool AtBoard { get { return seen.ContainsKey(Board) || seen.ContainsKey(Bounty.Select); } }
    /// <summary>
    /// Labels holds an entry for every fact Read can add, so the lookup never misses; labels join
    /// in rank order, e.g. wanted then board gives Gesucht · An der Steckbrieftafel.
    /// </summary>
    public string State { get { return seen.Count == 0 ? "Nichts Auffälliges" : string.Join(" · ", seen.Keys.OrderByDescending(a => a.Rank).Select(a => Labels[a])); } }

    public void Read(HudText hud, DateTime now) {
        // Prompts and notice are normalised once because several checks and the town search reuse
        // them.
        string actions = Norm(hud.Actions), notice = Norm(hud.Notice);
        var facts = new List<Advice>();
        // The board is recognised either from the prompt words or from the poster scene the reader
        // reports.
        if (Has(actions, "steckbrieftafel", "kopfgeldtafel", "bounty board") || hud.Scene == "bounty-board") facts.Add(Board);
        if (Bounty.MenuVisible(actions)) facts.Add(Bounty.Select);
        if (Has(Norm(hud.Law), "gesucht", "wanted")) facts.Add(Wanted);
        // Each low core flag adds its own fact, so one reading can add health, stamina and dead
        // eye together.
        if ((hud.Cores & LowCore.Health) != 0) facts.Add(Health);
        if ((hud.Cores & LowCore.Stamina) != 0) facts.Add(Stamina);
        if ((hud.Cores & LowCore.Eye) != 0) facts.Add(Eye);
        if (Has(actions, "stall", "stallmeister", "stable", "stables")) facts.Add(Stable);
        // Phrases are written without umlauts because Norm strips them, e.g. erschöpft becomes
        // erschopft.
        if (Has(notice, "dein pferd ist erschopft", "pferd futtern", "your horse is tired", "feed your horse")) facts.Add(Horse);
        // Only facts read now get a new time; the others keep their older time and age towards
        // removal.
        foreach (var fact in facts) seen[fact] = now;
        // The banner names a place most surely, the prompts least; a place stays until another is read.
        foreach (var text in new[] { Norm(hud.Banner), notice, actions }) {
            // The town is normalised too, so Saint Denis matches saint denis as two whole words.
            string town = Towns.FirstOrDefault(t => Has(text, Norm(t)));
            if (town != null) { Location = town; break; }
        }
        // Refreshing at the reading's time drops facts that this reading did not renew and that
        // are older than 10 seconds.
        Refresh(now);
    }

    /// <summary>
    /// Forgets facts not seen for 10 seconds: long enough to outlast the poster scene, which is
    /// read only every third sample.
    /// </summary>
    public void Refresh(DateTime now) {
        // The keys are copied with ToList first, since removing from the map while enumerating it
        // would throw. The age test is strictly over 10 seconds, so a fact read at 6 s survives a
        // refresh at 12 s, while one read at 0 s is dropped.
        foreach (var fact in seen.Where(f => (now - f.Value).TotalSeconds > 10).Select(f => f.Key).ToList()) seen.Remove(fact);
    }

    /// <summary>
    /// Lower case without accents, umlauts or punctuation, single-spaced: "MISSION ERFÜLLT!" gives
    /// "mission erfullt", so phrases are written in that form.
    /// </summary>
    public static string Norm(string text) {
        // Null gives an empty result, so callers may pass HUD regions that were not read.
        if (text == null) return "";
        var result = new StringBuilder();
        // ß is replaced before decomposition because it has no decomposed form; FormD splits ü
        // into u plus a combining mark, which the next line drops.
        foreach (char c in text.ToLowerInvariant().Replace("ß", "ss").Normalize(NormalizationForm.FormD)) {
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
            char kept = char.IsLetterOrDigit(c) ? c : ' ';
            // Non-letters become spaces, and a space is appended only after a non-space, so
            // leading and repeated spaces vanish.
            if (kept != ' ' || result.Length > 0 && result[result.Length - 1] != ' ') result.Append(kept);
        }
        // At most one trailing space can remain, and TrimEnd removes it.
        return result.ToString().TrimEnd();
    }

    /// <summary>True when one of the words or phrases stands in the normalised text as whole words.</summary>
    public static bool Has(string text, params string[] words) {
        // Padding both sides lets a phrase match at the start or end of the text. The words must
        // already be in Norm form, and posse invite does not match posse invitation sent because
        // no space follows invite.
        string padded = " " + text + " ";
        return words.Any(w => padded.Contains(" " + w + " "));
    }
}
