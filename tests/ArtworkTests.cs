using System.Drawing;
using System.Linq;
using Xunit;

// libgdiplus lays out text with pango, which crashes when two threads draw text at once; the
// program draws only on its UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ArtworkTests {
    [Fact]
    public void RenderDrawsSixDistinctCardsAndTheChip() {
        var cards = Enumerable.Range(0, Guide.Book.Length).Select(i => Artwork.Draw(i, true, 1.5f, "F7", "F9", null)).ToList();
        Assert.Equal(6, cards.Count);
        Assert.All(cards, c => Assert.Equal(new Size(549, 618), c.Size));
        using (Bitmap chip = Artwork.Draw(0, false, 1.5f, "F7", "F9", null)) Assert.Equal(new Size(276, 57), chip.Size);
        var prints = cards.Select(c => string.Join(",", Enumerable.Range(0, 60).Select(y => c.GetPixel(120, 60 + y * 9).ToArgb()))).ToList();
        Assert.Equal(6, prints.Distinct().Count());
    }
}
