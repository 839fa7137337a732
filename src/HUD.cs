using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Windows.Media.Ocr;

sealed class HudText {
    public string Banner = "", Law = "", Notice = "", Actions = "", Scene = "", Objective = "", Menu = "", Result = "";
    public LowCore Cores;
}
sealed class HudReader {
    OcrEngine engine;
    public string LanguageName { get { return engine.RecognizerLanguage.LanguageTag; } }
    public HudReader() {
        engine = OcrEngine.TryCreateFromUserProfileLanguages();
        // When no user profile language has an OCR recognizer, the first installed recognizer
        // language that works is used instead.
        if (engine == null) foreach (var language in OcrEngine.AvailableRecognizerLanguages) { engine = OcrEngine.TryCreateFromLanguage(language); if (engine != null) break; }
        if (engine == null) throw new InvalidOperationException("Kein Windows-OCR-Sprachpaket");
    }
    /// <summary>
    /// Fractions are relative to the captured rectangle; width and height are kept at least 1 pixel
    /// so a tiny capture never yields an empty region.
    /// </summary>
    static Rectangle Part(Rectangle r, double x, double y, double width, double height) { return new Rectangle(r.Left + (int)(x * r.Width), r.Top + (int)(y * r.Height), Math.Max(1, (int)(width * r.Width)), Math.Max(1, (int)(height * r.Height))); }
    /// <summary>
    /// The order of these regions is significant to callers that index the array; new areas belong
    /// at the end.
    /// </summary>
    public static Rectangle[] Areas(Rectangle r) { return new[] { Part(r, .30, 0, .40, .225), Part(r, .67, 0, .33, .235), Part(r, .012, .012, .32, .25), Part(r, .66, .7, .34, .3), Part(r, .29, .76, .42, .23), Part(r, .01, .6, .26, .38), Part(r, .25, .18, .5, .4), Part(r, .012, .012, .39, .83), Part(r, .26, .26, .48, .29) }; }
}
sealed class OnlineStep {
    public readonly string Title, Instruction, Check, Help, Action, Key;
    public OnlineStep(string title, string instruction, string check, string help, string action, string key) { Title = title; Instruction = instruction; Check = check; Help = help; Action = action; Key = key; }
}
