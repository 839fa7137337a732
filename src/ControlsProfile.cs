/*
 * Keeps key bindings and a little saved progress in one XML file. The constructor builds Defaults
 * from Guide.Book plus fixed entries. Load layers stored changes and progress on top, Key turns an
 * action into display text, and Save writes everything back through a temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

sealed class ControlsProfile {
    readonly string path;
    public readonly SortedDictionary<string, string> Defaults = new SortedDictionary<string, string>();
    public Dictionary<string, string> Changes = new Dictionary<string, string>();
    public bool Pinned;
    public int OnlineRoute = -1;
    public int OnlineStep = 0;

    public ControlsProfile(string file) {
        path = file;
        // Names go through Canonical and key texts lose their hold suffix, so „R halten“ is stored
        // as R. A later entry with the same canonical name overwrites an earlier one.
        foreach (var c in Guide.Book) for (int i = 0; i < c.Moves.GetLength(0); i++) Defaults[Canonical(c.Moves[i, 0])] = BaseKey(c.Moves[i, 0], c.Moves[i, 1]);
        Defaults["Tafel öffnen"] = "R";
        Defaults["Steckbrief bestätigen"] = "HUD-Taste";
        Defaults["Spielstatus zeigen"] = "Alt links";
        Defaults["Radar vergrößern"] = "X";
        Defaults["Stall benutzen"] = "HUD-Taste";
    }

    static string Canonical(string action) {
        // Folds alternative action names onto one entry so they share a single user key.
        switch (action) { case "Pferd herbeipfeifen": return "Pferd rufen"; case "Aufsitzen": return "Aufsitzen oder absteigen"; case "Leise anschleichen": return "Ducken"; case "Adlerauge einschalten": return "Dead Eye beim Zielen"; case "Auswahl benutzen": return "Waffenrad öffnen"; }
        return action;
    }

    static string BaseKey(string name, string text) {
        if (name == "Auswahl benutzen") return "Tab";
        foreach (var s in new[] { " halten", " antippen", " loslassen" }) if (text.EndsWith(s)) return text.Substring(0, text.Length - s.Length);
        return text;
    }

    public string Key(string action, string fallback) {
        // Composite texts: with no changes these read „Tab halten, 2× R“ and „Alt links halten +
        // X“.
        if (action == "Pferderad öffnen") return Key("Waffenrad öffnen", "Tab halten") + ", 2× " + Key("Im Rad zu Objekten wechseln", "R");
        if (action == "Radar vergrößern") return Key("Spielstatus zeigen", "Alt links") + " halten + " + Get(action, "X");
        // Looks in Changes only, then re-appends the suffix taken from fallback. Example:
        // Key(„Aufsitzen“, „E halten“) with F stored for „Aufsitzen oder absteigen“ gives „F
        // halten“.
        var key = Get(Canonical(action), BaseKey(action, fallback));
        foreach (var suffix in new[] { " halten", " antippen", " loslassen" }) if (fallback.EndsWith(suffix)) return key + suffix;
        return key;
    }

    string Get(string action, string fallback) { string value; return Changes.TryGetValue(action, out value) ? value : fallback; }

    public void Load() {
        if (!File.Exists(path)) return;
        var doc = new XmlDocument { XmlResolver = null }; doc.Load(path);
        Pinned = doc.DocumentElement.GetAttribute("bounty") == "true";
        int route; if (int.TryParse(doc.DocumentElement.GetAttribute("onlineRoute"), out route)) OnlineRoute = route;
        int onlineStep; if (int.TryParse(doc.DocumentElement.GetAttribute("onlineStep"), out onlineStep)) OnlineStep = onlineStep;
        // Accepts only known actions whose key is non-empty and at most 18 characters, matching
        // the editor's input limit. Entries are added without clearing Changes.
        foreach (XmlElement e in doc.SelectNodes("/feldbuch/key")) { var action = e.GetAttribute("action"); var key = e.InnerText.Trim(); if (Defaults.ContainsKey(action) && key.Length > 0 && key.Length <= 18) Changes[action] = key; }
    }

    public void Save() {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var doc = new XmlDocument(); var root = doc.CreateElement("feldbuch"); doc.AppendChild(root);
        root.SetAttribute("bounty", Pinned ? "true" : "false");
        root.SetAttribute("onlineRoute", OnlineRoute.ToString());
        root.SetAttribute("onlineStep", OnlineStep.ToString());
        foreach (var c in Changes) { var e = doc.CreateElement("key"); e.SetAttribute("action", c.Key); e.InnerText = c.Value; root.AppendChild(e); }
        // The document is written to a side file and then swapped in, so a failed write leaves the
        // old file untouched. Exceptions reach the caller.
        var temp = path + ".tmp"; doc.Save(temp);
        if (File.Exists(path)) File.Replace(temp, path, null); else File.Move(temp, path);
    }
}
