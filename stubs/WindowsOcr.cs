// Stand-in for the Windows OCR engine (Windows.Media.Ocr and the WinRT types HudReader passes the
// picture through), compiled only away from Windows. It holds just the members the program calls
// and hands the recognition to Debian's tesseract command (packages tesseract-ocr, -deu).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace System.IO {
    static class WindowsRuntimeStreamExtensions {
        public static Stream AsStream(this global::Windows.Storage.Streams.InMemoryRandomAccessStream stream) { return stream.Data; }
    }
}

namespace Windows.Storage.Streams {
    /// <summary>Only carries the encoded picture from HudReader to the decoder.</summary>
    sealed class InMemoryRandomAccessStream : IDisposable {
        internal readonly MemoryStream Data = new MemoryStream();
        public void Seek(ulong position) { Data.Position = (long)position; }
        public void Dispose() { Data.Dispose(); }
    }
}

namespace Windows.Graphics.Imaging {
    sealed class SoftwareBitmap : IDisposable {
        internal readonly Bitmap Picture;
        internal SoftwareBitmap(Bitmap picture) { Picture = picture; }
        public void Dispose() { Picture.Dispose(); }
    }
    sealed class BitmapDecoder {
        readonly byte[] encoded;
        BitmapDecoder(byte[] data) { encoded = data; }
        public static Task<BitmapDecoder> CreateAsync(Windows.Storage.Streams.InMemoryRandomAccessStream stream) {
            var rest = new MemoryStream(); stream.Data.CopyTo(rest);
            return Task.FromResult(new BitmapDecoder(rest.ToArray()));
        }
        public Task<SoftwareBitmap> GetSoftwareBitmapAsync() {
            using (var source = new MemoryStream(encoded)) using (var image = Image.FromStream(source)) return Task.FromResult(new SoftwareBitmap(new Bitmap(image)));
        }
    }
}

namespace Windows.Globalization {
    sealed class Language {
        public readonly string LanguageTag;
        public Language(string tag) { LanguageTag = tag; }
    }
}

namespace Windows.Media.Ocr {
    using Windows.Globalization;
    using Windows.Graphics.Imaging;

    sealed class OcrLine { public string Text { get; internal set; } }
    sealed class OcrResult { public IReadOnlyList<OcrLine> Lines { get; internal set; } }

    sealed class OcrEngine {
        /// <summary>Windows language tags and the names of tesseract's trained data for them.</summary>
        static readonly Dictionary<string, string> Tags = new Dictionary<string, string> { { "de-DE", "deu" }, { "en-US", "eng" } };
        readonly string code;
        public Language RecognizerLanguage { get; private set; }
        OcrEngine(string tag) { RecognizerLanguage = new Language(tag); code = Tags[tag]; }

        public static IReadOnlyList<Language> AvailableRecognizerLanguages {
            get {
                string[] installed = Run("--list-langs").Split('\n').Select(l => l.Trim()).ToArray();
                return Tags.Where(t => installed.Contains(t.Value)).Select(t => new Language(t.Key)).ToList();
            }
        }
        public static OcrEngine TryCreateFromLanguage(Language language) {
            return AvailableRecognizerLanguages.Any(l => l.LanguageTag == language.LanguageTag) ? new OcrEngine(language.LanguageTag) : null;
        }
        /// <summary>The user's language comes from LANG, e.g. de_DE.UTF-8 gives de-DE.</summary>
        public static OcrEngine TryCreateFromUserProfileLanguages() {
            string tag = (Environment.GetEnvironmentVariable("LANG") ?? "").Split('.')[0].Replace('_', '-');
            return TryCreateFromLanguage(new Language(tag));
        }

        public Task<OcrResult> RecognizeAsync(SoftwareBitmap bitmap) {
            string file = Path.Combine(Path.GetTempPath(), "feldbuch-ocr-" + Guid.NewGuid().ToString("N") + ".png");
            try {
                // HUD text is small: tesseract reads it far better enlarged.
                Bitmap picture = bitmap.Picture; int factor = picture.Height < 400 ? 3 : 1;
                using (var large = new Bitmap(picture.Width * factor, picture.Height * factor, PixelFormat.Format32bppArgb)) {
                    using (var g = System.Drawing.Graphics.FromImage(large)) { g.InterpolationMode = InterpolationMode.HighQualityBicubic; g.DrawImage(picture, 0, 0, large.Width, large.Height); }
                    using (Bitmap ink = Ink(large)) ink.Save(file, ImageFormat.Png);
                }
                string text = Run("\"" + file + "\" stdout -l " + code + " --psm 11");
                var lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).Select(l => new OcrLine { Text = l }).ToList();
                return Task.FromResult(new OcrResult { Lines = lines });
            } finally { File.Delete(file); }
        }

        /// <summary>
        /// Dark ink on white wherever a pixel is lighter than its surroundings (darker, in a light
        /// picture). Tesseract's own global threshold fails on a game view with blacked-out parts
        /// (the overlay's mask) beside mid-tone scenery.
        /// </summary>
        static Bitmap Ink(Bitmap picture) {
            int w = picture.Width, h = picture.Height, r = 22;
            var data = picture.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var bgra = new byte[w * h * 4];
            try { System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bgra, 0, bgra.Length); } finally { picture.UnlockBits(data); }
            var sum = new long[(w + 1) * (h + 1)];
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
                sum[(y + 1) * (w + 1) + x + 1] = Luma(bgra, y * w + x) + sum[y * (w + 1) + x + 1] + sum[(y + 1) * (w + 1) + x] - sum[y * (w + 1) + x];
            // A dark picture holds light text, a light one dark text.
            bool light = sum[sum.Length - 1] < 128L * w * h;
            var result = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            var output = new byte[bgra.Length];
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) {
                int left = Math.Max(0, x - r), top = Math.Max(0, y - r), right = Math.Min(w, x + r + 1), bottom = Math.Min(h, y + r + 1);
                long area = (right - left) * (bottom - top), total = sum[bottom * (w + 1) + right] - sum[top * (w + 1) + right] - sum[bottom * (w + 1) + left] + sum[top * (w + 1) + left];
                double contrast = Luma(bgra, y * w + x) - total / (double)area;
                byte value = (light ? contrast : -contrast) > 40 ? (byte)0 : (byte)255;
                int o = (y * w + x) * 4; output[o] = output[o + 1] = output[o + 2] = value; output[o + 3] = 255;
            }
            data = result.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try { System.Runtime.InteropServices.Marshal.Copy(output, 0, data.Scan0, output.Length); } finally { result.UnlockBits(data); }
            return result;
        }
        static int Luma(byte[] bgra, int i) { return (bgra[i * 4 + 2] * 299 + bgra[i * 4 + 1] * 587 + bgra[i * 4] * 114) / 1000; }

        /// <summary>A missing tesseract reads as no language at all, so HudReader reports OCR as unavailable.</summary>
        static string Run(string arguments) {
            var start = new ProcessStartInfo("tesseract", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8 }; // tesseract writes UTF-8 whatever the locale
            start.EnvironmentVariables["OMP_THREAD_LIMIT"] = "1";
            try {
                using (Process p = Process.Start(start)) {
                    Task<string> errors = p.StandardError.ReadToEndAsync();
                    string output = p.StandardOutput.ReadToEnd(); p.WaitForExit(); errors.Wait();
                    return output;
                }
            } catch (System.ComponentModel.Win32Exception) { return ""; }
        }
    }
}
