/*
 * Reads text and markers from the game's screen with Windows OCR. HudReader chooses an OCR
 * language once at construction. Read then captures the game area or copies a given frame, blacks
 * out the overlay, and cuts the picture into nine proportional regions. Text regions reach the OCR
 * engine through an in-memory PNG round trip into a SoftwareBitmap. The gauge and poster regions
 * go to their own image checks.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage.Streams;

sealed class HudText {
    /// <summary>
    /// Every field starts as an empty string, so a region Read skips compares as empty rather than
    /// null.
    /// </summary>
    public string Banner = "", Law = "", Notice = "", Actions = "", Scene = "", Objective = "", Menu = "", Result = "";
    public LowCore Cores;
}
sealed class HudReader {
    OcrEngine engine;
    public string LanguageName { get { return engine.RecognizerLanguage.LanguageTag; } }
    /// <summary>
    /// Prefers the user's profile languages, then tries each installed recognizer in turn, and
    /// throws if none yields an engine.
    /// </summary>
    public HudReader() {
        engine = OcrEngine.TryCreateFromUserProfileLanguages();
        if (engine == null) foreach (var language in OcrEngine.AvailableRecognizerLanguages) { engine = OcrEngine.TryCreateFromLanguage(language); if (engine != null) break; }
        if (engine == null) throw new InvalidOperationException("Kein Windows-OCR-Sprachpaket");
    }
    /// <summary>
    /// Reads the game view: frame when given, else the screen's area, which only counts while
    /// window is still in front. Regions that no caller asks for stay empty, since OCR is slow.
    /// </summary>
    public HudText Read(Rectangle area, Rectangle mask, IntPtr window, Bitmap frame, bool scene, bool mission, bool track) {
        // A given frame is copied, so blacking out the mask never alters the caller's bitmap.
        using (Bitmap picture = frame != null ? new Bitmap(frame) : new Bitmap(area.Width, area.Height, PixelFormat.Format32bppArgb)) {
            if (frame == null) {
                using (Graphics g = Graphics.FromImage(picture)) g.CopyFromScreen(area.Location, Point.Empty, area.Size);
                // Checked after the capture: if another window came to the front, the copied
                // pixels may show it, so the read returns null.
                if (Native.GetForegroundWindow() != window) return null;
            }
            // The overlay's panel is blacked out, so its own text is never read as the game's.
            if (!mask.IsEmpty) using (Graphics g = Graphics.FromImage(picture)) g.FillRectangle(Brushes.Black, new Rectangle(mask.X - area.X, mask.Y - area.Y, mask.Width, mask.Height));
            // Region indices are 0 Banner, 1 Law, 2 Notice, 3 Actions, 4 Objective, 5 gauge, 6
            // poster, 7 Menu and 8 Result. Regions 0 to 3 and the gauge are read on every call.
            Rectangle[] parts = Areas(new Rectangle(Point.Empty, picture.Size));
            var hud = new HudText { Banner = Text(picture, parts[0]), Law = Text(picture, parts[1]), Notice = Text(picture, parts[2]), Actions = Text(picture, parts[3]) };
            if (mission || track) hud.Objective = Text(picture, parts[4]);
            using (Bitmap cores = picture.Clone(parts[5], PixelFormat.Format32bppArgb)) hud.Cores = CoreGauge.Read(cores, picture.Height);
            if (scene) using (Bitmap poster = picture.Clone(parts[6], PixelFormat.Format32bppArgb)) hud.Scene = Poster.Visible(poster, picture.Height) ? "bounty-board" : "";
            if (track) { hud.Menu = Text(picture, parts[7]); hud.Result = Text(picture, parts[8]); }
            return hud;
        }
    }
    /// <summary>
    /// OCR of one region; waits on the engine, since Read runs on a worker thread. Lines are
    /// joined with '\n', which callers split on.
    /// </summary>
    string Text(Bitmap picture, Rectangle region) {
        using (Bitmap part = picture.Clone(region, PixelFormat.Format32bppArgb))
        using (var stream = new InMemoryRandomAccessStream()) {
            Stream output = stream.AsStream(); part.Save(output, ImageFormat.Png); output.Flush(); stream.Seek(0);
            BitmapDecoder decoder = BitmapDecoder.CreateAsync(stream).GetAwaiter().GetResult();
            using (SoftwareBitmap bitmap = decoder.GetSoftwareBitmapAsync().GetAwaiter().GetResult())
                return string.Join("\n", engine.RecognizeAsync(bitmap).GetAwaiter().GetResult().Lines.Select(line => line.Text));
        }
    }
    /// <summary>
    /// Turns fractions of r into pixels, truncating each value and keeping width and height at
    /// least 1. On a 1920 by 1080 picture, region 0 (.30, 0, .40, .225) becomes x 576, y 0, 768
    /// wide and 243 high.
    /// </summary>
    static Rectangle Part(Rectangle r, double x, double y, double width, double height) { return new Rectangle(r.Left + (int)(x * r.Width), r.Top + (int)(y * r.Height), Math.Max(1, (int)(width * r.Width)), Math.Max(1, (int)(height * r.Height))); }
    public static Rectangle[] Areas(Rectangle r) { return new[] { Part(r, .30, 0, .40, .225), Part(r, .67, 0, .33, .235), Part(r, .012, .012, .32, .25), Part(r, .66, .7, .34, .3), Part(r, .29, .76, .42, .23), Part(r, .01, .6, .26, .38), Part(r, .25, .18, .5, .4), Part(r, .012, .012, .39, .83), Part(r, .26, .26, .48, .29) }; }
}
/// <summary>
/// Holds the fixed texts of one online step. Title, Instruction, Help and Action are drawn by
/// Artwork.Online.
/// </summary>
sealed class OnlineStep {
    public readonly string Title, Instruction, Check, Help, Action, Key;
    public OnlineStep(string title, string instruction, string check, string help, string action, string key) { Title = title; Instruction = instruction; Check = check; Help = help; Action = action; Key = key; }
}
