/*
 * Lets the player override key bindings in a grid built from the profile's defaults, in sorted
 * order, with any stored change in the editable last column. Saving keeps the entries that are
 * non-blank and differ from the standard, swaps them into the profile and writes the file. If the
 * write fails, the previous changes are restored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

sealed class KeyEditor : Form {
    readonly DataGridView grid = new DataGridView();
    public KeyEditor(ControlsProfile profile) {
        Text = "Feldbuch · Meine Spieltasten"; StartPosition = FormStartPosition.CenterScreen; ClientSize = new Size(630, 480); MinimumSize = new Size(450, 320); Font = new Font("Segoe UI", 10f);
        var intro = new Label { Dock = DockStyle.Top, Height = 55, Padding = new Padding(12, 8, 12, 0), Text = "Trage die Taste ein, die du in RDR2 verwendest. „Halten“ ergänzt das Feldbuch automatisch. Ein leeres Feld übernimmt den Standard." };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 53, Padding = new Padding(5), FlowDirection = FlowDirection.RightToLeft };
        var save = new Button { Text = "Speichern", AutoSize = true }; var cancel = new Button { Text = "Abbrechen", AutoSize = true, DialogResult = DialogResult.Cancel };
        buttons.Controls.Add(save); buttons.Controls.Add(cancel);
        grid.Dock = DockStyle.Fill; grid.AllowUserToAddRows = false; grid.AllowUserToDeleteRows = false; grid.RowHeadersVisible = false; grid.BackgroundColor = Color.White;
        grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill; grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        grid.Columns.Add("action", "Aktion"); grid.Columns.Add("standard", "Standard"); grid.Columns.Add("mine", "Meine Taste");
        grid.Columns[0].ReadOnly = true; grid.Columns[1].ReadOnly = true; grid.Columns[0].FillWeight = 185; ((DataGridViewTextBoxColumn)grid.Columns[2]).MaxInputLength = 18;
        // TryGetValue leaves value null for actions without a change, so their cell starts empty.
        foreach (var item in profile.Defaults) { string value; profile.Changes.TryGetValue(item.Key, out value); grid.Rows.Add(item.Key, item.Value, value); }
        save.Click += delegate {
            // EndEdit commits a cell still being edited, so its text is included.
            grid.EndEdit(); var changes = new Dictionary<string, string>();
            // Blank entries, and entries equal to the standard, are left out, so they fall back to
            // the default.
            foreach (DataGridViewRow row in grid.Rows) { var value = Convert.ToString(row.Cells[2].Value).Trim(); if (value != "" && value != Convert.ToString(row.Cells[1].Value)) changes[(string)row.Cells[0].Value] = value; }
            var old = profile.Changes; profile.Changes = changes;
            // On failure the dialog stays open with the old changes restored.
            try { profile.Save(); DialogResult = DialogResult.OK; } catch (Exception x) { profile.Changes = old; MessageBox.Show(this, x.Message, "Tasten konnten nicht gespeichert werden"); }
        };
        // The Fill grid is added first, so the docked panel and label claim their edges before it
        // takes the rest.
        Controls.Add(grid); Controls.Add(buttons); Controls.Add(intro); CancelButton = cancel;
    }
}
