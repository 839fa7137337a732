/*
 * Runs a tray-resident guide overlay for RDR2. A WinForms timer calls Update every 180 ms. Update
 * checks whether the RDR2 process owns the foreground window, registers hotkeys only while the
 * overlay is active, starts background HUD reads and redraws the overlay bitmap only when a state
 * stamp changes. Hotkeys and tray menu items change the panel, the online-guide step or the pinned
 * bounty goal, then call Update again. The pin and online progress are saved through
 * ControlsProfile. Program allows one instance per session through a named event and also has a
 * --render mode that writes chapter images.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// Almost all state is read and written on the UI thread. The exception is the HudReader, which is
/// created and used inside the task that Sample starts.
/// </summary>
internal sealed class Fieldbook : ApplicationContext {
    private readonly Icon compassIcon;

    private readonly Overlay view = new Overlay();
    private readonly NotifyIcon tray = new NotifyIcon();
    private readonly ContextMenuStrip menu = new ContextMenuStrip();
    private readonly System.Windows.Forms.Timer tick = new System.Windows.Forms.Timer();
    private readonly ToolStripMenuItem side = new ToolStripMenuItem("Links anzeigen");
    private readonly ToolStripMenuItem hint = new ToolStripMenuItem("Tastenhinweis dauerhaft zeigen");
    private readonly ToolStripMenuItem status = new ToolStripMenuItem("Wartet auf RDR2");
    /// <summary>
    /// Display labels for the five hotkey slots, indexed like registered. Slot i is registered
    /// under hotkey id i+1. Bind replaces a label with the modifier combination that actually
    /// registered, or with a menu fallback text.
    /// </summary>
    private readonly string[] hotkeys = { "F7", "F9", "⇧F7", "⇧F9", "Strg+F10" };
    private readonly bool[] registered = new bool[5];
    private readonly OnlineGuide online = new OnlineGuide();

    private bool onlineMode, jobOnline;
    private DateTime hintUntil = DateTime.MinValue;
    /// <summary>
    /// Joins every input that affects the drawn panel. Setting it to "" forces a redraw on the next
    /// Update.
    /// </summary>
    private string renderStamp = "";
    private IntPtr lastForeground = IntPtr.Zero;
    private bool isGame, active, preview, expanded, announced;
    private int chapter;
    private DateTime previewUntil;
    private readonly ToolStripMenuItem automatic = new ToolStripMenuItem("Spielkontext erkennen");
    private readonly EventWaitHandle reopen;

    private HudReader reader;
    /// <summary>
    /// Holds at most one HUD read in flight, because Sample starts a new read only when this is
    /// null.
    /// </summary>
    private Task<HudText> pending;
    private Situation live = new Situation();
    private readonly Dictionary<string, DateTime> lastShown = new Dictionary<string, DateTime>();
    private bool follow, lastGame, dialogOpen;
    /// <summary>
    /// epoch grows on every context change. jobEpoch records its value when a read starts, so a
    /// read started before a change is discarded. frames counts started reads.
    /// </summary>
    private int epoch, jobEpoch, frames;
    private DateTime nextSample, toastUntil, mutedUntil;
    private string toastId = "", problem = "";

    private readonly ControlsProfile profile = new ControlsProfile(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "RDR2-Feldbuch", "controls.xml"));
    private readonly Bounty goal = new Bounty();
    private readonly ToolStripMenuItem pin = new ToolStripMenuItem("Ziel anheften · Kopfgeldjagd starten");
    private readonly ToolStripMenuItem done = new ToolStripMenuItem("Jagd gestartet · Ziel abschließen");
    private DateTime boardQuietUntil;

    /// <summary>
    /// The pinned bounty tip wins unless the live advice has rank 85 or higher. For example, with a
    /// pin set, live rank 60 shows goal.Tip, while rank 90 shows live.Current.
    /// </summary>
    private Advice Shown { get { return goal.Pinned && live.Current.Rank < 85 ? goal.Tip : live.Current; } }

    public Fieldbook(EventWaitHandle reopenSignal, bool openOnline) {
        reopen = reopenSignal;
        // A failed load only sets problem, which later shows in the panel. Start-up continues with
        // whatever values the profile holds.
        try { profile.Load(); } catch (Exception) { problem = "Tastenprofil nicht lesbar"; }
        online.Restore(profile.OnlineRoute, profile.OnlineStep);
        if (profile.Pinned) goal.Pin(false);
        using (Bitmap icon = new Bitmap(32, 32)) {
            using (Graphics g = Graphics.FromImage(icon)) {
                g.Clear(Color.FromArgb(35, 36, 31));
                g.SmoothingMode = SmoothingMode.AntiAlias;
                Artwork.Compass(g, 16f, 16f, 13f);
            }
            // GetHicon creates an unmanaged icon. The clone gives compassIcon its own copy, so the
            // handle can be destroyed at once.
            IntPtr handle = icon.GetHicon();
            using (Icon made = Icon.FromHandle(handle)) compassIcon = (Icon)made.Clone();
            Native.DestroyIcon(handle);
        }
        status.Enabled = false;
        menu.Items.Add(status);
        menu.Items.Add("Red Dead Online · Gemeinsam starten", null, delegate { OpenOnline(); });
        menu.Items.Add("Online-Guide · Anderen Weg wählen", null, delegate { online.Restore(-1, 0); SaveOnline(); OpenOnline(); });
        menu.Items.Add("Feldbuch ansehen", null, delegate { onlineMode = false; follow = automatic.Checked || goal.Pinned; OpenPreview(); });
        pin.Click += delegate { SetGoal(!goal.Pinned); };
        done.Click += delegate { FinishGoal(); };
        menu.Items.Add(pin);
        menu.Items.Add(done);
        menu.Items.Add("Tafelhilfe · Warum fehlt die Anzeige?", null, delegate { HelpBoard(); });
        menu.Items.Add("Meine Spieltasten …", null, delegate { using (KeyEditor editor = new KeyEditor(profile)) if (ShowTool(editor) == DialogResult.OK) renderStamp = ""; });
        menu.Items.Add(new ToolStripSeparator());
        GoalMenu();
        ToolStripMenuItem chapters = new ToolStripMenuItem("Kapitel öffnen");
        for (int i = 0; i < Guide.Book.Length; i++) {
            // Copies the loop variable so that each menu delegate captures its own chapter index
            // and not the shared i.
            int page = i;
            chapters.DropDownItems.Add(Guide.Book[i].Title, null, delegate { onlineMode = false; chapter = page; follow = false; OpenPreview(); });
        }
        menu.Items.Add(chapters);
        menu.Items.Add("Feldbuch zuklappen", null, delegate { expanded = false; preview = false; hintUntil = DateTime.MinValue; Update(); });
        side.CheckOnClick = true;
        hint.CheckOnClick = true;
        automatic.CheckOnClick = true;
        automatic.Checked = true;
        // Turning recognition on or off throws away the current reading so that it does not carry
        // over.
        automatic.CheckedChanged += delegate { ClearContext(); follow = automatic.Checked || goal.Pinned; };
        menu.Items.Add(automatic);
        menu.Items.Add(side);
        menu.Items.Add(hint);
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Feldbuch beenden", null, delegate { ExitThread(); });
        tray.Icon = compassIcon;
        tray.Text = "RDR2 Feldbuch";
        tray.ContextMenuStrip = menu;
        tray.DoubleClick += delegate { OpenOnline(); };
        tray.Visible = true;
        // The overlay owns the window handle that the hotkeys are registered on. Ids 1–5 reach
        // Shortcut, matching Bind's slot+1.
        view.Shortcut = Shortcut;
        tick.Interval = 180;
        tick.Tick += delegate { Update(); };
        tick.Start();
        if (openOnline) OpenOnline(); else Update();
    }

    private void OpenOnline() {
        // Bumps epoch only on the switch into online mode, so reads started under the previous
        // mode are ignored.
        if (!onlineMode) { epoch++; online.ResetSamples(); }
        onlineMode = true;
        OpenPreview();
    }

    /// <summary>
    /// Route and step stay in memory even when saving fails. An IO or permission failure only shows
    /// a balloon tip.
    /// </summary>
    private void SaveOnline() {
        profile.OnlineRoute = online.Route;
        profile.OnlineStep = online.Index;
        try { profile.Save(); } catch (IOException) {
            tray.ShowBalloonTip(2500, "Feldbuch", "Der Schritt bleibt für diese Sitzung gespeichert.", ToolTipIcon.Info);
        } catch (UnauthorizedAccessException) {
            tray.ShowBalloonTip(2500, "Feldbuch", "Das Profil ist schreibgeschützt.", ToolTipIcon.Info);
        }
    }

    /// <summary>
    /// Also cancels any toast and mutes toasts for 10 seconds after the panel closes.
    /// </summary>
    private void CloseOnline() { epoch++; online.ResetSamples(); onlineMode = false; preview = false; expanded = false; toastUntil = DateTime.MinValue; mutedUntil = DateTime.UtcNow.AddSeconds(10); }
    /// <summary>
    /// Ids follow the default labels: 2 is F9, 3 is ⇧F7, 4 is ⇧F9. While choosing, 4 picks role 1,
    /// 2 picks role 0 and 3 picks role 2. Once finished, 2 restarts and closes the panel and 4 only
    /// restarts. Every path ends by saving progress.
    /// </summary>
    private void OnlineAction(int id) {
        epoch++;
        if (online.Choosing) online.ChooseRole(id == 4 ? 1 : id == 2 ? 0 : 2);
        else if (online.Finished && id == 2) { online.Restore(-1, 0); CloseOnline(); }
        else if (online.Finished && id == 4) online.Restore(-1, 0);
        else if (id == 2) online.Next();
        else if (id == 3) online.Back();
        else if (id == 4) online.Helping = !online.Helping;
        SaveOnline();
    }

    private void GoalMenu() {
        pin.Checked = goal.Pinned;
        pin.Text = goal.Pinned ? "Ziel lösen · Kopfgeldjagd starten" : "Ziel anheften · Kopfgeldjagd starten";
        // The finish item is shown only while a goal is pinned.
        done.Visible = goal.Pinned;
    }

    private void StoreGoal() {
        profile.Pinned = goal.Pinned;
        try { profile.Save(); } catch (Exception) { tray.ShowBalloonTip(3500, "Feldbuch", "Das Ziel gilt für diese Sitzung. Speichern war nicht möglich.", ToolTipIcon.Info); }
        // The mission caption is part of the render stamp, so the stamp is cleared to redraw the
        // panel with the new pin state.
        GoalMenu(); renderStamp = "";
    }

    private void SetGoal(bool on) {
        if (on) {
            onlineMode = false;
            // Pinning leaves online mode and tells the goal whether the player is already at the
            // board. If the live advice is the bounty selection, the goal starts at that step.
            goal.Pin(live.AtBoard);
            if (live.Current == Bounty.Select) goal.Step = BountyStep.Select;
            // Following makes the expanded panel track the live advice. Clearing boardQuietUntil
            // ends any earlier snooze.
            follow = true; boardQuietUntil = DateTime.MinValue;
        } else {
            goal.Pinned = false; toastUntil = DateTime.MinValue;
        }
        StoreGoal(); Update();
    }

    // A finished mission also retires the pin, so the next one does not merely inherit it.
    private void FinishGoal() {
        goal.Pinned = false;
        // Board and selection advice are held back for two minutes so that no toast points back to
        // the board the player just left.
        boardQuietUntil = DateTime.UtcNow.AddMinutes(2);
        if (follow && !onlineMode) { expanded = false; preview = false; }
        toastUntil = hintUntil = DateTime.MinValue;
        // Toasts are also muted for 8 seconds, and a panel that was following is collapsed.
        mutedUntil = DateTime.UtcNow.AddSeconds(8);
        StoreGoal();
    }

    private void HelpBoard() {
        using (BoardHelp help = new BoardHelp(profile)) {
            // Cancel leaves everything unchanged. A started mission finishes the goal. Otherwise a
            // confirmed step is applied, pinning a goal first if none is pinned.
            if (ShowTool(help) != DialogResult.OK) return;
            if (help.MissionStarted) { FinishGoal(); return; }
            BountyStep? observed = help.ConfirmedStep;
            if (observed.HasValue) {
                if (!goal.Pinned) SetGoal(true);
                goal.Step = observed.Value; follow = true; renderStamp = "";
            }
        }
    }

    private DialogResult ShowTool(Form dialog) {
        // While dialogOpen is true, Update sees the overlay as inactive, so it unbinds every
        // hotkey and hides the overlay. The finally block restores this even if the dialog throws.
        dialogOpen = true; Update();
        try { return dialog.ShowDialog(); }
        finally { dialogOpen = false; Update(); }
    }

    private void OpenPreview() { preview = true; expanded = true; previewUntil = DateTime.UtcNow.AddMinutes(2); Update(); }

    private void Bind(int slot, bool enabled) {
        // Does nothing when the wanted state already holds. A slot that failed to register stays
        // false, so every later enable call tries again.
        if (enabled == registered[slot]) return;
        if (!enabled) { Native.UnregisterHotKey(view.Handle, slot + 1); registered[slot] = false; return; }
        // The fifth slot tries Ctrl+F10 and then Ctrl+Shift+F10. If both fail, it is left
        // unregistered and labelled as reachable through the compass menu.
        if (slot == 4) {
            if (Native.RegisterHotKey(view.Handle, 5, 0x0002 | 0x4000, 0x79)) hotkeys[4] = "Strg+F10";
            else if (Native.RegisterHotKey(view.Handle, 5, 0x0002 | 0x0004 | 0x4000, 0x79)) hotkeys[4] = "Strg+⇧F10";
            else { hotkeys[4] = "Kompassmenü"; return; }
            registered[4] = true; return;
        }
        // Even slots use F7 and odd slots use F9, and slots 2 and 3 add Shift. For example, slot 3
        // tries ⇧F9, then Strg+⇧F9, then Alt+⇧F9, each with no-repeat.
        uint vk = (uint)(slot % 2 == 0 ? 0x76 : 0x78);
        string label = (slot >= 2 ? "⇧" : "") + (slot % 2 == 0 ? "F7" : "F9");
        uint first = (uint)(slot >= 2 ? 0x0004 : 0x0000);
        if (Native.RegisterHotKey(view.Handle, slot + 1, first | 0x4000, vk)) hotkeys[slot] = label;
        else if (Native.RegisterHotKey(view.Handle, slot + 1, first | 0x0002 | 0x4000, vk)) hotkeys[slot] = "Strg+" + label;
        else if (Native.RegisterHotKey(view.Handle, slot + 1, first | 0x0001 | 0x4000, vk)) hotkeys[slot] = "Alt+" + label;
        else { hotkeys[slot] = "Menü"; return; }
        registered[slot] = true;
    }

    private bool GameForeground(IntPtr w) {
        // Looks up the process only when the foreground window changes. A process that has exited
        // or cannot be inspected counts as not the game.
        if (w != lastForeground) {
            lastForeground = w; isGame = false;
            int process;
            if (w != IntPtr.Zero && Native.GetWindowThreadProcessId(w, out process) != 0u) {
                try { using (Process p = Process.GetProcessById(process)) isGame = string.Equals(p.ProcessName, "RDR2", StringComparison.OrdinalIgnoreCase); }
                catch (ArgumentException) { }
                catch (InvalidOperationException) { }
                catch (System.ComponentModel.Win32Exception) { }
            }
        }
        return isGame;
    }

    private void Shortcut(int id) {
        // Keys are ignored unless the game is in front or a preview is showing.
        if (!GameForeground(Native.GetForegroundWindow()) && !preview) return;
        if (id == 5) { if (onlineMode && expanded) CloseOnline(); else OpenOnline(); }
        else if (onlineMode && expanded && id >= 2 && id <= 4) OnlineAction(id);
        else if (id == 1) {
            expanded = !expanded;
            if (expanded) follow = automatic.Checked || goal.Pinned;
            // Collapsing shows the key hint for 2 seconds, mutes toasts for 25 seconds and ends
            // any preview.
            if (!expanded) { hintUntil = DateTime.UtcNow.AddSeconds(2); mutedUntil = DateTime.UtcNow.AddSeconds(25); toastUntil = DateTime.MinValue; preview = false; }
        } else if (id == 2 && expanded) {
            // The first press in follow mode jumps to the chapter of the current advice and stops
            // following. Later presses cycle through the chapters, for example 5 then 0 with six
            // chapters.
            if (follow) { chapter = Shown.Page; follow = false; } else chapter = (chapter + 1) % Guide.Book.Length;
        } else if (id == 3 && expanded) SetGoal(!goal.Pinned);
        else if (id == 4 && expanded) HelpBoard();
        Update();
    }

    private void ClearContext() {
        epoch++;
        live = new Situation(); nextSample = DateTime.MinValue; problem = "";
        online.ResetSamples();
        toastUntil = DateTime.MinValue; toastId = ""; renderStamp = "";
    }

    private void Sample(bool game, Rectangle area, IntPtr window, DateTime now) {
        // Switching into or out of the game wipes the context, including the epoch, so a read
        // started before the switch is discarded.
        if (game != lastGame) { ClearContext(); lastGame = game; }
        if (pending != null && pending.IsCompleted) {
            // A finished read is applied only if no context change happened since it started, the
            // game is still in front and recognition is on.
            bool current = jobEpoch == epoch && game && automatic.Checked;
            try {
                // GetResult rethrows the task's own exception instead of wrapping it, so the type
                // test in the catch block sees the real error.
                HudText reading = pending.GetAwaiter().GetResult();
                if (current && reading != null) {
                    live.Read(reading, now); problem = "";
                    if (jobOnline && onlineMode && online.Observe(reading, now)) SaveOnline();
                    if (goal.Observe(reading)) FinishGoal();
                }
            }
            catch (Exception error) {
                if (current) {
                    problem = error is InvalidOperationException ? "Windows-OCR nicht verfügbar" : "Spielbild nicht lesbar";
                    // After a failed read, the next sample waits 8 seconds.
                    nextSample = now.AddSeconds(8);
                }
            }
            pending = null;
        }
        if (!game || !automatic.Checked) return;
        online.Expire(now);
        live.Refresh(now);

        Advice shown = Shown;
        // Board and selection advice stay silent until boardQuietUntil.
        bool snoozed = (shown.Id == "board" || shown == Bounty.Select) && now < boardQuietUntil;
        if (!expanded && shown != Situation.Unknown && !snoozed && now >= mutedUntil) {
            // One advice id is toasted at most once every 100 seconds. A new toast replaces a
            // running one only at rank 85 or higher. For example, "board" toasted at 0 s is
            // blocked at 50 s and allowed again at 101 s.
            if (toastId != shown.Id || now > toastUntil)
                if (!lastShown.TryGetValue(shown.Id, out DateTime stamp) || (now - stamp).TotalSeconds > 100)
                    if (now >= toastUntil || shown.Rank >= 85) { toastId = shown.Id; toastUntil = now.AddSeconds(7); lastShown[shown.Id] = now; }
        }

        // Reads start at least 1650 ms apart and only on an area of at least 240×180.
        if (pending != null || now < nextSample || area.Width < 240 || area.Height < 180) return;
        // Passes the overlay's own bounds to the reader when the overlay is visible.
        Rectangle mask = view.Visible ? view.Bounds : Rectangle.Empty;
        // Every third read is a scene read, at frames 0, 3, 6 and so on.
        bool scene = frames++ % 3 == 0;
        bool mission = goal.Pinned;
        jobEpoch = epoch; nextSample = now.AddMilliseconds(1650);
        // The online guide takes input from a read only when it is tracking a step and no dialog
        // is open.
        bool track = onlineMode && !online.Choosing && !online.Finished && !online.Helping && !dialogOpen;
        jobOnline = track;
        pending = Task.Run(() => { if (reader == null) reader = new HudReader(); return reader.Read(area, mask, window, null, scene, mission, track); });
    }

    private void Update() {
        // A second launch sets the auto-reset event. Waiting with a zero timeout consumes the
        // signal without blocking and opens the online panel.
        if (reopen.WaitOne(0)) { onlineMode = true; preview = true; expanded = true; }
        DateTime now = DateTime.UtcNow;
        IntPtr window = Native.GetForegroundWindow();
        bool game = GameForeground(window); if (game) preview = false;
        // Outside online mode, a desktop preview lasts two minutes.
        if (preview && !onlineMode && now >= previewUntil) { preview = false; expanded = false; }
        bool on = (game || preview) && !dialogOpen;
        if (on != active) {
            active = on; Bind(0, active); Bind(4, active);
            // The 9-second key hint appears once, on the first activation inside the game.
            if (active && !announced && game) { hintUntil = now.AddSeconds(9); announced = true; }
        }
        Bind(1, active && expanded); Bind(2, active && expanded); Bind(3, active && expanded);
        status.Text = game ? "Mit RDR2 verbunden" : preview ? "Vorschau auf dem Desktop" : "Bereit für RDR2";

        Rectangle work = Screen.FromPoint(Cursor.Position).WorkingArea;
        Native.Rect client;
        Point origin = Point.Empty;
        // In the game, the client area in screen coordinates becomes the work area. If that lookup
        // fails, the area is empty, which hides the overlay and stops sampling.
        if (game && Native.GetClientRect(window, out client) && Native.ClientToScreen(window, ref origin) && client.Right > 0 && client.Bottom > 0) {
            work = new Rectangle(origin.X, origin.Y, client.Right, client.Bottom);
        } else if (game) work = Rectangle.Empty;
        Sample(game, work, window, now);
        bool toasting = !onlineMode && game && now < toastUntil && Shown.Id == toastId && Shown != Situation.Unknown;
        if (!active || work.IsEmpty || (!expanded && !toasting && !hint.Checked && now >= hintUntil)) {
            if (view.Visible) view.Hide(); return;
        }

        // The size is capped by screen height and by the panel's base size. For example, at
        // 1920×1080 the cap is 1080/1040 ≈ 1.038, which is below 4.91 and 2.47, so the scale is
        // 1.038. At 800×600 the floor of 0.73 applies.
        float cap = Math.Max(0.73f, Math.Min(1.85f, work.Height / 1040f));
        float scale = Math.Min(cap, Math.Min(work.Width / 391f, work.Height / 437f));
        if (scale <= 0) return;
        string stamp = chapter + "-" + expanded + "-" + scale + "-" + hotkeys[0] + "-" + hotkeys[1];
        bool onlinePanel = onlineMode && expanded;
        string mission = goal.Pinned ? goal.Caption : "";
        bool taskPanel = expanded && follow && (automatic.Checked || goal.Pinned) || (!expanded && toasting);
        if (taskPanel) stamp += "|" + Shown.Id + "|" + live.Location + "|" + live.State + "|" + problem + "|" + mission + hotkeys[2] + hotkeys[3];
        string evidence = !automatic.Checked ? "Erkennung aus" : problem != "" ? problem : !game ? "Wartet auf RDR2" : online.Evidence != "" ? "Erkannt · " + online.Evidence : "Spielanzeige wird gelesen";
        // The online panel builds its own stamp from scratch, replacing the chapter and task
        // parts.
        if (onlinePanel) stamp = "online|" + online.Route + "|" + online.Index + "|" + online.Helping + "|" + evidence + "|" + online.ObjectiveText + "|" + scale + "|" + string.Join("|", hotkeys);

        if (stamp != renderStamp) {
            Bitmap previous = view.Picture;
            view.Picture = onlinePanel ? Artwork.Online(online, profile, scale, hotkeys, evidence)
                : taskPanel ? Artwork.Live(live, expanded, scale, hotkeys[0], hotkeys[1], problem, profile, Shown, mission, hotkeys[2] + " Ziel" + "   " + hotkeys[3] + " Hilfe")
                : Artwork.Draw(chapter, expanded, scale, hotkeys[0], hotkeys[1], profile);
            // The old bitmap is disposed only after the new one is assigned, so the overlay never
            // holds a disposed picture.
            if (previous != null) previous.Dispose();
            renderStamp = stamp; view.Invalidate();
        }
        Size size = view.Picture.Size;
        int edge = Math.Max(5, (int)(19f * scale));
        // The panel sits 15% down the work area but is moved up far enough to fit with an edge
        // margin, and never above work.Top. For example, with height 1080, a 600-pixel panel and
        // edge 19, the top offset is min(162, 461) = 162.
        int top = work.Top + Math.Min((int)(work.Height * 0.15), work.Height - size.Height - edge);
        Rectangle target = new Rectangle(side.Checked ? work.Left + edge : work.Right - edge - size.Width, Math.Max(work.Top, top), size.Width, size.Height);
        if (view.Bounds != target) view.Bounds = target;
        if (!view.Visible) view.Show();
    }

    protected override void ExitThreadCore() {
        tick.Stop(); tick.Dispose();
        // Unregisters the hotkeys while the overlay's handle still exists, before the overlay is
        // disposed.
        for (int i = 0; i < registered.Length; i++) Bind(i, false);
        tray.Visible = false; tray.Dispose(); menu.Dispose(); compassIcon.Dispose();
        if (view.Picture != null) view.Picture.Dispose();
        view.Dispose();
        base.ExitThreadCore();
    }
}

internal static class Program {
    [STAThread]
    private static void Main(string[] args) {
        // If the OS lacks SetProcessDpiAwarenessContext, it falls back to SetProcessDPIAware.
        try { Native.SetProcessDpiAwarenessContext(new IntPtr(-4)); }
        catch (EntryPointNotFoundException) { Native.SetProcessDPIAware(); }
        Application.EnableVisualStyles();
        // Render mode writes each chapter expanded at scale 1.5 as its index number plus ".png",
        // and a collapsed chapter 0 as chip.png. It creates no tray icon or event.
        if (args.Length == 2 && args[0] == "--render") {
            Directory.CreateDirectory(args[1]);
            for (int i = 0; i < Guide.Book.Length; i++) using (Bitmap image = Artwork.Draw(i, true, 1.5f, "F7", "F9", null))
                image.Save(Path.Combine(args[1], i + ".png"), ImageFormat.Png);
            using (Bitmap chip = Artwork.Draw(0, false, 1.5f, "F7", "F9", null)) chip.Save(Path.Combine(args[1], "chip.png"), ImageFormat.Png);
            return;
        }
        bool created;
        // The first launch in the session creates the named event. Later launches only set it and
        // exit, and Update in the first instance then opens the online panel. The using block
        // keeps the handle alive until Application.Run returns.
        using (EventWaitHandle reopen = new EventWaitHandle(false, EventResetMode.AutoReset, @"Local\RDR2FeldbuchOpen_11", out created)) {
            if (!created) { reopen.Set(); return; }
            Application.Run(new Fieldbook(reopen, true));
        }
    }
}

internal sealed class Chapter {
    public readonly string Title, Tip;
    /// <summary>
    /// Each row pairs an action with its key label, as the Guide entries show.
    /// </summary>
    public readonly string[,] Moves;
    public Chapter(string title, string tip, string[,] moves) { Title = title; Tip = tip; Moves = moves; }
}

internal static class Guide {
    /// <summary>
    /// The array index is the chapter number used by the menu, by Shortcut's cycling and by the
    /// --render file names.
    /// </summary>
    public static readonly Chapter[] Book = {
        new Chapter("Wieder unterwegs",
            "Die Karte zeigt deine Ziele. Die Protokolltaste öffnet im Storymodus die Aufgaben und in Red Dead Online das Spielermenü.",
            new string[,] { { "Karte öffnen", "M" }, { "Protokoll oder Spielermenü", "L" }, { "Pferd rufen", "H" }, { "Aufsitzen oder absteigen", "E" }, { "Waffenrad öffnen", "Tab halten" } }),
        new Chapter("Zu Fuß",
            "Für ein Gespräch steckst du die Waffe weg. Fokussiere die Person mit der Zieltaste und wähle die angezeigte Antwort.",
            new string[,] { { "Gehen", "W A S D" }, { "Rennen", "Shift links" }, { "Ducken", "Strg links" }, { "Springen oder klettern", "Leertaste" }, { "Waffe wegstecken", "Tab antippen" } }),
        new Chapter("Im Sattel",
            "Dein Pferd hört deinen Pfiff nur in Reichweite. Schau auf der Karte nach dem Pferdesymbol, wenn es nicht kommt.",
            new string[,] { { "Pferd herbeipfeifen", "H" }, { "Aufsitzen oder absteigen", "E" }, { "Galoppieren", "Shift links halten" }, { "Bremsen", "Strg links halten" }, { "Im Sattel beruhigen", "G" } }),
        new Chapter("Im Gefecht",
            "Aktiviere Dead Eye, während du zielst. Im Storymodus verlangsamt sich die Zeit.",
            new string[,] { { "Zielen", "Rechtsklick halten" }, { "Feuern", "Linksklick" }, { "Nachladen", "R" }, { "In Deckung gehen", "Q" }, { "Dead Eye beim Zielen", "Mausrad drücken" } }),
        new Chapter("Proviant & Kerne",
            "Das Symbol in der Mitte ist dein Kern, der Ring dein Vorrat. Essen füllt Kerne auf. Achte bei Proviant auf die hervorgehobenen Symbole.",
            new string[,] { { "Tasche öffnen", "B halten" }, { "Waffenrad öffnen", "Tab halten" }, { "Im Rad zu Objekten wechseln", "R" }, { "Im Rad etwas auswählen", "Maus bewegen" }, { "Auswahl benutzen", "Tab loslassen" } }),
        new Chapter("Auf Spurensuche",
            "Aktiviere das Adlerauge, während du frei umherschaust. Schau auf eine leuchtende Fährte und nutze die Taste zum Fokussieren.",
            new string[,] { { "Adlerauge einschalten", "Mausrad drücken" }, { "Fährte fokussieren", "Q" }, { "Leise anschleichen", "Strg links" }, { "Tier im Fokus untersuchen", "Q halten" }, { "Tagebuch ansehen", "J halten" } }),
    };
}
