/*
 * Shows a modal form whose text box takes a pasted licence or the text of a chosen file. On
 * Register with text that is not blank, the trimmed text goes to LicenseManager.StoreLicense,
 * where GetLicense(true) reads it again after this returns.
 */
using System;
using System.IO;
using System.Windows.Forms;
using GalsaZa.WebDAV.Server.Wizard7_0_4491_11.RegistrationWizard;

namespace GalsaZa.WebDAV.Server.Wizard7_0_4491_11
{
    /// <summary>
    /// The registration wizard: the user pastes a licence or loads it from a file, and it is
    /// stored where LicenseManager.GetLicense reads it.
    /// </summary>
    public static class WebDavWizard
    {
        public static void RegistrationRun()
        {
            using (Form form = new Form { Text = "GalsaZa WebDAV Server Engine Registration", Width = 520, Height = 360 })
            {
                TextBox license = new TextBox { Name = "license", Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
                Label prompt = new Label { Text = "Paste your licence below, or load it from a file.", Dock = DockStyle.Top };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
                Button cancel = new Button { Text = "Cancel", Name = "cancel", DialogResult = DialogResult.Cancel };
                Button ok = new Button { Text = "Register", Name = "register", DialogResult = DialogResult.OK };
                Button load = new Button { Text = "Load...", Name = "load" };
                // Replaces the whole text box with the file's text.
                load.Click += (sender, e) =>
                {
                    using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Licence files (*.xml;*.txt)|*.xml;*.txt|All files (*.*)|*.*" })
                        if (dialog.ShowDialog(form) == DialogResult.OK)
                            license.Text = File.ReadAllText(dialog.FileName);
                };
                // The panel flows right to left, so Cancel, added first, sits rightmost.
                buttons.Controls.AddRange(new Control[] { cancel, ok, load });
                form.Controls.Add(license);
                form.Controls.Add(prompt);
                form.Controls.Add(buttons);
                // The multiline text box doesn't accept Return, so Enter in it presses Register.
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                // Cancel, closing the form or text of only whitespace stores nothing, so
                // GetLicense still gets null.
                if (form.ShowDialog() == DialogResult.OK && license.Text.Trim().Length > 0)
                    LicenseManager.StoreLicense(license.Text.Trim());
            }
        }
    }
}
