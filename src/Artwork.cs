/*
 * Renders the overlay's panels as GDI+ bitmaps. Draw makes a chapter card and its collapsed chip,
 * Online makes the online walkthrough card, and Live makes a live-situation card and its chip.
 * Each renderer allocates a premultiplied-ARGB bitmap of logical size times scale and sets that
 * scale as a transform. Layout then uses fixed logical units, so one layout serves every display
 * scale. Shared helpers fill boxes, draw rules, place single-line or wrapped text, draw the
 * compass mark, and draw key caps whose returned left edge lets a label end before them.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;

internal static class Artwork {
    /// <summary>
    /// Logical sizes before scaling: the full card is 366 by 412 and Draw's collapsed chip is 184
    /// by 38. Live uses its own 347 by 62 chip.
    /// </summary>
    public const int Width = 366, Height = 412, ChipWidth = 184, ChipHeight = 38;
    static readonly Color Ink = Color.FromArgb(30, 31, 28), Cream = Color.FromArgb(248, 239, 218), Muted = Color.FromArgb(204, 197, 178), Brass = Color.FromArgb(222, 176, 104), Rule = Color.FromArgb(69, 68, 59);
    static readonly Bitmap Landscape = LoadArt();
    /// <summary>
    /// Runs once during type initialization, so every card draws from the same image. The decoded
    /// image is copied into a new Bitmap before the stream is disposed, because GDI+ images made by
    /// Image.FromStream need their stream to stay open and the copy does not.
    /// </summary>
    static Bitmap LoadArt() {
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("landscape.jpg"))
        using (Image source = Image.FromStream(stream)) return new Bitmap(source);
    }
    static void Fill(Graphics g, Color c, float x, float y, float w, float h) { using (SolidBrush b = new SolidBrush(c)) g.FillRectangle(b, x, y, w, h); }
    static void Line(Graphics g, Color c, float x, float y, float xx, float yy) { using (Pen p = new Pen(c)) g.DrawLine(p, x, y, xx, yy); }
    /// <summary>
    /// Draws text vertically centered in the box, left- or right-aligned by right, and on one line
    /// unless wrap is set. Font sizes are in pixels, so they scale with the renderers' graphics
    /// transform.
    /// </summary>
    static void Label(Graphics g, string t, string family, float size, FontStyle style, Color c, float x, float y, float w, float h, bool right = false, bool wrap = false) {
        using (Font f = new Font(family, size, style, GraphicsUnit.Pixel))
        using (SolidBrush b = new SolidBrush(c)) using (StringFormat fmt = new StringFormat(StringFormat.GenericTypographic)) {
            fmt.FormatFlags = wrap ? 0 : StringFormatFlags.NoWrap;
            fmt.Alignment = right ? StringAlignment.Far : StringAlignment.Near;
            fmt.LineAlignment = StringAlignment.Center;
            g.DrawString(t, f, b, new RectangleF(x, y, w, h), fmt);
        }
    }
    /// <summary>
    /// Draws the compass mark centered on x,y: a circle of radius 0.71·r, a diamond reaching r up
    /// and down and 0.25·r sideways, and a horizontal stroke 2·r long. With r = 8 the circle's
    /// radius is about 5.7.
    /// </summary>
    public static void Compass(Graphics g, float x, float y, float r) {
        using (Pen p = new Pen(Brass, 1.1f)) g.DrawEllipse(p, x - r * 0.71f, y - r * 0.71f, r * 1.42f, r * 1.42f);
        PointF[] diamond = { new PointF(x, y - r), new PointF(x + r * 0.25f, y), new PointF(x, y + r), new PointF(x - r * 0.25f, y) };
        using (SolidBrush b = new SolidBrush(Brass)) g.FillPolygon(b, diamond);
        Line(g, Brass, x - r, y, x + r, y);
    }
    /// <summary>
    /// Draws a key cap whose right edge sits at right and returns its left edge. Width is the
    /// measured text width rounded up plus 11, never under 27. Text measuring 20.3 gives 21 + 11 =
    /// 32, while text measuring 9 gives 20 and is raised to 27. bright picks a light cap with dark
    /// text, otherwise a dark cap with light text.
    /// </summary>
    static float Key(Graphics g, string text, float right, float y, bool bright) {
        using (Font font = new Font("Segoe UI", 12, FontStyle.Bold, GraphicsUnit.Pixel)) {
            float width = Math.Max(27, (float)Math.Ceiling(g.MeasureString(text, font).Width) + 11);
            float left = right - width;
            Fill(g, bright ? Color.FromArgb(232, 198, 144) : Color.FromArgb(55, 55, 48), left, y, width, 22);
            Fill(g, bright ? Color.FromArgb(164, 124, 73) : Color.FromArgb(105, 100, 83), left, y + 21, width, 1);
            using (StringFormat f = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            using (SolidBrush b = new SolidBrush(bright ? Ink : Cream)) g.DrawString(text, font, b, new RectangleF(left, y - 1, width, 23), f);
            return left;
        }
    }
    /// <summary>
    /// Renders the card for Guide.Book[index] when expanded, otherwise the chip with the toggle
    /// key. At scale 1.5 the card is 549 by 618 and the chip is 276 by 57. With a profile, each
    /// binding comes from profile.Key given the move's name and default key. Without one, the
    /// table's default key is shown.
    /// </summary>
    public static Bitmap Draw(int index, bool expanded, float scale, string toggle, string next, ControlsProfile profile = null) {
        int w = expanded ? Width : ChipWidth, h = expanded ? Height : ChipHeight;
        Bitmap result = new Bitmap((int)Math.Ceiling(w * scale), (int)Math.Ceiling(h * scale), PixelFormat.Format32bppPArgb);
        using (Graphics g = Graphics.FromImage(result)) {
            g.ScaleTransform(scale, scale); g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic; g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            g.Clear(Ink);
            if (!expanded) {
                Compass(g, 19, 19, 10);
                Label(g, "Feldbuch", "Georgia", 16, FontStyle.Regular, Cream, 37, 0, 94, 38);
                Key(g, toggle, w - 10, 8, true);
            } else {
                Chapter c = Guide.Book[index];
                g.DrawImage(Landscape, new Rectangle(0, 0, w, 86));
                // Angle 0 makes the darkening run horizontally: heavy on the left behind the
                // title, nearly clear at the right edge.
                using (LinearGradientBrush fade = new LinearGradientBrush(new Rectangle(0, 0, w, 86), Color.FromArgb(222, 20, 22, 19), Color.FromArgb(10, 20, 22, 19), 0f))
                    g.FillRectangle(fade, 0, 0, w, 86);
                Compass(g, 22, 21, 8);
                Label(g, "RDR2   /   FELDBUCH", "Bahnschrift", 10.5f, FontStyle.Bold, Cream, 38, 11, 220, 20);
                Label(g, c.Title, "Georgia", 27, FontStyle.Bold, Cream, 15, 40, 330, 38);
                Fill(g, Brass, 0, 85, w, 1);
                // The heading switches only when a profile exists and records at least one change.
                Label(g, profile != null && profile.Changes.Count > 0 ? "MEINE SPIELTASTEN" : "PC-STANDARDBELEGUNG", "Bahnschrift", 10.5f, FontStyle.Bold, Brass, 16, 91, 250, 20);
                // The counter is padded to two digits, so index 2 in a book of 12 reads 03 / 12.
                Label(g, (index + 1).ToString("00") + "  /  " + Guide.Book.Length.ToString("00"), "Bahnschrift", 11, FontStyle.Regular, Muted, 271, 91, 78, 20, true);
                // Column 0 of each row holds the move's name and column 1 its default key. Rows
                // sit 34 units apart from 114, so five rows end at 284. A sixth row would be
                // partly covered by the tip panel, which is filled at 290 afterwards.
                for (int m = 0; m < c.Moves.GetLength(0); m++) {
                    float y = 114 + m * 34;
                    string binding = profile == null ? c.Moves[m, 1] : profile.Key(c.Moves[m, 0], c.Moves[m, 1]);
                    float keyRight = Key(g, binding, w - 17, y + 6, false);
                    // The label box ends 7 units left of the key cap, so long names stop before
                    // it.
                    Label(g, c.Moves[m, 0], "Segoe UI", 14, FontStyle.Regular, Cream, 16, y, keyRight - 23, 34);
                    Line(g, Rule, 16, y + 33, w - 17, y + 33);
                }
                Fill(g, Color.FromArgb(41, 41, 34), 0, 290, w, 80);
                Fill(g, Brass, 16, 304, 2, 48);
                Label(g, c.Tip, "Segoe UI", 13.8f, FontStyle.Regular, Cream, 28, 293, w - 46, 73, false, true);
                Key(g, toggle, 78, 380, true); Label(g, "Schließen", "Segoe UI", 12, FontStyle.Regular, Muted, 84, 376, 66, 31);
                Key(g, next, 244, 380, false); Label(g, "Weiter", "Segoe UI", 12, FontStyle.Regular, Muted, 251, 376, 90, 31);
            }
            // The border is drawn at w - 1 and h - 1 so its one-pixel stroke stays inside the
            // bitmap.
            using (Pen p = new Pen(Color.FromArgb(104, 99, 80))) g.DrawRectangle(p, 0, 0, w - 1, h - 1);
        }
        return result;
    }
    /// <summary>
    /// Renders one of three states: role choice, finished, or a running step. keys needs at least
    /// five entries, read by position. Entry 0 is labelled hide, 1 advance or close, 2 back, 3 help
    /// and 4 leave. tracking is the status line under a running step while help is closed.
    /// </summary>
    public static Bitmap Online(OnlineGuide guide, ControlsProfile profile, float scale, string[] keys, string tracking = "Spielanzeige wird gelesen") {
        Bitmap result = new Bitmap((int)Math.Ceiling(Width * scale), (int)Math.Ceiling(Height * scale), PixelFormat.Format32bppPArgb);
        using (Graphics g = Graphics.FromImage(result)) {
            g.ScaleTransform(scale, scale); g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit; g.Clear(Ink);
            g.DrawImage(Landscape, new Rectangle(0, 0, Width, 86));
            using (LinearGradientBrush fade = new LinearGradientBrush(new Rectangle(0, 0, Width, 86), Color.FromArgb(228, 16, 23, 19), Color.FromArgb(24, 16, 23, 19), 0f))
                g.FillRectangle(fade, 0, 0, Width, 86);
            Compass(g, 22, 21, 8);
            Label(g, "RED DEAD ONLINE   /   FELDBUCH", "Bahnschrift", 10.8f, FontStyle.Bold, Cream, 38, 9, 303, 23);
            // Choosing takes precedence over Finished. The step's title is read only when neither
            // holds.
            string title = guide.Choosing ? "Der erste gemeinsame Ritt" : guide.Finished ? "Auftrag abgeschlossen" : guide.Step.Title;
            Label(g, title, "Georgia", 23, FontStyle.Bold, Cream, 15, 40, 339, 39);
            Fill(g, Brass, 0, 85, Width, 1);
            if (guide.Choosing) {
                Label(g, "WAS MÖCHTEST DU TUN?", "Bahnschrift", 11, FontStyle.Bold, Brass, 16, 99, 330, 23);
                Label(g, "Wähle deine Rolle einmal aus. Danach folgt der Guide den erkannten Spielmenüs und Missionszielen. Mit F9 kannst du bei Bedarf weitergehen.", "Segoe UI", 14, FontStyle.Regular, Cream, 16, 126, 334, 69, false, true);
                // The first, second and third role rows show keys 1, 3 and 2, and the first row is
                // drawn highlighted.
                string[] roleKeys = { keys[1], keys[3], keys[2] };
                for (int i = 0; i < 3; i++) {
                    float y = 210 + i * 47;
                    Fill(g, i == 0 ? Color.FromArgb(55, 52, 41) : Color.FromArgb(41, 43, 36), 12f, y, 342, 39);
                    Label(g, OnlineGuide.Names[i], "Segoe UI", 14, FontStyle.Regular, Cream, 23f, y, 242f, 39f);
                    Key(g, roleKeys[i], 344f, y + 8, i == 0);
                }
            } else if (guide.Finished) {
                Label(g, "ERSTE ONLINE-MISSION", "Bahnschrift", 11, FontStyle.Bold, Brass, 16, 101, 320, 22);
                Label(g, "Ihr kennt jetzt den Weg von der Karte bis zum gemeinsamen Missionsziel. Für die nächste Runde könnt ihr eine andere fremde Person besuchen oder einer gelben Online-Storymarkierung folgen.", "Segoe UI", 15, FontStyle.Regular, Cream, 16, 132, 334, 134, false, true);
                Key(g, keys[1], 79, 296, true);
                Label(g, "Guide schließen", "Segoe UI", 14, FontStyle.Regular, Cream, 90, 286, 230, 42);
                Key(g, keys[3], 79, 333, false);
                Label(g, "Anderen Weg wählen", "Segoe UI", 14, FontStyle.Regular, Cream, 90, 323, 230, 42);
            } else {
                OnlineStep s = guide.Step;
                Label(g, guide.Role.ToUpperInvariant(), "Bahnschrift", 11, FontStyle.Bold, Brass, 16, 94, 243, 21);
                Label(g, (guide.Index + 1) + " / " + guide.Count, "Bahnschrift", 12, FontStyle.Bold, Muted, 274, 94, 75, 21, true);
                // The bar fills (Index + 1) / Count of its 334-unit track. The float cast keeps
                // the division fractional, so step index 2 of 8 fills 334 · 3 / 8 = 125.25 units.
                Fill(g, Rule, 16, 122, 334, 2); Fill(g, Brass, 16, 122, 334 * (guide.Index + 1) / (float)guide.Count, 2);
                // Help text wins while help is open. Otherwise any non-empty objective text read
                // from the game replaces the step's instruction, under a fixed heading line.
                string body = guide.Helping ? s.Help : string.IsNullOrEmpty(guide.ObjectiveText) ? s.Instruction : "Aktuelles Ziel im Spiel\n" + guide.ObjectiveText;
                Label(g, body, "Segoe UI", 14.3f, FontStyle.Regular, Cream, 16, 131, 334, 108, false, true);
                Fill(g, Color.FromArgb(42, 43, 36), 0, 242, Width, 43);
                // The action label is sized from the cap's returned left edge and ends 4 units
                // before it.
                float instructionKeyRight = Key(g, guide.ActiveKey(profile), 349f, 253, false);
                Label(g, s.Action, "Segoe UI", 14, FontStyle.Regular, Cream, 16, 243, instructionKeyRight - 20, 40);
                Label(g, guide.Helping ? "Hilfe geöffnet" : tracking, "Segoe UI", 12.7f, FontStyle.Bold, Brass, 16, 288, 334, 23);
                Key(g, keys[1], 70, 315, false);
                Label(g, guide.Helping ? "Zur Anleitung" : "Bei Bedarf weiter", "Segoe UI", 12.5f, FontStyle.Regular, Cream, 77, 310, 270, 31);
                Key(g, keys[2], 70, 346, false);
                Label(g, "Zurück", "Segoe UI", 12, FontStyle.Regular, Muted, 76, 341, 69, 32);
                Key(g, keys[3], 223, 346, false);
                Label(g, guide.Helping ? "Hilfe zu" : "Hilfe", "Segoe UI", 12, FontStyle.Regular, Muted, 230, 341, 95, 32);
            }
            Line(g, Rule, 16, 378, 350, 378);
            Label(g, keys[0] + "  Ausblenden", "Segoe UI", 12, FontStyle.Regular, Muted, 16, 381, 150, 26);
            Label(g, keys[4] + "  Guide verlassen", "Segoe UI", 12, FontStyle.Regular, Muted, 151, 381, 199, 26, true);
            using (Pen p = new Pen(Rule)) g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
        }
        return result;
    }
    /// <summary>
    /// Renders the live card, or a 347 by 62 chip. A given advice replaces live.Current, and its
    /// key passes through profile.Key when a profile exists. A non-empty problem replaces
    /// live.State in the status row. A non-empty goalLabel changes both the header and the step
    /// heading.
    /// </summary>
    public static Bitmap Live(Situation live, bool expanded, float scale, string toggle, string next, string problem, ControlsProfile profile = null, Advice advice = null, string goalLabel = "", string commands = "") {
        int w = expanded ? Width : 347, h = expanded ? Height : 62;
        Bitmap result = new Bitmap((int)Math.Ceiling(w * scale), (int)Math.Ceiling(h * scale), PixelFormat.Format32bppPArgb);
        Advice a = advice ?? live.Current;
        string key = profile == null ? a.Key : profile.Key(a.Action, a.Key);
        // Advice with id board or goal-open gets a chip line of fixed text plus the resolved key.
        // Any other advice shows its Brief.
        string chip = a.Id == "board" || a.Id == "goal-open" ? "Vor die Plakate treten · " + key : a.Brief;
        using (Graphics g = Graphics.FromImage(result)) {
            g.ScaleTransform(scale, scale); g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit; g.Clear(Ink);
            if (!expanded) {
                Fill(g, Brass, 0, 0, 3, h); Compass(g, 22, 21, 8);
                Label(g, a.Title, "Georgia", 17, FontStyle.Bold, Cream, 39, 4, 237, 30);
                Label(g, chip, "Segoe UI", 12.5f, FontStyle.Regular, Muted, 15, 31, 318, 26);
                Key(g, toggle, w - 11, 8, true);
            } else {
                g.DrawImage(Landscape, new Rectangle(0, 0, w, 86));
                // A uniform translucent wash darkens the whole header, including the right side
                // where commands is drawn.
                using (SolidBrush fade = new SolidBrush(Color.FromArgb(100, 13, 16, 13))) g.FillRectangle(fade, 0, 0, w, 86);
                Compass(g, 22, 21, 8); Label(g, goalLabel == "" ? "FELDBUCH   /   LIVE" : "FELDBUCH   /   ZIEL", "Bahnschrift", 11, FontStyle.Bold, Cream, 38, 9, 275, 23);
                Label(g, commands, "Segoe UI", 10.5f, FontStyle.Bold, Cream, 180, 9, 168, 23, true);
                Label(g, a.Title, "Georgia", 25, FontStyle.Bold, Cream, 16, 40, 340, 38);
                Fill(g, Brass, 0, 85, w, 1);
                Label(g, "ORT", "Bahnschrift", 11, FontStyle.Bold, Brass, 16, 101, 69, 24);
                Label(g, live.Location, "Segoe UI", 14, FontStyle.Regular, Cream, 92, 98, 258, 30);
                Line(g, Rule, 16, 136, w - 16, 136);
                Label(g, "STATUS", "Bahnschrift", 11, FontStyle.Bold, Brass, 16, 145, 70, 24);
                Label(g, problem != "" ? problem : live.State, "Segoe UI", 14, FontStyle.Regular, Cream, 92, 142, 258, 31);
                Line(g, Rule, 16, 180, w - 16, 180);
                Label(g, goalLabel == "" ? "DEIN NÄCHSTER SCHRITT" : goalLabel.ToUpperInvariant(), "Bahnschrift", 10.5f, FontStyle.Bold, Brass, 16, 192, 300, 22);
                Label(g, a.Body, "Segoe UI", 14.2f, FontStyle.Regular, Cream, 16, 217, w - 32, 85, false, true);
                Fill(g, Color.FromArgb(42, 42, 35), 0, 308, w, 53);
                float liveKeyRight = Key(g, key, w - 17, 324, false);
                Label(g, a.Action, "Segoe UI", 14, FontStyle.Regular, Cream, 16, 312, liveKeyRight - 22, 45);
                Key(g, toggle, 69, 380, true); Label(g, "Schließen", "Segoe UI", 12, FontStyle.Regular, Muted, 77, 376, 82, 31);
                Key(g, next, 208, 380, false); Label(g, "Zum Kapitel", "Segoe UI", 12, FontStyle.Regular, Muted, 216, 376, 128, 31);
            }
            using (Pen p = new Pen(Rule)) g.DrawRectangle(p, 0, 0, w - 1, h - 1);
        }
        return result;
    }
}
