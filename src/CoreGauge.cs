/*
 * Finds red low-core icons in a screenshot and reports which kinds they resemble. Read marks
 * strongly red pixels and joins them into 8-connected blobs. It keeps blobs of icon size that sit
 * inside a dark gap with a grey ring around it. It then compares each blob with InGlyph's outlines
 * and ORs every matched kind into the result.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>
/// The cores whose low-gauge icon shows; several can be flagged at once.
/// </summary>
[Flags]
enum LowCore { None = 0, Health = 1, Stamina = 2, Eye = 4 }

static class CoreGauge {
    /// <summary>
    /// x and y are fractions 0 to 1 of the blob's bounding box. Health is two elliptic lobes above
    /// 0.34 over a narrowing wedge, and Eye is the cosine-bounded shape.
    /// </summary>
    static bool InGlyph(LowCore kind, double x, double y) {
        if (kind == LowCore.Stamina) return (y < 0.48 && x > 0.31 - .34 * y && x < 1 - .56 * y)
            || (y >= 0.43 && x > 0.35 - .23 * y && x < 1.65 - 1.50 * y)
            || (y > 0.39 && y < 0.55 && x < 0.76 && x > 0.02);
        if (kind == LowCore.Health) return y < 0.34
            ? (Math.Pow((x - .28) / .27, 2) + Math.Pow((y - .29) / .31, 2) < 1 || Math.Pow((x - .72) / .27, 2) + Math.Pow((y - .29) / .31, 2) < 1)
            : Math.Abs(x - .5) < (.99 - y) * .77;
        double absY = Math.Abs(y - .5);
        return Math.Abs(x - .5) < .52 * Math.Cos(absY * Math.PI) && (Math.Abs(Math.Abs(x - .5) - absY * .82) >= .075 || absY >= .26);
    }

    public static LowCore Read(Bitmap image, int screenHeight) {
        int width = image.Width, height = image.Height;
        byte[] bgra = new byte[width * height * 4], mask = new byte[width * height];
        int[] queue = new int[width * height];
        var data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try { Marshal.Copy(data.Scan0, bgra, 0, bgra.Length); } finally { image.UnlockBits(data); }
        for (int i = 0; i < mask.Length; i++) {
            // Bytes are B, G, R, A per pixel, the memory order of Format32bppArgb. For example, R
            // 200, G 60, B 50 is marked, since 200 exceeds both 164 and 113.
            int r = bgra[i * 4 + 2], g = bgra[i * 4 + 1], b = bgra[i * 4];
            if (r >= 40 && r > g * 2.6 + 8 && r > b * 2.1 + 8) mask[i] = 1;
        }
        LowCore found = LowCore.None;
        for (int start = 0; start < mask.Length; start++) {
            if (mask[start] != 1) continue;
            // Value 2 marks a pixel as queued, so each pixel is queued at most once and the queue
            // fits its array. The outer loop also skips pixels already filled.
            int head = 0, tail = 1, left = width, top = height, right = 0, bottom = 0; queue[0] = start; mask[start] = 2;
            while (head < tail) {
                int p = queue[head++]; int x = p % width, y = p / width;
                left = Math.Min(left, x); right = Math.Max(right, x); top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                for (int yy = -1; yy <= 1; yy++) {
                    for (int xx = -1; xx <= 1; xx++) { int nx = x + xx, ny = y + yy; if (nx < 0 || nx >= width || ny < 0 || ny >= height) continue; int j = ny * width + nx; if (mask[j] == 1) { mask[j] = 2; queue[tail++] = j; } }
                }
            }
            int w = right - left + 1, bh = bottom - top + 1;
            // Candidate must look like a text-height round Red Dead HUD icon, not status text or bullets.
            if (tail < 18 || bh < screenHeight * 0.007 || bh > screenHeight * 0.055 || w < bh * 0.34 || w > bh * 1.85) continue;
            double cx = (left + right) * 0.5, cy = (top + bottom) * 0.5, diameter = Math.Max(w, bh) * 0.82;
            int gaps = 0, neutral = 0;
            // Checks 24 directions 15° apart. A dark green channel at 0.76 diameters counts as a
            // gap, and the first greyish pixel from 0.86 to 1.16 counts as ring. Points outside
            // the image count as neither.
            for (int a = 0; a < 24; a++) {
                double ang = a * Math.PI / 12;
                int gapX = (int)(cx + diameter * .76 * Math.Cos(ang)), gapY = (int)(cy + diameter * .76 * Math.Sin(ang));
                if (gapX < 0 || gapX >= width || gapY < 0 || gapY >= height) continue;
                if (bgra[(gapY * width + gapX) * 4 + 1] < 35) gaps++;
                for (double rr = .86; rr <= 1.19; rr += .06) { int px = (int)(cx + diameter * rr * Math.Cos(ang)), py = (int)(cy + diameter * rr * Math.Sin(ang)); if (px < 0 || px >= width || py < 0 || py >= height) continue; int o = (py * width + px) * 4; if (bgra[o + 1] > 52 && Math.Abs(bgra[o + 1] - bgra[o + 2]) < 22 && Math.Abs(bgra[o + 1] - bgra[o]) < 22) { neutral++; break; } }
            }
            if (gaps < 17 || neutral < 11) continue;
            LowCore best = LowCore.None; double score = .72;
            foreach (LowCore kind in new[] { LowCore.Health, LowCore.Stamina, LowCore.Eye }) {
                double ratio = (double)w / bh, expected = kind == LowCore.Stamina ? .60 : kind == LowCore.Health ? 1.13 : 1.46;
                // Skips kinds whose aspect ratio differs by more than about a factor of 1.28. A 20
                // by 18 blob (1.11) is tried only as Health.
                if (Math.Abs(Math.Log(ratio / expected)) > .25) continue;
                int inside = 0, samples = 0;
                for (int yy = 0; yy < 16; yy++) for (int xx = 0; xx < 16; xx++) {
                    double px = (xx + .5) / 16, py = (yy + .5) / 16;
                    bool marked = mask[(top + (int)(py * bh)) * width + left + (int)(px * w)] != 0;
                    bool inGlyph = InGlyph(kind, px, py);
                    if (marked || inGlyph) samples++;
                    if (marked && inGlyph) inside++;
                }
                // Score is shared over combined cells on a 16×16 grid. A kind must beat 0.72 and
                // every earlier kind, and a blob that keeps None adds nothing.
                double s = (double)inside / samples; if (s > score) { score = s; best = kind; }
            }
            found |= best;
        }
        return found;
    }
}
