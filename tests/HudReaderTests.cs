/*
 * Draws synthetic 1280 by 720 game views and runs them through one shared HudReader. The tests
 * check which text regions, poster scene and low-core icons it reports. The three flags of Read
 * choose extra work: the first turns on scene detection, the second reads objectives, and the
 * third reads objectives, menu and result.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using Xunit;

public class HudReaderTests {
    static readonly Rectangle View = new Rectangle(0, 0, 1280, 720);
    /// <summary>
    /// One reader serves all tests; the assembly turns off parallel tests, so it is never called
    /// from two threads at once.
    /// </summary>
    static readonly HudReader Reader = new HudReader();

    /// <summary>A dark game view with light lines of text at the given points.</summary>
    static Bitmap Frame(params object[] texts) {
        // Arguments alternate between a string and its Point; an odd count or a wrong order throws
        // at the casts.
        var frame = new Bitmap(View.Width, View.Height);
        using (Graphics g = Graphics.FromImage(frame)) using (var font = new Font("DejaVu Sans", 20f, GraphicsUnit.Pixel)) {
            g.Clear(Color.FromArgb(24, 22, 20));
            for (int i = 0; i < texts.Length; i += 2) g.DrawString((string)texts[i], font, Brushes.WhiteSmoke, (Point)texts[i + 1]);
        }
        return frame;
    }

    [Fact]
    public void ReadsPromptAndBannerAndOnlyTheRegionsAskedFor() {
        using (Bitmap frame = Frame("Steckbrieftafel", new Point(930, 620), "Valentine", new Point(560, 60), "Finde das Versteck", new Point(450, 640), "Trupp verlassen", new Point(60, 300), "MISSION GESCHEITERT", new Point(520, 300))) {
            // With all three flags off, prompt and banner are read, while objective, menu, result
            // and scene stay empty.
            HudText plain = Reader.Read(View, Rectangle.Empty, IntPtr.Zero, frame, false, false, false);
            Assert.Contains("steckbrieftafel", Situation.Norm(plain.Actions));
            Assert.Contains("valentine", Situation.Norm(plain.Banner));
            Assert.Equal("", plain.Objective + plain.Menu + plain.Result + plain.Scene);
            HudText tracked = Reader.Read(View, Rectangle.Empty, IntPtr.Zero, frame, false, false, true);
            Assert.Contains("finde das versteck", Situation.Norm(tracked.Objective));
            Assert.Contains("trupp verlassen", Situation.Norm(tracked.Menu));
            Assert.Contains("mission gescheitert", Situation.Norm(tracked.Result));
            Assert.Contains("finde das versteck", Situation.Norm(Reader.Read(View, Rectangle.Empty, IntPtr.Zero, frame, false, true, false).Objective));
            // A second rectangle over the prompt at 930,620 keeps that text out of Actions.
            Assert.DoesNotContain("steckbrieftafel", Situation.Norm(Reader.Read(View, new Rectangle(900, 600, 300, 60), IntPtr.Zero, frame, false, false, false).Actions));
        }
    }

    [Fact]
    public void FindsThePosterTemplatesAtTheViewsScaleOnly() {
        // The poster frame carries only the two templates and the text frame only poster-like
        // words, so each cue is tested alone.
        using (Bitmap poster = Frame()) using (Bitmap text = Frame("Steckbrief Kopfgeld Belohnung", new Point(420, 200), "Tot oder lebendig 250 $", new Point(420, 260))) {
            using (Graphics g = Graphics.FromImage(poster)) {
                // Layout of Poster.Visible for a 1440-pixel view, here at half size.
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                foreach (var (name, x, y) in new[] { ("reward.png", 500, 200), ("posterline.png", 487, 258) })
                    using (var template = new Bitmap(typeof(HudReader).Assembly.GetManifestResourceStream(name))) g.DrawImage(template, x, y, template.Width / 2, template.Height / 2);
            }
            Assert.Equal("bounty-board", Reader.Read(View, Rectangle.Empty, IntPtr.Zero, poster, true, false, false).Scene);
            // Poster words without the templates give no scene, so detection rests on the
            // pictures, not on the text.
            Assert.Equal("", Reader.Read(View, Rectangle.Empty, IntPtr.Zero, text, true, false, false).Scene);
            Assert.Equal("", Reader.Read(View, Rectangle.Empty, IntPtr.Zero, Frame(), true, false, false).Scene);
        }
    }

    [Fact]
    public void NamesALowCoreIconButNotRedText() {
        using (Bitmap icon = Frame()) using (Bitmap text = new Bitmap(View.Width, View.Height)) {
            // A grey ring of radius 24 centred on 100,560 stands for a core gauge.
            using (Graphics g = Graphics.FromImage(icon)) using (var ring = new Pen(Color.FromArgb(150, 150, 146), 4)) g.DrawEllipse(ring, 100 - 24, 560 - 24, 48, 48);
            // A heart in a 29 by 26 box centred on the ring: the health glyph that CoreGauge knows.
            for (int y = 0; y < 26; y++) for (int x = 0; x < 29; x++) {
                // px and py are pixel centres scaled to 0..1 within the box.
                double px = (x + .5) / 29, py = (y + .5) / 26;
                // Above 0.34 of the height, two ellipses form the lobes; below, a triangle narrows
                // to its tip near the bottom. At py 0.5 it spans px 0.123 to 0.877.
                bool heart = py < .34 ? Math.Pow((px - .28) / .27, 2) + Math.Pow((py - .29) / .31, 2) < 1 || Math.Pow((px - .72) / .27, 2) + Math.Pow((py - .29) / .31, 2) < 1 : Math.Abs(px - .5) < (.99 - py) * .77;
                // The box starts at 86,547, so its centre, 100.5,560, sits on the ring's centre.
                if (heart) icon.SetPixel(86 + x, 547 + y, Color.FromArgb(210, 30, 28));
            }
            // The heart's red, drawn as text where the gauge would be, must not count as a low
            // core.
            using (Graphics g = Graphics.FromImage(text)) using (var font = new Font("DejaVu Sans", 22f, FontStyle.Bold, GraphicsUnit.Pixel)) { g.Clear(Color.FromArgb(24, 22, 20)); g.DrawString("Gesundheit 0 %", font, new SolidBrush(Color.FromArgb(210, 30, 28)), 40, 560); }
            Assert.Equal(LowCore.Health, Reader.Read(View, Rectangle.Empty, IntPtr.Zero, icon, false, false, false).Cores);
            Assert.Equal(LowCore.None, Reader.Read(View, Rectangle.Empty, IntPtr.Zero, text, false, false, false).Cores);
        }
    }
}
