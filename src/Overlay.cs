/*
 * Shows a prepared bitmap in a borderless, top-most window that takes no focus, lets mouse input
 * pass through, and forwards hotkeys to Shortcut.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

sealed class Overlay : Form {
    public Action<int> Shortcut;
    public Bitmap Picture;
    public Overlay() { FormBorderStyle = FormBorderStyle.None; ShowInTaskbar = false; TopMost = true; StartPosition = FormStartPosition.Manual; AutoScaleMode = AutoScaleMode.None; Opacity = .97; DoubleBuffered = true; Text = "RDR2 Feldbuch"; }
    protected override bool ShowWithoutActivation { get { return true; } }
    protected override CreateParams CreateParams { get { var p = base.CreateParams; p.ExStyle |= 0x08000000 | 0x00080000 | 0x00000080 | 0x00000020; return p; } }
    /// <summary>
    /// Hotkey messages pass their id to Shortcut. Hit tests answer transparent and mouse activation
    /// answers no-activate, so clicks reach the window below.
    /// </summary>
    protected override void WndProc(ref Message m) { if (m.Msg == 0x0312 && Shortcut != null) Shortcut(m.WParam.ToInt32()); else if (m.Msg == 0x0084) m.Result = new IntPtr(-1); else if (m.Msg == 0x0021) m.Result = new IntPtr(3); else base.WndProc(ref m); }
    protected override void OnPaint(PaintEventArgs e) { if (Picture != null) e.Graphics.DrawImageUnscaled(Picture, 0, 0); }
}
