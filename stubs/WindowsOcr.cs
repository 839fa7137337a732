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
                // HUD text is small and light on dark: tesseract reads it far better enlarged.
                Bitmap picture = bitmap.Picture; int factor = picture.Height < 400 ? 3 : 1;
                using (var large = new Bitmap(picture.Width * factor, picture.Height * factor))
                using (var g = System.Drawing.Graphics.FromImage(large)) {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic; g.DrawImage(picture, 0, 0, large.Width, large.Height);
                    large.Save(file, ImageFormat.Png);
                }
                string text = Run("\"" + file + "\" stdout -l " + code + " --psm 11");
                var lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).Select(l => new OcrLine { Text = l }).ToList();
                return Task.FromResult(new OcrResult { Lines = lines });
            } finally { File.Delete(file); }
        }

        /// <summary>A missing tesseract reads as no language at all, so HudReader reports OCR as unavailable.</summary>
        static string Run(string arguments) {
            var start = new ProcessStartInfo("tesseract", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, CreateNoWindow = true };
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
