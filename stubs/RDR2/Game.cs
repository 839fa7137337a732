// Stand-in for the game, which is not rebuilt: a process named RDR2 whose borderless window at the
// screen's top-left shows the picture file named on the command line, at the picture's size, and
// shows it again when the file changes. A tester switches game views by writing a new picture.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

static class Game {
    [STAThread]
    static void Main(string[] args) {
        string file = Path.GetFullPath(args[0]);
        var view = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = Point.Empty, Text = "RDR2" };
        var picture = new PictureBox { Dock = DockStyle.Fill };
        view.Controls.Add(picture);
        DateTime shown = DateTime.MinValue;
        var poll = new Timer { Interval = 400 };
        poll.Tick += delegate {
            DateTime written = File.GetLastWriteTimeUtc(file);
            if (written == shown) return;
            // A picture still being written fails to load; the next tick tries again.
            try { var image = new Bitmap(new MemoryStream(File.ReadAllBytes(file))); picture.Image?.Dispose(); picture.Image = image; view.ClientSize = image.Size; shown = written; }
            catch (Exception) { }
        };
        view.Load += delegate { poll.Start(); };
        Application.Run(view);
    }
}
